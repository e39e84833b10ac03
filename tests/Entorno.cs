using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ESniper.Tests
{
    /// <summary>
    /// The project's folders, its two databases on this machine's MariaDB, and the programs as the
    /// README starts them.
    /// </summary>
    internal static class Entorno
    {
        internal const string Web = "server=127.0.0.1;port=3306;database=esniperweb;User Id=esniper;password=esniper";
        internal const string Puesto = "server=127.0.0.1;port=3306;database=esniperpuesto;User Id=esniper;password=esniper";

        internal static readonly string Raiz = BuscarRaiz();
        internal static readonly string Sitio = Path.Combine(Raiz, "004_ESniperWebServer");
        internal static readonly string Consola = Path.Combine(Sitio, "Consola");

        private static string BuscarRaiz()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "ESniper.sln")))
            {
                d = Path.GetDirectoryName(d.TrimEnd(Path.DirectorySeparatorChar));
            }
            return d;
        }

        /// <summary>
        /// Both databases anew, from the schema files that ship with the site and the console.
        /// </summary>
        internal static void CrearBasesDeDatos()
        {
            using (MySqlConnection cn = new MySqlConnection("server=127.0.0.1;port=3306;User Id=esniper;password=esniper"))
            {
                cn.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS esniperweb; DROP DATABASE IF EXISTS esniperpuesto;", cn).ExecuteNonQuery();
                new MySqlScript(cn, File.ReadAllText(Path.Combine(Sitio, "esniperweb.sql"))).Execute();
                new MySqlScript(cn, File.ReadAllText(Path.Combine(Raiz, "003_Objetos", "EsniperPuesto.sql"))).Execute();
            }
        }

        internal static object Sql(string conexion, string sql, params object[] valores)
        {
            using (MySqlConnection cn = new MySqlConnection(conexion))
            {
                cn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, cn);
                for (int i = 0; i < valores.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                }
                return cmd.ExecuteScalar();
            }
        }

        internal static int Entero(string conexion, string sql, params object[] valores)
        {
            return Convert.ToInt32(Sql(conexion, sql, valores));
        }

        /// <summary>
        /// Waits up to the given seconds for the condition.
        /// </summary>
        internal static bool Esperar(Func<bool> condicion, int segundos = 20)
        {
            DateTime fin = DateTime.Now.AddSeconds(segundos);
            while (DateTime.Now < fin)
            {
                if (condicion())
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return condicion();
        }

        /// <summary>
        /// Waits as above for what a program that the test runs does; a failure shows what the
        /// program wrote.
        /// </summary>
        internal static void Esperar(Process p, Func<bool> condicion, int segundos = 20)
        {
            if (!Esperar(condicion, segundos))
            {
                Assert.Fail(Salida(p));
            }
        }

        /// <summary>
        /// The console as the README starts it, from the site's Consola folder.
        /// </summary>
        internal static Process Lanzar(string argumentos, string camaras = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", ("E-SniperConsola.exe " + argumentos).Trim())
            {
                WorkingDirectory = Consola,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["TOUCHLESS_CAMERAS"] = camaras ?? string.Empty;
            // The console prints the errors it swallows to stdout.
            return Iniciar(psi, true);
        }

        private static readonly ConditionalWeakTable<Process, Tuple<StringBuilder, CountdownEvent>> salidas = new ConditionalWeakTable<Process, Tuple<StringBuilder, CountdownEvent>>();

        /// <summary>
        /// Starts a program and keeps what it writes to stderr, and to stdout with todo (else the
        /// test reads stdout itself, if it redirects it), for the failures of the test.
        /// </summary>
        internal static Process Iniciar(ProcessStartInfo psi, bool todo = false)
        {
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput |= todo;
            Tuple<StringBuilder, CountdownEvent> salida = Tuple.Create(new StringBuilder(), new CountdownEvent(todo ? 2 : 1));
            DataReceivedEventHandler guardar = (s, e) =>
            {
                if (e.Data == null) salida.Item2.Signal();
                else lock (salida.Item1) salida.Item1.AppendLine(e.Data);
            };
            Process p = Process.Start(psi);
            salidas.Add(p, salida);
            p.ErrorDataReceived += guardar;
            p.BeginErrorReadLine();
            if (todo)
            {
                p.OutputDataReceived += guardar;
                p.BeginOutputReadLine();
            }
            return p;
        }

        /// <summary>
        /// What the program has written so far, all of it once it has ended, for a failure message.
        /// </summary>
        internal static string Salida(Process p)
        {
            Tuple<StringBuilder, CountdownEvent> salida;
            salidas.TryGetValue(p, out salida);
            if (p.HasExited) salida.Item2.Wait(5000);
            lock (salida.Item1) return p.StartInfo.FileName + " " + p.StartInfo.Arguments + (p.HasExited ? " ended with " + p.ExitCode : "") + ":\n" + salida.Item1;
        }

        internal static void Parar(Process p)
        {
            if (p != null && !p.HasExited)
            {
                p.Kill();
                p.WaitForExit(10000);
            }
        }
    }
}
