using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Data;
using System.Data.Common;
using E_Sniper.Utiles;
using E_Sniper.AddOns.Interfaces;

namespace E_Sniper.Objetos
{
    /// <summary>
    /// Contiene las propiedades básicas que tendrá cualquier blanco definido por el usuario
    /// </summary>
    public abstract class DianaBase
    {
        /// <summary>
        /// Códigos: el resto de los códigos están incluidos en los libros negros
        /// -1: Informe de tiradores
        /// </summary>
        protected Vector3D m_pBase3D2DX;
        protected Vector3D m_pBase3D2DY;
        protected Vector3D m_pFoco;
        protected Vector3D m_p0Diana;
        protected Vector3D m_V1Diana;
        protected Vector3D m_V2Diana;
        protected List<Vector3D> m_pEncuadre;
        protected bool m_bOrientacion;
        protected int m_nCodBlanco;
        protected List<RectangleF> m_lNumeros;
        protected List<PointF> m_lCentros;
        /// <summary>
        /// Indica si las dianas deben crearse en agrupaciones o de forma individual
        /// </summary>
        protected bool m_bGrupos;

        /// <summary>
        /// Referencia a la aplicación WEB que permite extraer recursos de la tabla de recursos
        /// </summary>
        public static E_Sniper.Interfaces.IESniperAppWeb Aplicacion = null;
        protected static DbConnection m_cContexto;

        /// <summary>
        /// Definición: el número que define el blanco
        /// </summary>
        protected abstract int Codigo
        {
            get;
        }
        /// <summary>
        /// Indicación al disparador de la diana para que la encuadre
        /// </summary>
        public abstract string IndicacionEncuadre
        {
            get;
        }
        /// <summary>
        /// Tamaño en mm mínimo que debe tener el papel para que se pueda generar la diana
        /// </summary>
        public abstract int MedidaMinima
        {
            get;
        }

        /// <summary>
        /// Radio máximo que pueden tener las dianas
        /// </summary>
        protected abstract float MaxRadio
        {
            get;
        }



        static DianaBase()
        {
        }
        public DianaBase()
        {
        }


