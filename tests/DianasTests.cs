using System;
using System.Collections.Generic;
using System.Drawing;
using E_Sniper.AddOns.Interfaces;
using E_Sniper.AddOns.Utils;
using E_Sniper.Interfaces;
using E_Sniper.Objetos;
using E_Sniper.Utiles;
using MySql.Data.MySqlClient;
using Xunit;

namespace ESniper.Tests
{
    public class DianasTests
    {
        // Four framing marks of a square seen by the camera, in no order; its diagonals cross at
        // (317.5, 242).
        private static Point[] Encuadre()
        {
            return new[] { new Point(519, 444), new Point(118, 42), new Point(523, 38), new Point(121, 437) };
        }

        [Fact]
        public void RingTargetsScoreByRingsFromTheCentre()
        {
            StandardTarget estandar = new StandardTarget();
            Assert.Equal(new[] { new Point(317, 242) }, estandar.CentrosDianas(Encuadre()));
            // The framing solver when the first or the second equation has no x term:
            // x + y = 3, y + z = 5, x + z = 4 in two orders.
            Vector3D v = Vector3D.SolveLinearSystem(new Vector3D(0, 1, 1), new Vector3D(1, 0, 1), new Vector3D(1, 1, 0), 5, 4, 3);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { v.X(), v.Y(), v.Z() });
            v = Vector3D.SolveLinearSystem(new Vector3D(1, 1, 0), new Vector3D(0, 1, 1), new Vector3D(1, 0, 1), 3, 5, 4);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { v.X(), v.Y(), v.Z() });
            Assert.Equal(10, estandar.Puntuacion(new PointF(0, 0), 0));
            // Rings of 70/9 mm: 20 mm is 2.57 rings out.
            Assert.Equal(7, estandar.Puntuacion(new PointF(12, 16), 0));
            // The shot's radius is taken off the distance.
            Assert.Equal(10, estandar.Puntuacion(new PointF(3, 4), 5));
            Assert.Equal(-1, estandar.Puntuacion(new PointF(80, 0), 0));
            Assert.Equal("7 puntos", estandar.Indicacion(new PointF(12, 16), 0));
            // A shot whose edge covers the centre scores 10, not more.
            Assert.Equal(10, new FineTarget().Puntuacion(new PointF(0, 0), 20));
            Assert.Equal(10, new AdjustableRadiusTarget().Puntuacion(new PointF(0, 0), 20));

