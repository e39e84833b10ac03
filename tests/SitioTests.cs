using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace ESniper.Tests
{
    /// <summary>
    /// The site as run-site.sh serves it, on its own port, with one detected local camera.
    /// </summary>
    public sealed class Sitio : IDisposable
    {
        internal const int Puerto = 8089;
        internal static readonly string Camaras = Path.Combine(Path.GetTempPath(), "sitio-camaras");
        private static readonly string Ejecucion = Path.Combine(Path.GetTempPath(), "sitio-nginx");
        private readonly Process proceso;

        public Sitio()
        {
            Directory.CreateDirectory(Path.Combine(Camaras, "webcam1"));
            // The site opens its database when it starts, so the database must be there first.
            Entorno.CrearBasesDeDatos();
            ProcessStartInfo psi = new ProcessStartInfo("bash", Path.Combine(Entorno.Sitio, "run-site.sh"));
            psi.EnvironmentVariables["SITE_PORT"] = Puerto.ToString();
            psi.EnvironmentVariables["FASTCGI_PORT"] = (Puerto + 1).ToString();
            psi.EnvironmentVariables["TOUCHLESS_CAMERAS"] = Camaras;
            psi.EnvironmentVariables["SITE_RUN"] = Ejecucion;
            proceso = Entorno.Iniciar(psi, true);
            Entorno.Esperar(proceso, () =>
            {
                try { return new HttpClient().GetAsync(Url("/")).Result.IsSuccessStatusCode; }
                catch { return false; }
            }, 60);
        }

        internal static string Url(string ruta)
        {
            return "http://127.0.0.1:" + Puerto + ruta;
        }

        public void Dispose()
        {
            // Once nginx stops, the script stops the FastCGI host.
            Process.Start("kill", File.ReadAllText(Path.Combine(Ejecucion, "nginx.pid")).Trim()).WaitForExit();
            proceso.WaitForExit(10000);
        }
    }

    public class SitioTests : IClassFixture<Sitio>
    {
        private readonly HttpClient cliente;

        public SitioTests(Sitio sitio)
        {
            Entorno.CrearBasesDeDatos();
            // The working folders of the stations of earlier tests.
            foreach (string carpeta in Directory.GetDirectories(Entorno.Consola))
            {
                int id;
                if (int.TryParse(Path.GetFileName(carpeta), out id)) Directory.Delete(carpeta, true);
            }
            cliente = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
        }

        private HttpResponseMessage Get(string ruta)
        {
            return cliente.GetAsync(Sitio.Url(ruta)).Result;
        }

        private string Pagina(string ruta)
        {
            HttpResponseMessage r = Get(ruta);
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            return r.Content.ReadAsStringAsync().Result;
        }

        private HttpResponseMessage Post(string ruta, params string[] campos)
        {
            List<KeyValuePair<string, string>> valores = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < campos.Length; i += 2)
            {
                valores.Add(new KeyValuePair<string, string>(campos[i], campos[i + 1]));
            }
            return cliente.PostAsync(Sitio.Url(ruta), new FormUrlEncodedContent(valores)).Result;
        }

        private string Login(string clave)
        {
            HttpResponseMessage r = Post("/Login/Login", "language", "es", "pwd", clave);
            return r.Headers.Location == null ? null : r.Headers.Location.ToString();
        }

        private int NuevoPuesto(string nombre)
        {
            Login("admin");
            Pagina("/es/tiro/addpuesto/1/" + nombre);
            return Entorno.Entero(Entorno.Web, "SELECT id_puesto FROM puestos WHERE puesto = @p0", nombre);
        }

        [Fact]
        public void LoginOpensTheAdminOrTheShooterPage()
        {
            Assert.Equal(HttpStatusCode.Redirect, Get("/es/tiro/admin/1").StatusCode);
            Assert.Null(Login("nadie"));
            int id = NuevoPuesto("tirador1");
            Assert.Equal("/es/tiro/admin/1", Login("admin"));
            Assert.Equal("/es/tiro/tirador/" + id, Login("TIRADOR1"));
        }

        [Fact]
        public void AdminPageListsStationsAndCameraModels()
        {
            Entorno.Sql(Entorno.Web, "INSERT INTO modelos_camara(id_modelo, nombre, uid) VALUES (5, 'Modelo IP', 'X')");
            int id = NuevoPuesto("uno");
            string admin = Pagina("/es/tiro/admin/1");
            Assert.Contains("<a href=\"/es/tiro/selpuesto/1/" + id + "\">uno</a> <a href=\"/es/tiro/deletepuesto/1/" + id + "\">X</a>", admin);
            // The detected camera and the database's models, the local model left out.
            Assert.Contains(">webcam1</option>", admin);
            Assert.Contains(">Modelo IP</option>", admin);
            Assert.DoesNotContain(">Local</option>", admin);
        }

        [Fact]
        public void AddStationCreatesItsRowsAndFolder()
        {
            int id = NuevoPuesto("uno");
            string carpeta = Path.Combine(Entorno.Consola, id.ToString());
            Assert.True(Directory.Exists(carpeta));
            Assert.Equal(carpeta, Entorno.Sql(Entorno.Web, "SELECT ruta_trabajo FROM parametros_puesto WHERE id_puesto = @p0", id));
        }

        [Fact]
        public void SelectStationShowsItsForm()
        {
            NuevoPuesto("uno");
            int dos = NuevoPuesto("dos");
            string admin = Pagina("/es/tiro/selpuesto/1/" + dos);
            Assert.Contains("action=\"/es/tiro/updatepuesto/" + dos + "/datos\"", admin);
            Assert.Contains("<input name=\"nombre\" value=\"dos\" />", admin);
        }

        [Fact]
        public void UpdateStationStoresNameCameraAndParameters()
        {
            Entorno.Sql(Entorno.Web, "INSERT INTO modelos_camara(id_modelo, nombre, uid) VALUES (5, 'Modelo IP', 'X')");
            Entorno.Sql(Entorno.Web, "INSERT INTO parametros_modelo(id_modelo, nombre_en, nombre_es, UID) VALUES (5, 'url', 'url', 1)");
            int id = NuevoPuesto("uno");
            Post("/es/tiro/updatepuesto/" + id + "/datos", "nombre", "uno-b", "modcamara", "5", "nomcamara", "ip1");
            int camara = Entorno.Entero(Entorno.Web, "SELECT id_camara FROM parametros_puesto WHERE id_puesto = @p0", id);
            Assert.Equal("ip1", Entorno.Sql(Entorno.Web, "SELECT nombre FROM camaras WHERE id_camara = @p0", camara));
            Assert.Equal("uno-b", Entorno.Sql(Entorno.Web, "SELECT puesto FROM puestos WHERE id_puesto = @p0", id));

            int parametro = Entorno.Entero(Entorno.Web, "SELECT id_parametro FROM parametros_camara WHERE id_camara = @p0", camara);
            Post("/es/tiro/updatepuesto/" + id + "/datos", "nombre", "uno-b", "modcamara", "5", "nomcamara", "ip2",
                "parametros[0].id", parametro.ToString(), "parametros[0].valor", "http://127.0.0.1:8000/");
            Assert.Equal("http://127.0.0.1:8000/", Entorno.Sql(Entorno.Web, "SELECT valor FROM parametros_camara WHERE id_parametro = @p0", parametro));
            Assert.Contains("name=\"parametros[0].valor\" value=\"http://127.0.0.1:8000/\"", Pagina("/es/tiro/selpuesto/1/" + id));
            Assert.Equal("ip2", Entorno.Sql(Entorno.Web, "SELECT nombre FROM camaras WHERE id_camara = @p0", camara));
        }

        [Fact]
        public void DeleteStationRemovesItsRowsAndFolder()
        {
            int id = NuevoPuesto("uno");
            Post("/es/tiro/updatepuesto/" + id + "/datos", "nombre", "uno", "modcamara", "1", "nomcamara", "webcam1");
            Pagina("/es/tiro/deletepuesto/1/" + id);
            Assert.False(Directory.Exists(Path.Combine(Entorno.Consola, id.ToString())));
            Assert.Equal(0, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM puestos WHERE id_puesto = @p0", id));
            Assert.Equal(0, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM parametros_puesto"));
            Assert.Equal(0, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM camaras"));
        }

        [Fact]
        public void ChangePasswordOpensTheAdminPageWithTheNewOne()
        {
            // A station may not change it.
            int id = NuevoPuesto("uno");
            Login("uno");
            Assert.Equal(HttpStatusCode.Forbidden, Post("/es/tiro/chgpwd/" + id + "/pwd", "password", "mia").StatusCode);
            Assert.Null(Login("mia"));

            Login("admin");
            Post("/es/tiro/chgpwd/1/pwd", "password", "nueva");
            // Again in the same sign-in.
            Post("/es/tiro/chgpwd/1/pwd", "password", "otra");
            Assert.Null(Login("admin"));
            Assert.Equal("/es/tiro/admin/1", Login("otra"));
        }

        [Fact]
        public void InstallAddOnSendsTheLauncherAddon()
        {
            Login("admin");
            Assert.Contains("/es/tiro/InstalarAddOn/1/", Pagina("/es/tiro/InstalarAddOn/1/0"));
            Assert.Equal("addon", Entorno.Sql(Entorno.Web, "SELECT comando FROM mensajes WHERE origen = 2"));
        }

        [Fact]
        public void CameraAdjustmentLaunchesTheStation()
        {
            int id = NuevoPuesto("tres");
            string ajuste = Pagina("/en/tiro/ajuste/1/" + id);
            Assert.Contains("data-val=\"LEER\">Frame</button>", ajuste);
            Assert.Contains("data-val=\"PUNTOS\">End Frame</button>", ajuste);
            Assert.Equal("launch", Entorno.Sql(Entorno.Web, "SELECT comando FROM mensajes WHERE origen = 2 AND id_puesto = @p0", id));
            Assert.Equal("en", Entorno.Sql(Entorno.Web, "SELECT idioma FROM parametros_puesto WHERE id_puesto = @p0", id));
        }

        [Fact]
        public void ShooterPageShowsTheShotParametersAndButtons()
        {
            int id = NuevoPuesto("cuatro");
            Login("cuatro");
            string tirador = Pagina("/es/tiro/tirador/" + id);
            Assert.Contains("<label>Tarjeta tiro <input id=\"paramttiro\" value=\"\" /></label> <button data-cmd=\"TTIRO\" data-from=\"paramttiro\">", tirador);
            Assert.Contains("data-cmd=\"OPTIONS\" data-val=\"CAPTURAR\">Disparar</button>", tirador);
            Assert.Contains("<img id=\"imagen\"", tirador);
            Assert.Contains("enctype=\"multipart/form-data\"", tirador);
            Assert.Equal("es", Entorno.Sql(Entorno.Web, "SELECT idioma FROM parametros_puesto WHERE id_puesto = @p0", id));
        }

        [Fact]
        public void ShooterUploadsAndDownloadsTheStationDatabase()
        {
            int id = NuevoPuesto("cinco");
            // With one file missing the station is not launched.
            MultipartFormDataContent uno = new MultipartFormDataContent();
            uno.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("datos")), "file1", "DbESniperPort.mdf");
            Assert.NotEqual(HttpStatusCode.OK, cliente.PostAsync(Sitio.Url("/es/tiro/UploadDB/" + id + "/db"), uno).Result.StatusCode);
            Assert.Equal(0, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 2"));

            MultipartFormDataContent datos = new MultipartFormDataContent();
            datos.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("datos")), "file1", "DbESniperPort.mdf");
            datos.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("diario")), "file2", "DbESniperPort_log.ldf");
            HttpResponseMessage r = cliente.PostAsync(Sitio.Url("/es/tiro/UploadDB/" + id + "/db"), datos).Result;
            Assert.DoesNotContain("multipart/form-data", r.Content.ReadAsStringAsync().Result);
            Assert.Equal("launch", Entorno.Sql(Entorno.Web, "SELECT comando FROM mensajes WHERE origen = 2"));

            Assert.Equal("datos", Get("/es/tiro/DownloadDB/" + id + "/db").Content.ReadAsStringAsync().Result);
            Assert.Equal("diario", Get("/es/tiro/DownloadLog/" + id + "/db").Content.ReadAsStringAsync().Result);
            // Launch without upload.
            Assert.Contains("data-cmd=\"START\"", Pagina("/es/tiro/LanzaPuestoSDB/" + id + "/db"));
            Assert.Equal(1, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 2"));
        }

        [Fact]
        public void MessageEndpointsQueueAndHandOutMessages()
        {
            int id = NuevoPuesto("seis");
            Post("/tiro/sendmessage/" + id, "comando", "START", "mensaje", "-1");
            Assert.Equal("-1", Entorno.Sql(Entorno.Web, "SELECT mensaje FROM mensajes WHERE origen = 0 AND id_puesto = @p0 AND comando = 'START'", id));
            Post("/tiro/sendsrvmessage/" + id, "comando", "launch", "mensaje", id.ToString());
            Assert.Equal(id.ToString(), Entorno.Sql(Entorno.Web, "SELECT mensaje FROM mensajes WHERE origen = 2"));

            Entorno.Sql(Entorno.Web, "INSERT INTO mensajes(origen, id_puesto, comando, mensaje) VALUES (1, @p0, '', 'VIEWBMP:x|1.JPG'), (1, @p0, '', '0')", id);
            Assert.Equal("[{\"comando\":\"\",\"mensaje\":\"VIEWBMP:x|1.JPG\"},{\"comando\":\"\",\"mensaje\":\"0\"},{\"comando\":\"end\",\"mensaje\":\"\"}]", Pagina("/tiro/getmessages/" + id));
            // Each message is handed out once.
            Assert.Equal("[{\"comando\":\"end\",\"mensaje\":\"\"}]", Pagina("/tiro/getmessages/" + id));
        }
    }
}
