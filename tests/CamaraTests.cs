using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenlaRex.Camera;
using MySql.Data.MySqlClient;
using Xunit;

namespace ESniper.Tests
{
    /// <summary>
    /// The camera add-on against the IP camera stand-in, for station 2 of esniperweb.
    /// </summary>
    public class CamaraTests : IDisposable
    {
        // A port of its own for each test, so no kept-alive connection reaches a stopped stand-in.
        private static int siguiente = 8091;
        private readonly int Puerto = siguiente++;
        private readonly Process camara;
        private readonly MySqlConnection conexion = new MySqlConnection(Entorno.Web);

        public CamaraTests()
        {
            Entorno.CrearBasesDeDatos();
            string imagenes = Path.Combine(Path.GetTempPath(), "ipcam-" + Path.GetRandomFileName());
            Directory.CreateDirectory(imagenes);
            Imagen(Color.Red).Save(Path.Combine(imagenes, "1.jpg"), ImageFormat.Jpeg);
            Imagen(Color.Blue).Save(Path.Combine(imagenes, "2.jpg"), ImageFormat.Jpeg);
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(Entorno.Raiz, "stubs", "IPCamera", "bin", "Debug", "net48", "IPCamera.exe") + " " + Puerto + " " + imagenes + " admin clave")
            {
                RedirectStandardOutput = true,
            };
            camara = Entorno.Iniciar(psi);
            // Its first line once it listens.
            Assert.True(camara.StandardOutput.ReadLine() != null, Entorno.Salida(camara));

            conexion.Open();
            new CgiIPCamera().RegisterModel(conexion);
            Entorno.Sql(Entorno.Web, "INSERT INTO camaras(id_camara, nombre, id_modelo) SELECT 1, 'ip1', id_modelo FROM modelos_camara WHERE nombre = 'FenlaRex IP Camera'");
            Entorno.Sql(Entorno.Web, "INSERT INTO parametros_camara(id_camara, nombre_en, nombre_es, UID) SELECT 1, nombre_en, nombre_es, UID FROM parametros_modelo");
            Entorno.Sql(Entorno.Web, "INSERT INTO parametros_puesto(id_puesto, id_camara, ruta_trabajo) VALUES (2, 1, '')");
        }

        public void Dispose()
        {
            conexion.Close();
            Entorno.Parar(camara);
        }

        private static Bitmap Imagen(Color color)
        {
            Bitmap bm = new Bitmap(640, 480);
            using (Graphics g = Graphics.FromImage(bm)) g.Clear(color);
            return bm;
        }

        private static void Parametros(string url, string usuario, string clave)
        {
            Entorno.Sql(Entorno.Web, "UPDATE parametros_camara SET valor = CASE UID WHEN 1 THEN @p0 WHEN 2 THEN @p1 WHEN 3 THEN @p2 WHEN 4 THEN '4' WHEN 5 THEN '100' ELSE '1' END", url, usuario, clave);
        }

        /// <summary>
        /// What the stand-in holds, as the add-on's configuration window reads it.
        /// </summary>
        private string Estado()
        {
            WebClient cliente = new WebClient();
            cliente.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:clave")));
            return cliente.DownloadString("http://127.0.0.1:" + Puerto + "/get_camera_params.cgi");
        }

        private List<Color> Capturar(CgiIPCamera cam)
        {
            List<Color> vistas = new List<Color>();
            cam.OnNewImage += bm => { lock (vistas) vistas.Add(bm.GetPixel(320, 240)); };
            cam.Start();
            Entorno.Esperar(camara, () => { lock (vistas) return vistas.Count >= 3; });
            cam.Close();
            return vistas;
        }

        [Fact]
        public void StationParametersReachTheCameraAndItsFramesArrive()
        {
            Parametros("http://127.0.0.1:" + Puerto, "admin", "clave");
            CgiIPCamera cam = new CgiIPCamera();
            Assert.True(cam.NeedsParameters);
            cam.ReadCameraConfiguration(2, conexion);
            Assert.False(cam.NeedsParameters);
            Assert.Equal("var resolution=32;\nvar brightness=100;\nvar contrast=4;\nvar flip=2;\nvar command=;\n", Estado());

            // The stand-in's images in order, the last one repeated.
            List<Color> vistas = Capturar(cam);
            Assert.True(vistas[0].R > 200 && vistas[0].B < 50);
            Assert.True(vistas[2].B > 200 && vistas[2].R < 50);
        }

        [Fact]
        public void ParametersDialogSetsTheCameraParameters()
        {
            Parametros("", "", "");
            CgiIPCamera cam = new CgiIPCamera();
            cam.ReadCameraConfiguration(2, conexion);
            System.Windows.Forms.Timer rellenar = new System.Windows.Forms.Timer { Interval = 300 };
            rellenar.Tick += (s, e) =>
            {
                CameraParameters dialogo = Application.OpenForms.OfType<CameraParameters>().FirstOrDefault();
                if (dialogo == null) return;
                rellenar.Stop();
                Assert.Equal("Usuario", dialogo.Controls.Find("LUser", true)[0].Text);
                dialogo.URL = "http://127.0.0.1:" + Puerto + "/";
                dialogo.UserName = "admin";
                dialogo.Password = "clave";
                ((Button)dialogo.Controls.Find("BAccept", true)[0]).PerformClick();
            };
            rellenar.Start();
            cam.ShowParameterDialog();
            Assert.False(cam.NeedsParameters);
            Assert.True(Capturar(cam).Count >= 3);
        }

        [Fact]
        public void ConfigurationWindowDrivesTheCameraAndStoresItsSettings()
        {
            Parametros("http://127.0.0.1:" + Puerto, "admin", "clave");
            CgiIPCamera cam = new CgiIPCamera();
            cam.ReadCameraConfiguration(2, conexion);
            cam.ShowCameraConfiguration(2, conexion);
            CameraConfiguration ventana = Application.OpenForms.OfType<CameraConfiguration>().Single();
            TrackBar brillo = (TrackBar)ventana.Controls.Find("TBBrightness", true)[0];
            // The window shows what the camera holds.
            Assert.Equal(100, brillo.Value);

            brillo.Value = 150;
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(brillo, new object[] { EventArgs.Empty });
            ((CheckBox)ventana.Controls.Find("CBFlip", true)[0]).Checked = false;
            ((Button)ventana.Controls.Find("BUp", true)[0]).PerformClick();
            Assert.Equal("var resolution=32;\nvar brightness=150;\nvar contrast=4;\nvar flip=0;\nvar command=2;\n", Estado());
            ((Button)ventana.Controls.Find("BUp", true)[0]).PerformClick();
            ((Button)ventana.Controls.Find("BLeft", true)[0]).PerformClick();
            Assert.Contains("var command=6;", Estado());

            // Closing hides the window and stores its settings for the station.
            ventana.Close();
            Assert.False(ventana.Visible);
            Assert.Equal("150", Entorno.Sql(Entorno.Web, "SELECT valor FROM parametros_camara WHERE UID = 5"));
            Assert.Equal("4", Entorno.Sql(Entorno.Web, "SELECT valor FROM parametros_camara WHERE UID = 4"));
            Assert.Equal("0", Entorno.Sql(Entorno.Web, "SELECT valor FROM parametros_camara WHERE UID = 6"));
            // A close for the application's exit goes through.
            FormClosingEventArgs salida = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
            typeof(Form).GetMethod("OnFormClosing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ventana, new object[] { salida });
            Assert.False(salida.Cancel);
        }
    }
}