            CompactTarget compacta = new CompactTarget();
            Assert.Equal(10, compacta.Puntuacion(new PointF(5, 0), 0));
            Assert.Equal(7, compacta.Puntuacion(new PointF(0, 21.2f), 0));
            Assert.Equal(-1, compacta.Puntuacion(new PointF(100, 0), 0));
        }

        [Fact]
        public void EdgeTargetsScoreTheNearEdgeAndLoseAPointAcrossRings()
        {
            PrecisionRifleTarget rifle = new PrecisionRifleTarget();
            Assert.Equal(10, rifle.Puntuacion(new PointF(0, 0), 0));
            // Near edge 13.75 (ring 8), far edge 25.25 (ring 7): one ring apart keeps 8.
            Assert.Equal(8, rifle.Puntuacion(new PointF(19.5f, 0), 0));
            Assert.Equal(-1, rifle.Puntuacion(new PointF(90, 0), 0));

            MultiDianaTarget multi = new MultiDianaTarget();
            // Its 3 x 2 targets spread from corner to corner of the frame.
            Point[] centros = multi.CentrosDianas(Encuadre());
            Assert.Equal(new Point(118, 42), centros[0]);
            Assert.Equal(new Point(519, 444), centros[5]);
            Assert.Equal(6, centros.Length);
            Assert.Equal(10, multi.Puntuacion(new PointF(2, 0), 0));
            Assert.Equal(-1, multi.Puntuacion(new PointF(40, 0), 0));
            // Only whole targets fit: 210 mm of page over 46.5 mm targets is 4.52 rows.
            multi.MedidasPapel = new Size(1169, 854);
            multi.DianasV = 9;
            Assert.Equal(4, multi.DianasV);
        }

        [Fact]
        public void TargetListSortsByItsText()
        {
            List<ParClaveValor<ParClaveValor<int, string>, string>> lista = new List<ParClaveValor<ParClaveValor<int, string>, string>>
            {
                new ParClaveValor<ParClaveValor<int, string>, string>(new ParClaveValor<int, string>(2, "Suizo"), "2|10.0m (B - Suizo)"),
                new ParClaveValor<ParClaveValor<int, string>, string>(new ParClaveValor<int, string>(10, "AEPC"), "10|10.0m (A - AEPC)"),
            };
            // By the text, not by the code.
            lista.Sort();
            Assert.Equal(10, lista[0].Clave().Clave());
            Assert.Equal("AEPC", lista[0].Clave().Valor());
        }

        /// <summary>
        /// An add-on target: a grid of 2 x 2 targets that scores 10 inside 5 mm and 1 elsewhere.
        /// </summary>
        public class DianaAddOn : IExtensionTarget
        {
            public DianaAddOn(ITargetBase b)
            {
            }
            public string Tip { get { return "prueba"; } }
            public string Mnemonic { get { return "PRB"; } }
            public bool DebugMode { get { return false; } }
            public float DebugAngle { get { return 0; } }
            public int TargetsHorizontal { get; set; } = 2;
            public int TargetsVertical { get; set; } = 2;
            public float Radius { get; set; }
            public KeyValuePairES<bool, string> ExternalGuides { get; set; } = new KeyValuePairES<bool, string>(true, "");
            public float ExternalGuidesThick { get; set; }
            public KeyValuePairES<bool, string> InternalGuides { get; set; } = new KeyValuePairES<bool, string>(true, "");
            public float InternalGuidesThick { get; set; }
            public KeyValuePairES<bool, string> Border { get; set; } = new KeyValuePairES<bool, string>(true, "");
            public float BorderThick { get; set; }
            public float RingThick { get; set; }
            public KeyValuePairES<Color, string> CenterColor { get; set; }
            public int CenterStart { get; set; }
            public List<RectangleF> BlindAreas { get { return new List<RectangleF> { new RectangleF(0, 0, 10, 10) }; } }
            public List<PointF> TargetCenters { get { return new List<PointF> { new PointF(50, 50) }; } }
            public RectangleF Frame { get { return new RectangleF(0, 0, 200, 200); } }
            public void PrintTarget(Graphics gr, int number) { }
            public int Score(PointF center, float calibre) { return center.X * center.X + center.Y * center.Y <= 25 ? 10 : 20; }
            public override string ToString() { return "DianaAddOn"; }
        }

        private class Aplicacion : IESniperAppWeb
        {
            public System.Data.Common.DbConnection Conexion { get { return null; } }
            public System.Data.Common.DbConnection ConexionMsg { get { return null; } }
            public int Puesto { get { return 0; } }
            public string RutaTrabajo { get { return ""; } }
            public string Idioma { get { return "spa"; } }
            public string Camara { get { return ""; } }
            public List<Type> CameraAddOns { get { return new List<Type>(); } }
            public List<Type> TargetAddOns { get { return new List<Type> { typeof(DianaAddOn) }; } }
            public MessageData GetMessage() { return null; }
            public void SendMessage(string clave, string valor) { }
            public void SendMessageList(List<ParClaveValor<string, string>> mensajes) { }
            public void Terminate() { }
        }

        [Fact]
        public void StationDatabaseLoadsBuiltInAndAddOnTargets()
        {
            Entorno.CrearBasesDeDatos();
            Entorno.Sql(Entorno.Puesto, "INSERT INTO blancos VALUES (8, NULL), (20, @p0)", typeof(DianaAddOn).ToString());
            Entorno.Sql(Entorno.Puesto, "INSERT INTO tDianas VALUES (1, 8, 1, 1, 70, 1169, 827, -1, 5, 1), (2, 20, 2, 2, 45, 1169, 827, -1, 5, 1)");
            using (MySqlConnection cn = new MySqlConnection(Entorno.Puesto))
            {
                cn.Open();
                DianaBase.Conexion = cn;
                DianaBase.Aplicacion = new Aplicacion();

                DianaBase estandar = DianaBase.CargarDiana(1);
                Assert.IsType<StandardTarget>(estandar);
                Assert.Equal(1, estandar.CodBlanco);

                DianaBase addon = DianaBase.CargarDiana(2);
                Assert.IsType<DianaExtension>(addon);
                Assert.Equal(4, addon.CentrosDianas(Encuadre()).Length);
                // The add-on's score, clamped to 10, with its text from the resources.
                Assert.Equal(10, addon.Puntuacion(new PointF(1, 1), 0));
                Assert.Equal(10, addon.Puntuacion(new PointF(9, 9), 0));
                Assert.Equal("10 puntos", addon.Indicacion(new PointF(1, 1), 0));
                // A shot on the add-on's blind area is not valid.
                Assert.False(addon.DisparoValido(new PointF(-45, -45), 1));
                Assert.True(addon.DisparoValido(new PointF(0, 0), 1));
                // 240 mm of page over 90 mm targets is 2.67 rows: two fit.
                addon.MedidasPapel = new Size(1169, 972);
                addon.DianasV = 9;
                Assert.Equal(2, addon.DianasV);

                Assert.IsType<FreeGridTarget>(DianaBase.CargarDiana(-1));
            }
        }
    }
}