        /// <summary>
        /// Indica si se pretende mostrar sólo una agrupación y sacar en un informe un sólo disparo de puntería o si se van
        /// a mostrar toda la agrupación de disparos de puntería
        /// </summary>
        public virtual bool Depuracion
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Angulo máximo entre el disparo de marca y de puntería cuando se están grabando disparos individuales
        /// </summary>
        public virtual float AnguloDisparos
        {
            get
            {
                return 80f;
            }
        }
        /// <summary>
        /// El connection que se ha proporcionado para poder sacar datos de la base de datos
        /// </summary>
        public static DbConnection Conexion
        {
            get
            {
                return m_cContexto;
            }
            set
            {
                m_cContexto = value;
            }
        }
        /// <summary>
        /// Código en la base de datos del blanco que se está utilizando
        /// </summary>
        public int CodBlanco
        {
            get
            {
                return m_nCodBlanco;
            }
        }
        /// <summary>
        /// Indica el tamaño real del papel físico sobre el que se está imprimiendo
        /// </summary>
        public Size MedidasPapel
        {
            get {
                return new Size(m_nAnchoPapel, m_nAltoPapel);
            }
            set {
                // Portrait (width below height) sets m_bOrientacion, which selects the margin
                // layout in MedidasPagina.
                m_nAnchoPapel = value.Width;
                m_nAltoPapel = value.Height;
                if (m_nAnchoPapel < m_nAltoPapel)
                {
                    m_bOrientacion = true;
                }
                else
                {
                    m_bOrientacion = false;
                }
            }
        }
        /// <summary>
        /// Define el número de columnas con las que trabajará el motor de generación de la diana
        /// </summary>
        public virtual int DianasH
        {
            get {
                return m_nDianasAncho;
            }
            set {
                // Clamped to 1..MaxDianasHorizontal and then raised to m_nMinDianasX. The minimum
                // wins even when it exceeds what fits on the page.
                m_nDianasAncho = Math.Max(Math.Min(value, MaxDianasHorizontal), 1);
                if (m_nDianasAncho < m_nMinDianasX)
                {
                    m_nDianasAncho = m_nMinDianasX;
                }
            }
        }
        /// <summary>
        /// Define el número de filas en las que se dibujará la diana
        /// </summary>
        public virtual int DianasV
        {
            get {
                return m_nDianasAlto;
            }
            set {                
                m_nDianasAlto = Math.Max(Math.Min(value, MaxDianasVertical), 1);
                if (m_nDianasAlto < m_nMinDianasY)
                {
                    m_nDianasAlto = m_nMinDianasY;
                }
            }
        }
        /// <summary>
        /// Determina el ancho en mm del círculo 10
        /// </summary>
        public virtual float AnchoDiana
        {
            get
            {
                return m_nCirculo;
            }
            set
            {
                // Kept between 0.1 and 10 mm.
                m_nCirculo = Math.Min(Math.Max(value, 0.1f), 10f);
            }
        }
        /// <summary>
        /// Radio en mm que tendrán las dianas
        /// </summary>
        public virtual float RadioDiana
        {
            get
            {
                return m_nRadio;
            }
            set
            {
                // The radius is kept within 10..MaxRadio and rounded to 2 decimals. The column and
                // row counts are then re-applied, because a new radius changes how many targets
                // fit.
                m_nRadio = (float)(Math.Round(Math.Max(10f, Math.Min(MaxRadio, value)), 2));
                DianasH = m_nDianasAncho;
                DianasV = m_nDianasAlto;
            }
        }
        /// <summary>
        /// Determina el color y la distancia del cuadro que se pondrá en el centro de todo el blanco
        /// </summary>
        public virtual ParClaveValor<Color, string> ColorCentro
        {
            get
            {
                return new ParClaveValor<Color, string>(m_cColor, string.Empty);
            }
            set
            {
                m_cColor = value.Clave();
            }
        }



        /// <summary>
        /// Texto que tiene el diámetro o radio en la extensión
        /// </summary>
        public virtual string RadioTxt
        {
            get {
                return string.Empty;
            }
        }


        /// <summary>
        /// Indica el radio máximo que puede tener la extensión por defecto, si retorna un valor inferior a 0, consideramos que
        /// al disparador no le vamos a pedir un radio
        /// </summary>
        public virtual float RadioEncuadre
        {
            get
            {
                return -1;
            }
        }

        

        /// <summary>
        /// El número de blanco que se utilizará en tiro de precisión. Si retorna 4 o más es porque habrá varios blancos.
        ///  Tendrá valores entre 1 y PuntosEncuadre
        /// </summary>
        public int NumBlanco
        {
            get
            {
                return m_nBlanco;
            }
            set
            {
                m_nBlanco = value;
            }
        }
        /// <summary>
        /// Indica el número de puntos del encuadre en el que habrá que realizar encuadre obligatorio. Las esquinas (0, 1, Ancho) a (0, 1, Alto)
        /// no se pidena encuadre, se generan automáticamente, las n primeras dianas sí.
        /// 
        /// </summary>
        public virtual int PuntosEncuadre
        {
            get
            {
                return 4;
            }
        }
        /// <summary>
        /// Después de generar todo el contenido, calcula el número máximo de filas posibles
        /// </summary>
        protected virtual int MaxDianasVertical
        {
            get
            {

                int my, mx;
                Size tmp;
                MedidasPagina(out mx, out my, out tmp);

                // Each target takes 2*(radius+0.5) mm, and only whole targets fit. For example, a
                // 203 mm height with radius 22 gives 203/45 = 4.51, which is 4 rows.
                return (int)(my / (2 * (m_nRadio + 0.5f)));
            }
        }
        /// <summary>
        /// Después de generar todo el contenido, calcula el máximo posible de columnas
        /// </summary>
        protected virtual int MaxDianasHorizontal
        {
            get
            {

                int my, mx;
                Size tmp;
                MedidasPagina(out mx, out my, out tmp);

                return (int)(mx / (2 * (m_nRadio + 0.5f)));
            }
        }



