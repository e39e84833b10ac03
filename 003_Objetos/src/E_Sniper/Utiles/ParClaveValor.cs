using System;
using E_Sniper.AddOns.Utils;

namespace E_Sniper.Utiles
{
    /// <summary>
    /// Par clave-valor de la consola: es el KeyValuePairES de la librería de add-ons
    /// </summary>
    [Serializable]
    public class ParClaveValor<C, V> : KeyValuePairES<C, V>
    {
        public ParClaveValor(C clave, V valor)
            : base(clave, valor)
        {
        }
    }
}
