using System;
using System.Diagnostics;
using System.IO;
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
        /// The console as the README starts it, from the site's Consola folder.
        /// </summary>
        internal static Process Lanzar(string argumentos, string camaras = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", ("E-SniperConsola.exe " + argumentos).Trim())
            {
                WorkingDirectory = Consola,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["TOUCHLESS_CAMERAS"] = camaras ?? string.Empty;
            Process p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            return p;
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
