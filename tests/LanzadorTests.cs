using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ESniper.Tests
{
    /// <summary>
    /// The launcher (E-SniperConsola.exe with no argument) and what the site sends it.
    /// </summary>
    public class LanzadorTests
    {
        [Fact]
        public void LauncherInstallsTheAddOnAndLaunchesTheStation()
        {
            Entorno.CrearBasesDeDatos();
            string camaras = Path.Combine(Path.GetTempPath(), "lanzador-camaras");
            Directory.CreateDirectory(Path.Combine(camaras, "webcam1"));
            Entorno.Sql(Entorno.Web, "INSERT INTO camaras(id_camara, nombre, id_modelo) VALUES (1, 'webcam1', 1)");
            Entorno.Sql(Entorno.Web, "INSERT INTO parametros_puesto(id_puesto, id_camara, ruta_trabajo, idioma) VALUES (2, 1, @p0, 'es')", Path.GetTempPath());
            string config = Path.Combine(Entorno.Consola, "E-SniperConsola.exe.config");
            string addon = Path.Combine(Entorno.Consola, "FenlaRex.Camera.dll");
            // The console as built, without the add-on.
            string original = Regex.Replace(File.ReadAllText(config), "<addonmodules>[\\s\\S]*</addonmodules>", "<addonmodules />");
            File.WriteAllText(config, original);
            File.Delete(addon);
            var lanzador = Entorno.Lanzar("", camaras);
            try
            {
                Entorno.Sql(Entorno.Web, "INSERT INTO mensajes(origen, id_puesto, comando, mensaje) VALUES (2, 1, 'addon', '1')");
                // The model is registered before the launcher's .config is saved.
                Entorno.Esperar(lanzador, () => File.ReadAllText(config).Contains("<assembly name=\"FenlaRex.Camera.dll\" active=\"True\" />"));
                Assert.Equal(6, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM parametros_modelo"));
                Assert.Equal(1, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM modelos_camara WHERE nombre = 'FenlaRex IP Camera'"));
                Assert.True(File.Exists(addon));

                Entorno.Sql(Entorno.Web, "INSERT INTO mensajes(origen, id_puesto, comando, mensaje) VALUES (2, 2, 'launch', '2')");
                Entorno.Sql(Entorno.Web, "INSERT INTO mensajes(origen, id_puesto, comando, mensaje) VALUES (0, 2, 'START', '-1')");
                // The station's console answers.
                Entorno.Esperar(lanzador, () => Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 1 AND mensaje = '0'") == 1, 40);
                Assert.Equal(0, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 2"));
                Entorno.Sql(Entorno.Web, "INSERT INTO mensajes(origen, id_puesto, comando, mensaje) VALUES (0, 2, 'EXIT', '')");
                Entorno.Esperar(lanzador, () => Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 0") == 0);
            }
            finally
            {
                Entorno.Parar(lanzador);
                File.WriteAllText(config, original);
                File.Delete(addon);
            }
        }
    }
}
