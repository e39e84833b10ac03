using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using E_Sniper.AddOns.Interfaces;
using E_Sniper.AddOns.Utils;
using E_Sniper.Utiles;
using System.Data.Common;
namespace E_Sniper.Objetos
{
    public class DianaExtension : DianaBase, ITargetBase
    {

        private IExtensionTarget m_etExtension;

        public DianaExtension()
        {

        }

        public DianaExtension(IExtensionTarget ext)
        {
            this.Extension = ext;
        }

        public IExtensionTarget Extension
        {
            get
            {
                return m_etExtension;
            }
            set
            {
                m_etExtension = value;

                //Por defecto establecemos un valor de las propiedades que vienen del blanco
                m_nCirculo = 0.2f;
                m_nRayos = 10f;
                m_nDianasAncho = 1;
                m_nDianasAlto = 1;


                //La fila y columna de las dianas no debe estar en menos de 1
                m_nDianasAncho = m_etExtension.TargetsHorizontal;
                m_nDianasAlto = m_etExtension.TargetsVertical;

                // A zero row or column count throws. A grid of more than one target needs at least
                // 2 in both directions, and that minimum is also kept for later DianasH/DianasV
                // changes.
                if (m_nDianasAlto * m_nDianasAncho == 0)
                {
                    throw new Exception(Strings.LocalizedTextHm());
                }
                if ((m_nDianasAlto * m_nDianasAncho > 1))
                {

                    if (m_nDianasAncho < 2 || m_nDianasAlto < 2)
                    {
                        throw new Exception(Strings.LocalizedTextHn());
                    }
                    m_nMinDianasX = 2;
                    m_nMinDianasY = 2;
                }
                else
                {
                    m_nMinDianasX = 1;
                    m_nMinDianasY = 1;
                }

                //El tamaño de los blancos debe estar entre 10 y 45 mm si el número de dianas es superior a 2, en caso contrario entre 10 y 70 mm
                if (m_nDianasAlto * m_nDianasAncho > 1)
                {
                    m_nRadio = 45f;
                }
                else
                {
                    m_nRadio = 70;
                }

                //Establecemos los valores
                m_etExtension.Radius = m_nRadio;

                m_bRayos = m_etExtension.ExternalGuides.Key;
                m_nRayos = m_etExtension.ExternalGuidesThick;

                m_bBorde = m_etExtension.Border.Key;
                m_nBorde = m_etExtension.BorderThick;

                m_bGuias = m_etExtension.InternalGuides.Key;
                m_nGuias = m_etExtension.InternalGuidesThick;

                m_nCirculo = m_etExtension.RingThick;                

            }
        }

        public int TargetsHorizontal
        {
            get
            {
                return m_nDianasAncho;
            }
            set
            {
                this.DianasH = value;
            }
        }
        public int TargetsVertical
        {
            get
            {
                return m_nDianasAlto;
            }
            set
            {
                this.DianasV = value;
            }
        }
        public float Radius
        {
            get
            {
                return m_nRadio;
            }
            set
            {
                this.RadioDiana = value;
            }
        }
        public KeyValuePairES<bool, string> ExternalGuides
        {
            get
            {
                return new KeyValuePairES<bool, string>(m_bRayos, string.Empty);
            }
            set
            {
                m_bRayos = value.Key;
            }
        }
        public float ExternalGuidesThick
        {
            get
            {
                return m_nRayos;
            }
            set
            {
                m_nRayos = value;
            }
        }
        public KeyValuePairES<bool, string> InternalGuides
        {
            get
            {
                return new KeyValuePairES<bool, string>(m_bGuias, string.Empty);
            }
            set
            {
                m_bGuias = value.Key;
            }
        }
        public float InternalGuidesThick
        {
            get
            {
                return m_nGuias;
            }
            set
            {
                m_nGuias = value;
            }
        }
        public KeyValuePairES<bool, string> Border
        {
            get
            {
                return new KeyValuePairES<bool, string>(m_bBorde, string.Empty);
            }
            set
            {
                m_bBorde = value.Key;
            }
        }
        public float BorderThick
        {
            get
            {
                return m_nBorde;
            }
            set
            {
                m_nBorde = value;
            }
        }
        public float RingThick
        {
            get
            {
                return m_nCirculo;
            }
            set
            {
                m_nCirculo = value;
            }
        }
        public KeyValuePairES<Color, string> CenterColor
        {
            get
            {
                return new KeyValuePairES<Color, string>(ColorCentro.Clave(), ColorCentro.Valor());
            }
            set
            {
                ColorCentro = new ParClaveValor<Color, string>(value.Key, value.Value);
            }
        }
        public int CenterStart
        {
            get
            {
                return m_nCentroColor;
            }
            set
            {
                m_nCentroColor = value;
            }
        }
        

        public void DrawFramePoints(Graphics gr)
        {
        }



        #region Métodos de ITargetBase

        /// <summary>
        /// Tamaño físico del material que se va a imprimir
        /// </summary>
        public void PageSize(out int mmx, out int mmy, out Size border)
        {
            MedidasPagina(out mmx, out mmy, out border);
        }
        #endregion