        /// <summary>
        /// Calcula la puntuación final del disparo. Se le proporciona el radio de las dianas en milímetros al
        /// sistema para poder ajustarlo a lo que se pueda
        /// </summary>
        /// <param name="p">Punto de impacto del disparo</param>
        public virtual int Puntuacion(PointF p, float radiodisparo)
        {
            return 0;
        }

        /// <summary>
        /// Retorna una cadena con información del impacto de disparo. Se le proporciona el radio de las dianas en milímetros al
        /// sistema para poder ajustarlo a lo que se pueda
        /// </summary>
        public virtual string Indicacion(PointF p, float radiodisparo)
        {
            return Strings.LocalizedTextHu();
        }



        /// <summary>
        /// Devuelve una instancia con los datos que se han extraido de la base de datos
        /// </summary>
        public static DianaBase CargarDiana(int codigo)
        {
            if (codigo == -1)
            {
                return new FreeGridTarget();
            }


            //Cadenas que nos servirán para extraer datos de la base
            string consulta;
            //Contextos de base de datos: Command y Reader para los usos de extracción de datos de la base de datos
            DbCommand cm;
            DbDataReader rd;

            //Obtenemos el código en la base de datos del blanco y la descripción
            cm = m_cContexto.CreateCommand();
            cm.CommandText = "SELECT codBlanco FROM tDianas WHERE codDiana=" + codigo.ToString();
            // ExecuteScalar gives null when no tDianas row matches, and Convert.ToInt32(null) is
            // 0, so an unknown target code looks up blanco 0.
            int blanco = Convert.ToInt32(cm.ExecuteScalar());
            cm.CommandText = "SELECT ObjetoExtension FROM blancos WHERE codBlanco=" + blanco.ToString();
            // A missing blancos row gives null, which Convert.ToString turns into an empty name.
            consulta = Convert.ToString(cm.ExecuteScalar());


            // Buscamos en todas las clases que existen heredadas de DianaBase
            DianaBase blank = null;
            if (consulta == null || consulta == string.Empty)
            {
                // With no extension name stored, the built-in subclasses of this assembly are
                // scanned. The blanco code is matched against the Order of each class's
                // OrderedTextAttribute, and the last match wins.
                Type[] lt = Assembly.GetExecutingAssembly().GetTypes();
                foreach (Type t in lt)
                {
                    if (t.IsSubclassOf(typeof(DianaBase)) && !t.IsAbstract && t.GetInterface(Resources.s_ITargetBase) == null)
                    {
                        object[] atr = t.GetCustomAttributes(typeof(OrderedTextAttribute), false);

                        //Si el cósigo coincide con el número de blanco metemos la creación del objeto en la cadena que devolvemos
                        if (atr[0] != null && ((OrderedTextAttribute)atr[0]).Order() == blanco)
                        {
                            blank = (DianaBase)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                        }

                    }
                }
            }
            else
            {
                try
                {
                    DianaExtension ext = new DianaExtension();
                    blank = ext;
                    // The add-on type is found by its ToString() name and built through its
                    // constructor taking ITargetBase, with this wrapper passed in. Setting
                    // Extension then copies the add-on's grid and styling into the wrapper. Any
                    // failure, including no matching add-on, leaves blank null and the method
                    // returns null.
                    ext.Extension = (IExtensionTarget)Aplicacion.TargetAddOns.First(g => g.ToString() == consulta).GetConstructor(new Type[] { typeof(ITargetBase) }).Invoke(new object[] { (ITargetBase)blank });
                }
                catch
                {
                    blank = null;
                }
            }

            //Finalmente sacamos las propiedades que queremos cargar de este blanco
            if (blank != null)
            {
                // The stored row overrides the defaults that Extension applied. It writes fields
                // directly, so the DianasH/DianasV/RadioDiana clamps are bypassed. MedidasPapel
                // goes through its setter so that orientation is recomputed.
                cm.CommandText = "SELECT * FROM tDianas WHERE codDiana=" + codigo.ToString();
                rd = cm.ExecuteReader(CommandBehavior.SingleRow);
                if (rd.Read())
                {
                    blank.m_nDianasAncho = Convert.ToInt32(rd["DianasH"]);
                    blank.m_nDianasAlto = Convert.ToInt32(rd["DianasV"]);
                    blank.m_nRadio = Convert.ToSingle(rd["RadioDianas"]);
                    blank.m_nCodBlanco = codigo;
                    blank.MedidasPapel = new Size(Convert.ToInt32(rd["AnchoPapel"]), Convert.ToInt32(rd["AltoPapel"]));
                    blank.m_cColor = System.Drawing.Color.FromArgb(Convert.ToInt32(rd["ColorCentro"]));
                    blank.m_nCentroColor = Convert.ToInt32(rd["DistNombreDiana"]);
                    blank.NumBlanco = Convert.ToInt32(rd["DisparoDiana"]);
                }
                // The reader is closed before SituaNumeros runs, because the connection can serve
                // only one open reader.
                rd.Close();
                blank.SituaNumeros();
                return blank;
            }

            return null;
        }


