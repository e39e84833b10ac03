using System.Drawing;
using E_Sniper.Utiles;

namespace E_Sniper.Objetos
{
    /// <summary>
    /// Datos del disparo que se está realizando: la diana y los parámetros del tiro
    /// </summary>
    public class DatosDisparo
    {
        public DatosDisparo()
        {
            Borrar();
        }

        public ParClaveValor<ParClaveValor<int, Color>, string> Diana { get; set; }
        public ParClaveValor<int, string> Arma { get; set; }
        public ParClaveValor<int, string> Distancia { get; set; }
        public ParClaveValor<int, string> Luz { get; set; }
        public ParClaveValor<int, string> Modalidad { get; set; }
        public ParClaveValor<int, string> Municion { get; set; }
        public ParClaveValor<int, string> Optica { get; set; }
        public ParClaveValor<int, string> Posicion { get; set; }
        public ParClaveValor<int, string> Presion { get; set; }
        public ParClaveValor<int, string> Propulsion { get; set; }
        public ParClaveValor<int, string> TTiro { get; set; }
        public ParClaveValor<int, string> Temperatura { get; set; }
        public ParClaveValor<int, string> Viento { get; set; }
        /// <summary>
        /// Color con el que se marcan los impactos del tirador
        /// </summary>
        public Color ColorTirador { get; set; }

        /// <summary>
        /// Vacía toda la información que hubiera: cada dato vuelve al código 0 sin texto
        /// </summary>
        public virtual void Borrar()
        {
            Diana = new ParClaveValor<ParClaveValor<int, Color>, string>(new ParClaveValor<int, Color>(0, Color.White), string.Empty);
            Arma = new ParClaveValor<int, string>(0, string.Empty);
            Distancia = new ParClaveValor<int, string>(0, string.Empty);
            Luz = new ParClaveValor<int, string>(0, string.Empty);
            Modalidad = new ParClaveValor<int, string>(0, string.Empty);
            Municion = new ParClaveValor<int, string>(0, string.Empty);
            Optica = new ParClaveValor<int, string>(0, string.Empty);
            Posicion = new ParClaveValor<int, string>(0, string.Empty);
            Presion = new ParClaveValor<int, string>(0, string.Empty);
            Propulsion = new ParClaveValor<int, string>(0, string.Empty);
            TTiro = new ParClaveValor<int, string>(0, string.Empty);
            Temperatura = new ParClaveValor<int, string>(0, string.Empty);
            Viento = new ParClaveValor<int, string>(0, string.Empty);
            ColorTirador = Color.Red;
        }
    }
}
