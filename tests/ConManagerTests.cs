using System.Diagnostics;
using System.IO;
using Xunit;

namespace ESniper.Tests
{
    /// <summary>
    /// ConManager's window, run from a folder with the web.config it edits, through the helper
    /// that works it (ConManagerDriver).
    /// </summary>
    public class ConManagerTests
    {
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), "conmgr-" + Path.GetRandomFileName());

        private string WebConfig
        {
            get { return Path.Combine(carpeta, "web.config"); }
        }

        public ConManagerTests()
        {
            string origen = Path.Combine(Entorno.Raiz, "tests", "ConManagerDriver", "bin", "Debug", "net48");
            foreach (string f in Directory.GetFiles(origen, "*", SearchOption.AllDirectories))
            {
                string destino = Path.Combine(carpeta, f.Substring(origen.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.Copy(f, destino);
            }
            // The helper runs with ConManager's own .config: the MySQL provider's registration.
            File.Copy(Path.Combine(carpeta, "ConManager.exe.config"), Path.Combine(carpeta, "ConManagerDriver.exe.config"), true);
        }

        private string Ventana(string entrada, params string[] pasos)
        {
            File.WriteAllText(WebConfig, "<?xml version=\"1.0\"?><configuration><connectionStrings>" + entrada + "</connectionStrings></configuration>");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "ConManagerDriver.exe \"" + string.Join("\" \"", pasos) + "\"")
            {
                WorkingDirectory = carpeta,
                RedirectStandardOutput = true,
            };
            Process p = Entorno.Iniciar(psi);
            string salida = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(90000) && p.ExitCode == 0, Entorno.Salida(p));
            return salida;
        }

        [Fact]
        public void MySqlEntryIsShownTestedAndWritten()
        {
            // The connection test opens the esniperweb database.
            Entorno.CrearBasesDeDatos();
            string mysql = "<add name=\"AppDB\" providerName=\"MySql.Data.MySqlClient\" connectionString=\"server=127.0.0.1;User Id=esniper;password=esniper;database=esniperweb\" />";
            // A clear element and a comment beside the entry are passed over.
            string salida = Ventana("<clear /><!-- AppDB -->" + mysql, "dump", "TxtUsuario=", "dump", "TxtUsuario=esniper", "TxtPwd=mal", "BProbar", "TxtPwd=esniper", "BProbar");
            Assert.Contains("RBMySQL=True\nTxtServidor=127.0.0.1\nCBWindows=False False\nTxtUsuario=esniper\nTxtPwd=esniper\nBProbar=True\nBAceptar=True", salida);
            // With no user, neither test nor accept.
            Assert.Contains("TxtUsuario=\nTxtPwd=esniper\nBProbar=False\nBAceptar=False", salida);
            Assert.Contains("MESSAGE=Authentication to host '127.0.0.1' for user 'esniper'", salida);
            Assert.Contains("MESSAGE=Connection succeeded", salida);
            Assert.Contains("Text=Connection manager", salida);

            Ventana(mysql, "TxtServidor=localhost", "BAceptar");
            Assert.Contains("<add name=\"AppDB\" connectionString=\"database=esniperweb;password=esniper;server=localhost;User Id=esniper\" providerName=\"MySql.Data.MySqlClient\" />", File.ReadAllText(WebConfig));
        }

        [Fact]
        public void SqlServerEntryShowsItsErrorAndCancelLeavesIt()
        {
            string sqlsrv = "<add name=\"AppDB\" providerName=\"System.Data.SqlClient\" connectionString=\"Server=127.0.0.1;Initial Catalog=esniperweb;Integrated Security=True\" />";
            string salida = Ventana(sqlsrv, "dump", "BProbar", "BCancelar");
            // Windows authentication needs no user.
            Assert.Contains("RBSQLSrv=True\nRBMySQL=False\nTxtServidor=127.0.0.1\nCBWindows=True True\nTxtUsuario=\nTxtPwd=\nBProbar=True\nBAceptar=True", salida);
            Assert.Matches("MESSAGE=.+", salida);
            Assert.DoesNotContain("Connection succeeded", salida);
            Assert.Contains(sqlsrv, File.ReadAllText(WebConfig));
        }
    }
}