        /// <summary>
        /// Si está sobrecargada con extension, cuando se llame el motor generará los numeritos de las dianas para poder clicarlos
        /// correctamente
        /// </summary>
        protected virtual void SituaNumeros()
        {
        }

        /// <summary>
        /// Una extensión nos indicará el tamaño físico del papel sobre el que estamos imprimiendo los blancos
        /// </summary>
        protected virtual void MedidasPagina(out int mmx, out int mmy, out Size borde)
        {

            // Paper sizes are in hundredths of an inch. The default 1169 gives 1169*25.4/100 ≈ 297
            // mm, and 827 gives ≈ 210 mm.
            mmx = Convert.ToInt32(m_nAnchoPapel * 25.4f / 100.0f);
            mmy = Convert.ToInt32(m_nAltoPapel * 25.4f / 100.0f);

            //Cuando el papel se imprime en horizontal la hoja tendrá un margen mayor en el largo que en el ancho
            //En caso contrario será al revés
            if (m_bOrientacion)
            {
                borde = new Size(5, 2);
                mmy -= 18;
                mmx -= 7;

            }
            else
            {
                borde = new Size(2, 5);
                mmy -= 7;
                mmx -= 18;
            }
        }

        /// <summary>
        /// Sitúa las dianas del blanco a partir de los datos que se han recogido en el sistema de encuadre
        /// </summary>
        /// <param name="puntos">Los 4 puntos de pantalla en los que se hizo encuadre obligatorio</param>
        protected void SituaDianas(Vector3D[] puntos)
        {

            // The focal point is fixed at (320,240,1000), and every screen point is treated as a
            // ray from it.
            m_pFoco = new Vector3D(320, 240, 1000);



            Vector3D minp1 = puntos[0] - m_pFoco;
            Vector3D minp2 = puntos[1] - m_pFoco;
            Vector3D minp3 = puntos[2] - m_pFoco;
            Vector3D minp4 = puntos[3] - m_pFoco;

            // Encuadre must fill m_pEncuadre before index 0 and 1 are read just below.
            Encuadre();
            Vector3D mint1 = null, mint2 = null;

            Vector3D mins;
            double max = 0.1;

            Vector3D minA = new Vector3D(minp2.X(), minp3.X(), -minp4.X());
            Vector3D minB = new Vector3D(minp2.Y(), minp3.Y(), -minp4.Y());
            Vector3D minC = new Vector3D(minp2.Z(), minp3.Z(), -minp4.Z());
            // This solves for s1..s3 in s1*p2 + s2*p3 - s3*p4 = 0.1*p1, with the first ray scaled
            // by 0.1 (max). This fixes the relative depths of the four frame corners along their
            // rays.
            mins = Vector3D.SolveLinearSystem(minA, minB, minC, Math.Round(0.1 * minp1.X(), precision), Math.Round(0.1 * minp1.Y(), precision), Math.Round(0.1 * minp1.Z(), precision));

            double minm = (m_pEncuadre[1] - m_pEncuadre[0]).Length();

            Vector3D p = m_pFoco + max * minp1;
            Vector3D q = m_pFoco + mins.X() * minp2;
            Vector3D pq = q - p;
            // The ratio between the real distance from frame corner 0 to corner 1 and the unscaled
            // 3D distance from p to q. It rescales all depths so the plane has true size.
            double mint = Math.Round(minm / pq.Length(), precision);



            m_p0Diana = m_pFoco + Math.Round(max * mint, precision) * minp1;
            mint1 = m_pFoco + Math.Round(mins.X() * mint, precision) * minp2;
            mint2 = m_pFoco + Math.Round(mins.Y() * mint, precision) * minp3;

            m_V1Diana = mint1 - m_p0Diana;
            m_V2Diana = mint2 - m_p0Diana;

            // These are linear maps from a 3D point on the target plane to frame X and Y, fitted
            // so the three corners land on m_pEncuadre[0..2].
            m_pBase3D2DX = Vector3D.SolveLinearSystem(m_p0Diana, mint1, mint2, m_pEncuadre[0].X(), m_pEncuadre[1].X(), m_pEncuadre[2].X());
            m_pBase3D2DY = Vector3D.SolveLinearSystem(m_p0Diana, mint1, mint2, m_pEncuadre[0].Y(), m_pEncuadre[1].Y(), m_pEncuadre[2].Y());

        }