        #region Propiedades de DianaBase

        public override bool Depuracion
        {
            get
            {
                return m_etExtension.DebugMode;                
            }
        }

        public override float AnguloDisparos
        {
            get
            {
                return m_etExtension.DebugAngle;
            }
        }

        /// <summary>
        /// Definición: el número que define el blanco
        /// </summary>
        protected override int Codigo
        {
            get
            {
                //Sacamos los datos de los blancos de la tabla de blancos
                try
                {
                    // The add-on's full type name is the key that links it to its row in Blancos.
                    // Any failure returns 0.
                    string tipo = m_etExtension.GetType().ToString();

                    DbCommand cm = DianaBase.m_cContexto.CreateCommand();
                    cm.CommandText = "SELECT CodBlanco FROM Blancos WHERE ObjetoExtension=@ObjetoExtension";
                    DbParameter pr = cm.CreateParameter();
                    pr.ParameterName = "@ObjetoExtension";
                    pr.Value = tipo;
                    cm.Parameters.Add(pr);
                    return Convert.ToInt32(cm.ExecuteScalar());
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Object que puede usarse con el PropertyGrid para poder editar propiedades específicas del blanco
        /// </summary>
        public object DianaProps
        {
            get
            {
                return m_etExtension;
            }
        }


        public override float RadioDiana
        {
            get
            {
                return base.RadioDiana;
            }
            set
            {
                base.RadioDiana = value;
            }
        }

        public override ParClaveValor<Color, string> ColorCentro
        {
            get
            {
                return base.ColorCentro;
            }
            set
            {
                base.ColorCentro = value;
            }
        }
        public override int DianasH
        {
            get
            {
                return base.DianasH;
            }
            set
            {
                base.DianasH = value;
            }
        }
        public override int DianasV
        {
            get
            {
                return base.DianasV;
            }
            set
            {
                base.DianasV = value;
            }
        }
        public override float AnchoDiana
        {
            get
            {
                return base.AnchoDiana;
            }
            set
            {
                base.AnchoDiana = value;
            }
        }


        /// <summary>
        /// Indica el radio máximo que puede tener la extensión por defecto, si retorna un valor inferior a 0, consideramos que
        /// al disparador no le vamos a pedir un radio
        /// </summary>
        public override float RadioEncuadre
        {
            get
            {
                // For example, a radius of 45 gives 5/(1.4142*45) ≈ 0.0786.
                return (float)Math.Round(5 / (1.4142 * m_nRadio), precision);
            }
        }

        /// <summary>
        /// Indicación al disparador de la diana para que la encuadre
        /// </summary>
        public override string IndicacionEncuadre
        {
            get
            {
                if (m_nDianasAlto * m_nDianasAncho > 1)
                {
                    // For a grid, the corner target numbers are 1, the width, the first of the
                    // last row, and the total. For example, 5x3 gives 1, 5, 11, 15.
                    return string.Format(Strings.GridFormat(), 1, m_nDianasAncho, 1 + m_nDianasAncho * (m_nDianasAlto - 1), m_nDianasAlto * m_nDianasAncho);
                }
                else
                {
                    return Strings.FramingHint();
                }
            }
        }

        /// <summary>
        /// Tamaño en mm mínimo que debe tener el papel para que se pueda generar la diana
        /// </summary>
        public override int MedidaMinima
        {
            get
            {
                return 787;
            }
        }





        public override string RadioTxt
        {
            get
            {
                return this.m_nRadio.ToString("0.00") + " " + Resources.txt_Milimetros;
            }
        }


        /// <summary>
        /// Indica el diámetro máximo para dianas o a menos que el número de dianas sea 1 el radio de cada diana, lo proporciona
        /// como el máximo para que quepan todas las dianas en el papel
        /// </summary>
        protected override float MaxRadio
        {
            get
            {
                int mmy, mmx;
                float v1, v2;
                Size tmp;

                MedidasPagina(out mmx, out mmy, out tmp);
                if (m_nDianasAlto * m_nDianasAncho > 1)
                {
                    // For a grid, the radius is capped so width/(2*columns) and height/(2*rows)
                    // both fit. A single target keeps 2.5 mm clear on each side.
                    v1 = mmx / (2f * Math.Max(m_nDianasAncho, m_nMinDianasX));
                    v2 = mmy / (2f * Math.Max(m_nDianasAlto, m_nMinDianasY));
                    return Math.Min(v1, v2);
                }
                else
                {
                    v1 = (mmx - 5) / 2f;
                    v2 = (mmy - 5) / 2f;
                    return Math.Min(v1, v2);
                }
            }
        }



        protected override int MaxDianasVertical
        {
            get
            {

                int my, mx;
                Size tmp;
                MedidasPagina(out mx, out my, out tmp);

                // Unlike the base class there is no 0.5 mm gap, so targets touch; only whole
                // targets fit.
                return (int)(my / (2.0f * m_nRadio));
            }
        }
        /// <summary>
        /// Después de generar todo el contenido, calcula el máximo posible de columnas
        /// </summary>
        protected override int MaxDianasHorizontal
        {
            get
            {

                int my, mx;
                Size tmp;
                MedidasPagina(out mx, out my, out tmp);

                return (int)(mx / (2.0f * m_nRadio));
            }
        }

        /// <summary>
        /// Genera los puntos de encuadre a partir del marco que indica la extensión
        /// </summary>
        protected override void Encuadre()
        {
            // The frame is built once from the extension's Frame. Later changes to Frame are not
            // picked up.
            if (m_pEncuadre == null)
            {
                RectangleF r = m_etExtension.Frame;
                m_pEncuadre = new List<Vector3D>();
                m_pEncuadre.Add(new Vector3D(r.X, r.Y, 0));
                m_pEncuadre.Add(new Vector3D(r.Right, r.Y, 0));
                m_pEncuadre.Add(new Vector3D(r.X, r.Bottom, 0));
                m_pEncuadre.Add(new Vector3D(r.Right, r.Bottom, 0));
            }
        }


        /// <summary>
        /// Retorna los centros de las dianas que se pintarán en pantalla, también marca los centros de las dianas calculadas para que
        /// el resto del sistema pueda localizarlos sin problemas
        /// </summary>
        public override Point[] CentrosDianas(Point[] encuadre)
        {
            // The screen corners are reordered in place before being used as the four framing
            // rays.
            OrdenaEncuadre(encuadre);

            Point[] p = new Point[m_nDianasAncho * m_nDianasAlto];
            Vector3D[] ps = new Vector3D[this.PuntosEncuadre];
            ps[0] = new Vector3D(encuadre[0].X, encuadre[0].Y, 0);
            ps[1] = new Vector3D(encuadre[1].X, encuadre[1].Y, 0);
            ps[2] = new Vector3D(encuadre[2].X, encuadre[2].Y, 0);
            ps[3] = new Vector3D(encuadre[3].X, encuadre[3].Y, 0);
            this.SituaDianas(ps);



            //Extraemos los puntos de cada diana
            if (this.m_nDianasAlto * this.m_nDianasAncho > 1)
            {

                for (int j = 0; j < this.m_nDianasAlto; j++)
                {
                    for (int i = 0; i < this.m_nDianasAncho; i++)
                    {
                        // Targets spread evenly from corner to corner, so the first and last ones
                        // sit exactly on the frame corners. This needs at least 2 in each
                        // direction, or it divides by zero.
                        PointF pt = new PointF((float)i / (float)(this.m_nDianasAncho - 1), (float)j / (float)(this.m_nDianasAlto - 1));
                        pt = this.Diana2Pantalla(pt);
                        p[i + j * this.m_nDianasAncho] = new Point((int)Math.Round(pt.X), (int)Math.Round(pt.Y));
                    }
                }
            }
            else
            {
                PointF pt = new PointF(0.5f, 0.5f);
                pt = this.Diana2Pantalla(pt);
                p[0] = new Point((int)Math.Round(pt.X), (int)Math.Round(pt.Y));
            }
            return p;
        }

        protected override void SituaNumeros()
        {
            this.m_lNumeros = m_etExtension.BlindAreas;
            this.m_lCentros = m_etExtension.TargetCenters;
        }

        public override bool DisparoValido(PointF disparo, int numdiana)
        {

            try
            {
                // numdiana is 1-based. An index out of range is caught below and counts as a valid
                // shot.
                PointF marca = new PointF(disparo.X + this.m_lCentros[numdiana - 1].X, disparo.Y + this.m_lCentros[numdiana - 1].Y);

                foreach (RectangleF r in this.m_lNumeros)
                {
                    if (r.Contains(marca))
                    {
                        return false;
                    }
                }
            }
            catch
            {

            }
            return true;

        }

        /// <summary>
        /// Calcula la puntuación final del disparo. Se le proporciona el radio de las dianas en milímetros al
        /// sistema para poder ajustarlo a lo que se pueda
        /// </summary>
        /// <param name="p">Punto de impacto del disparo</param>
        public override int Puntuacion(PointF p, float radiodisparo)
        {
            // The extension's score is clamped to -1..10. -1 means a miss and 0 means no score.
            return Math.Min(10, Math.Max(-1, m_etExtension.Score(p, radiodisparo)));
        }

        /// <summary>
        /// Retorna una cadena con información del impacto de disparo. Se le proporciona el radio de las dianas en milímetros al
        /// sistema para poder ajustarlo a lo que se pueda
        /// </summary>
        public override string Indicacion(PointF p, float radiodisparo)
        {
            int punt = Puntuacion(p, radiodisparo);
            if (punt == -1)
            {
                //Disparo fuera de diana
                return Strings.MissMessage();
            }
            if (punt == 0)
            {
                //Puntuación no calculada
                return Strings.LocalizedTextHu();
            }

            return punt.ToString() + " " + Resources.txt_Puntos;


        }


        #endregion


    }
}
