using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

namespace ESniper.Tests
{
    /// <summary>
    /// The station console (E-SniperConsola.exe with a station id), driven through the message
    /// table as the shooter page drives it. The message keys are hidden strings and read empty.
    /// </summary>
    public class ConsolaTests : IDisposable
    {
        private readonly Process consola;

        public ConsolaTests()
        {
            Entorno.CrearBasesDeDatos();
            string carpeta = Path.Combine(Path.GetTempPath(), "puesto-" + Path.GetRandomFileName());
            Directory.CreateDirectory(carpeta);
            Entorno.Sql(Entorno.Web, "INSERT INTO puestos(id_puesto, admin, puesto) VALUES (2, 0, 'tirador1')");
            // The station's camera is a local one, a folder of the Touchless stand-in.
            string camaras = Path.Combine(carpeta, "camaras");
            Directory.CreateDirectory(Path.Combine(camaras, "webcam1"));
            Entorno.Sql(Entorno.Web, "INSERT INTO camaras(id_camara, nombre, id_modelo) VALUES (1, 'webcam1', 1)");
            Entorno.Sql(Entorno.Web, "INSERT INTO parametros_puesto(id_puesto, id_camara, ruta_trabajo, idioma) VALUES (2, 1, @p0, 'es')", carpeta);
            Entorno.Sql(Entorno.Puesto, "INSERT INTO blancos VALUES (8, NULL)");
            Entorno.Sql(Entorno.Puesto, "INSERT INTO tDianas VALUES (1, 8, 1, 1, 70, 1169, 827, -1, 5, 1)");
            consola = Entorno.Lanzar("2", camaras);
        }

        public void Dispose()
        {
            Entorno.Parar(consola);
        }

        private static void Enviar(string comando, string mensaje)
        {
            Entorno.Sql(Entorno.Web, "INSERT INTO mensajes(origen, id_puesto, comando, mensaje) VALUES (0, 2, @p0, @p1)", comando, mensaje);
        }

        /// <summary>
        /// Waits for the station's answers and reads them all.
        /// </summary>
        private List<string> Respuestas(int cuantas)
        {
            Entorno.Esperar(consola, () => Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 1") >= cuantas);
            List<string> lista = new List<string>();
            using (MySqlConnection cn = new MySqlConnection(Entorno.Web))
            {
                cn.Open();
                MySqlDataReader r = new MySqlCommand("SELECT mensaje FROM mensajes WHERE origen = 1 ORDER BY id_mensaje", cn).ExecuteReader();
                while (r.Read()) lista.Add(r.GetString(0));
            }
            Entorno.Sql(Entorno.Web, "DELETE FROM mensajes WHERE origen = 1");
            return lista;
        }

        [Fact]
        public void StartLoadsTheTargetFromTheStationDatabase()
        {
            Enviar("START", "1");
            // Four button states and the total score.
            Assert.Equal(new[] { "", "", "", "", "0" }, Respuestas(5));
            Enviar("START", "-1");
            Assert.Equal(new[] { "", "", "", "", "0" }, Respuestas(5));
            // Every message was read once and deleted.
            Assert.Equal(0, Entorno.Entero(Entorno.Web, "SELECT count(*) FROM mensajes WHERE origen = 0"));
        }

        [Fact]
        public void ShotDataAndShootingCardComeBackWithGetValues()
        {
            Entorno.Sql(Entorno.Puesto, "INSERT INTO TarjetasTiro(CodTarjeta, Arma, Luz, Viento) VALUES (7, 9, 8, NULL)");
            Enviar("ARMA", "3");
            Enviar("DISTANCIA", "4");
            Enviar("VIENTO", "5");
            Enviar("TTIRO", "7");
            // The card's two values.
            Assert.Equal(new[] { "|9", "|8" }, Respuestas(2));
            Enviar("GET_VALUES", "");
            Assert.Equal(new[] { "|9", "|4", "|8", "|0", "|0", "|0", "|0", "|0", "|0", "|5", "|7" }, Respuestas(11));
        }

        [Fact]
        public void CaptureOpensTheDaysRecordBeforeItsHiddenQuery()
        {
            Enviar("START", "1");
            Respuestas(5);
            Enviar("SHOTS", "3");
            Enviar("VM", "4,5");
            Enviar("OPTIONS", "CAPTURAR");
            // The day's record is written; the query of the previous shots is a hidden string, so
            // capture stops there.
            DateTime hoy = DateTime.Today;
            Entorno.Esperar(consola, () => Entorno.Entero(Entorno.Puesto, "SELECT count(*) FROM Mapeo_Valido WHERE X = @p0 AND Y = @p1 AND Z = @p2", hoy.Day, hoy.Month, hoy.Year) == 1);
        }

        [Fact]
        public void AlignmentToggledOffClearsTheTarget()
        {
            Enviar("START", "-1");
            Respuestas(5);
            // The toggle's command is a hidden string and reads empty. Switching on stops at the
            // target centres, which framing has not set; switching off clears the target.
            Enviar("OPTIONS", "");
            Enviar("OPTIONS", "");
            Assert.Equal(new[] { "F", "", "" }, Respuestas(3));
        }

        [Fact]
        public void ExitEndsTheConsole()
        {
            Enviar("EXIT", "");
            Assert.True(consola.WaitForExit(20000), Entorno.Salida(consola));
        }
    }
}