        /// <summary>
        /// Devuelve el punto de la diana correspondiente al punto que se le pasa por parámetro
        /// </summary>
        public PointF ProyectaPunto(PointF p)
        {


            Encuadre();
            Vector3D P = new Vector3D(p.X, p.Y, 0) - m_pFoco;
            Vector3D f = m_pFoco - m_p0Diana;
            Vector3D W;

            // This intersects the screen ray P with the target plane p0 + a*V1 + b*V2. W.Z() is
            // the distance along the ray.
            W = Vector3D.SolveLinearSystem(new Vector3D(m_V1Diana.X(), m_V2Diana.X(), -P.X()), new Vector3D(m_V1Diana.Y(), m_V2Diana.Y(), -P.Y()), new Vector3D(m_V1Diana.Z(), m_V2Diana.Z(), -P.Z()), f.X(), f.Y(), f.Z());

            Vector3D mtmp = m_pFoco + W.Z() * P;
            // The dot products with the fitted bases turn the 3D hit into frame coordinates.
            PointF punto = new PointF((float)(mtmp * m_pBase3D2DX), (float)(mtmp * m_pBase3D2DY));
            return punto;
        }


        protected PointF Diana2Pantalla(PointF pdiana)
        {

            // Target coordinates act as fractions of the V1/V2 edges, so (0,0) is corner 0 and
            // (1,1) the opposite corner.
            Vector3D ponto = m_p0Diana + pdiana.X * m_V1Diana + pdiana.Y * m_V2Diana;
            Vector3D a, b;
            a = ponto - m_pFoco;
            b = m_pFoco;

            // The point's ray from the focus is intersected with the screen plane z=0 to get pixel
            // coordinates.
            Vector3D W = Vector3D.SolveLinearSystem(new Vector3D(10, 0, -a.X()), new Vector3D(0, 10, -a.Y()), new Vector3D(0, 0, -a.Z()), b.X(), b.Y(), b.Z());
            Vector3D mtmp = m_pFoco + W.Z() * a;
            return new PointF((float)(mtmp.X()), (float)(mtmp.Y()));

        }

