using System;
using E_Sniper.AddOns.Utils;

namespace E_Sniper.Utiles
{
    /// <summary>
    /// Par clave-valor de la consola: es el KeyValuePairES de la librería de add-ons, y se ordena
    /// como él, por el valor
    /// </summary>
    [Serializable]
    public class ParClaveValor<C, V> : KeyValuePairES<C, V>, IComparable<ParClaveValor<C, V>>
    {
        public ParClaveValor(C clave, V valor)
            : base(clave, valor)
        {
        }

        public int CompareTo(ParClaveValor<C, V> otro)
        {
            return base.CompareTo(otro);
        }
    }
}
