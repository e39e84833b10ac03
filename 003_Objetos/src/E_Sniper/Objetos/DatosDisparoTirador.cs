using E_Sniper.Utiles;

namespace E_Sniper.Objetos
{
    /// <summary>
    /// Contiene los datos de los disparos en red a través de la conexión a un servidor
    /// </summary>
    public class DatosDisparoTirador : DatosDisparo
    {
        /// <summary>
        /// The player starts as code 0 with an empty name, and Borrar restores exactly this pair,
        /// so a cleared object matches a new one.
        /// </summary>
        protected ParClaveValor<int, string> m_dTirador = new ParClaveValor<int, string>(0, string.Empty);

        public DatosDisparoTirador()
        {
           
        }

        /// <summary>
        /// Indica el tirador que ha realizado los disparossacados de la tabla de tiradores del servidor
        /// </summary>
        public ParClaveValor<int, string> Tirador
        {
            get
            {
                return m_dTirador;
            }
            set
            {
                m_dTirador = value;
            }
        }

        /// <summary>
        /// Vacía toda la información que hubiera
        /// </summary>
        public override void Borrar()
        {
            // The base data is cleared first, then the player is reset to the same code-0 pair the
            // field starts with.
            base.Borrar();
            m_dTirador = new ParClaveValor<int, string>(0, string.Empty);
        }


    }
}