        /// <summary>
        /// Calcula la distancia entre dos puntos de pantalla, para utilizarse principalmente en la detección de dianas precisión
        /// </summary>
        public PointF DistanciaPuntosProyectada(PointF p1, PointF p2)
        {

            p1 = ProyectaPunto(p1);
            p2 = ProyectaPunto(p2);

            return new PointF(p1.X - p2.X, p1.Y - p2.Y);
        }

        /// <summary>
        /// Ordena la captura del encuadre para realizar los calculos correspondientes
        /// </summary>
        protected virtual void OrdenaEncuadre(Point[] encuadre)
        {
            Point p1 = encuadre[0];
            Point p2 = encuadre[1];
            Point p3 = encuadre[2];
            Point p4 = encuadre[3];

            // Three adjacent swaps by distance from the screen origin carry the farthest point
            // into encuadre[3]. The other three come out only partly sorted.
            if (new Vector3D(p1.X, p1.Y, 0).Length() > new Vector3D(p2.X, p2.Y, 0).Length())
            {
                Point tmp = p2;
                p2 = p1;
                p1 = tmp;
                encuadre[0] = p1;
                encuadre[1] = p2;
            }
            if (new Vector3D(p2.X, p2.Y, 0).Length() > new Vector3D(p3.X, p3.Y, 0).Length())
            {
                Point tmp = p3;
                p3 = p2;
                p2 = tmp;
                encuadre[1] = p2;
                encuadre[2] = p3;
            }
            if (new Vector3D(p3.X, p3.Y, 0).Length() > new Vector3D(p4.X, p4.Y, 0).Length())
            {
                Point tmp = p4;
                p4 = p3;
                p3 = tmp;
                encuadre[2] = p3;
            }
            encuadre[3] = p4;

            // If either of the first two points lies below the third, it is moved into slot 2, so
            // the lower point sits there.
            if (p1.Y > p3.Y || p2.Y > p3.Y)
            {
                if (p1.Y > p2.Y)
                {
                    encuadre[2] = p1;
                    p1 = p3;
                }
                else
                {
                    encuadre[2] = p2;
                    p2 = p3;
                    encuadre[1] = p2;
                }
            }
            // This puts the leftmost of the top pair in slot 0 and the other in slot 1.
            if (p1.X > p2.X)
            {
                encuadre[1] = p1;
                p1 = p2;
            }
            encuadre[0] = p1;
        }

        /// <summary>
        /// Prepara los puntos de encuadre de la diana para realizar los cálculos
        /// </summary>
        protected abstract void Encuadre();

        /// <summary>
        /// Indica la precisión con la que se realizan los cálculos de SW, debe estar entre 7 y 10
        /// </summary>
        protected int precision = 10;
        protected int precisionp = 1;

        //Propiedades
        protected bool m_bBorde = true;
        protected float m_nBorde = 2;
        protected bool m_bRayos = true;
        protected bool m_bGuias = true;
        protected float m_nCirculo = 2;
        protected float m_nRayos = 2f;
        protected float m_nGuias = 0.5f;

        protected int m_nAnchoPapel = 1169;
        protected int m_nAltoPapel = 827;
        protected int m_nDianasAncho = 5;
        protected int m_nDianasAlto = 3;
        protected float m_nRadio = 22f;
        protected int m_nMinDianasX = 1;
        protected int m_nMinDianasY = 1;
        protected int m_nBlanco = 1;
        protected Color m_cColor = Color.White;
        protected int m_nCentroColor = 5;

        /// <summary>
        /// Retorna los centros de las dianas que se pintarán en pantalla, también marca los centros de las dianas calculadas para que
        /// el resto del sistema pueda localizarlos sin problemas
        /// </summary>
        public abstract Point[] CentrosDianas(Point[] encuadre);

        /// <summary>
        /// Calcula la precisión que ha realizado el tirador para poder mostrarla en los informes del sistema
        /// </summary>
        public virtual void CalculaPrecision(int sigma)
        {
            CalculaPrecision(m_nCodBlanco, sigma, m_cContexto);
        }

