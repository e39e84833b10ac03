using System;
using System.Drawing;

namespace E_Sniper.Objetos
{
    /// <summary>
    /// Impacto detectado en la imagen: la mancha de píxeles que crece desde un punto semilla. Las
    /// reglas de valoración leen por su nombre las propiedades JUECES, TAMAÑO y ARMAS.
    /// </summary>
    public class PuntoImpacto
    {
        /// <summary>
        /// Rectángulo que encierra todos los píxeles del impacto
        /// </summary>
        public Rectangle rect;

        private int m_nPuntos;
        private long m_nSumaX;
        private long m_nSumaY;
        private long m_nSumaBrillo;
        private int m_nSemilla;
        private PointF m_pSemilla;

        /// <summary>
        /// Crea el impacto en el punto semilla con la diferencia de color que tiene
        /// </summary>
        public PuntoImpacto(int x, int y, int red, int green, int blue)
        {
            Clear(x, y);
            m_nSemilla = Math.Max(red, Math.Max(green, blue));
        }

        /// <summary>
        /// Añade un píxel al impacto
        /// </summary>
        public void NuevoPunto(int x, int y, int red, int green, int blue)
        {
            if (m_nPuntos == 0)
            {
                rect = new Rectangle(x, y, 1, 1);
            }
            else
            {
                rect = Rectangle.Union(rect, new Rectangle(x, y, 1, 1));
            }
            m_nPuntos++;
            m_nSumaX += x;
            m_nSumaY += y;
            m_nSumaBrillo += Math.Max(red, Math.Max(green, blue));
        }

        /// <summary>
        /// Vacía el impacto dejándolo en el punto indicado
        /// </summary>
        public void Clear(int x, int y)
        {
            m_nPuntos = 0;
            m_nSumaX = 0;
            m_nSumaY = 0;
            m_nSumaBrillo = 0;
            m_nSemilla = 0;
            m_pSemilla = new PointF(x, y);
            rect = new Rectangle(x, y, 0, 0);
        }

        /// <summary>
        /// Centro del impacto: la media de sus píxeles
        /// </summary>
        public PointF Centro
        {
            get
            {
                if (m_nPuntos == 0)
                {
                    return m_pSemilla;
                }
                return new PointF((float)m_nSumaX / m_nPuntos, (float)m_nSumaY / m_nPuntos);
            }
        }

        /// <summary>
        /// Brillo medio: la media de la mayor diferencia de canal de cada píxel
        /// </summary>
        public float BMedio
        {
            get
            {
                return m_nPuntos == 0 ? 0f : (float)m_nSumaBrillo / m_nPuntos;
            }
        }

        /// <summary>
        /// Tamaño relativo: píxeles del impacto respecto a la superficie de referencia
        /// </summary>
        public float TamRel(int referencia)
        {
            return referencia <= 0 ? 0f : (float)m_nPuntos / referencia;
        }

        /// <summary>
        /// Superficie de referencia de un impacto, en píxeles
        /// </summary>
        public int TamMedio { get; set; }

        /// <summary>
        /// Indica si el impacto se ha dado por bueno
        /// </summary>
        public bool Valoracion { get; set; }

        /// <summary>
        /// Tamaño del impacto respecto al de referencia
        /// </summary>
        public double JUECES
        {
            get
            {
                return TamRel(TamMedio);
            }
        }

        /// <summary>
        /// Intensidad del punto semilla
        /// </summary>
        public double TAMAÑO
        {
            get
            {
                return m_nSemilla;
            }
        }

        /// <summary>
        /// Proporción ancho / alto del impacto
        /// </summary>
        public double ARMAS
        {
            get
            {
                return rect.Height == 0 ? 0 : (double)rect.Width / rect.Height;
            }
        }
    }
}