        /// <summary>
        /// Shots with DisparoRealizado=1 are read in codAgrupacion order and given to
        /// PointCluster.TryAddSample in turn. A shot no cluster accepts starts a new one. A
        /// codblanco of 0 or less does nothing.
        /// </summary>
        public static void CalculaPrecision(int codblanco, int sigma, DbConnection conexion)
        {
            LayoutRecord da;
            DbTransaction tr = null;
            try
            {
                if (codblanco > 0)
                {

                    List<PointCluster> lp = new List<PointCluster>();

                    //Extraemos las agrupaciones
                    DbCommand cm = conexion.CreateCommand();
                    cm.CommandText = "SELECT codDisparo, codAgrupacion, horizontal, vertical, codigo FROM disparospunterias WHERE CodBlanco=" + codblanco.ToString() + " AND DisparoRealizado=1 ORDER BY codAgrupacion";
                    DbDataReader dr = cm.ExecuteReader();
                    List<PlayerRecord> ld = new List<PlayerRecord>();
                    while (dr.Read())
                    {
                        ld.Add(new PlayerRecord(dr));
                    }
                    dr.Close();

                    bool luz;

                    foreach (PlayerRecord d in ld)
                    {
                        luz = false;
                        foreach (PointCluster g in lp)
                        {
                            if (g.TryAddSample(d))
                            {
                                luz = true;
                                break;
                            }
                        }
                        if (!luz)
                        {
                            lp.Add(new PointCluster(d));
                        }
                    }



                    // The transaction starts only after all reads are done, so the open reader
                    // never overlaps it.
                    tr = conexion.BeginTransaction();
                    cm.Transaction = tr;

                    // The target's earlier groups are removed before the new ones are stored.
                    cm.CommandText = "DELETE FROM agrupaciones WHERE codBlanco=" + codblanco.ToString();
                    cm.ExecuteNonQuery();
                    foreach (PointCluster g in lp)
                    {
                        if (g.PointCount() > 0)
                        {
                            da = new LayoutRecord();
                            da.Tirador(g.AnchorX());
                            da.DShot(g.AnchorY());
                            da.DistanciaMaxima((float)g.MaxDistance());
                            da.DistanciaMinima((float)g.MinDistance());
                            da.DistanciaMedia((float)g.TotalDistance() / g.PointCount());
                            da.CodBlanco(codblanco);
                            RectangleF encaje = g.ComputeBounds(sigma);
                            // An empty bounding box stores zero centre and radius instead of
                            // values derived from it.
                            if (encaje == RectangleF.Empty)
                            {
                                da.CentroX(0f);
                                da.CentroY(0f);
                                da.Radio(0f);
                            }
                            else
                            {
                                da.CentroX((encaje.Left + encaje.Right) / 2);
                                da.CentroY((encaje.Top + encaje.Bottom) / 2);
                                // The stored radius is the larger side of the box.
                                da.Radio(Math.Max(encaje.Width, encaje.Height));
                            }
                            da.Save(conexion, tr);

                        }
                    }
                    tr.Commit();



                }
            }
            catch
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
            }

        }



        /// <summary>
        /// Muestra si el punto de impacto es válido para generar puntos de precisión, hay que tener en cuenta que el punto de disparo 
        /// viene dado en mm de pantalla y nos lo devolverán en mm de pantalla también, convertirlo mediante las funciones de la clase
        /// para generar ese punto de pantalla
        /// </summary>
        /// <param name="disparo">Punto y distancia del centro de la agrupación al impacto</param>
        /// <param name="numdiana">Número de diana en el que se quiere comprobar el disparo</param>
        /// <returns>Devolverá true siempre que los disparos hayan impactado sobre posiciones permitidas</returns>
        public virtual bool DisparoValido(PointF disparo, int numdiana)
        {
            return true;
        }





    }
}
