/*
 * Holds a serializable pair of a key and a value that can be changed. Equality checks both parts,
 * but ordering and text output use only the value.
 */
using System;

namespace E_Sniper.AddOns.Utils
{
    [Serializable]
    public partial class KeyValuePairES<C, V> : IComparable<KeyValuePairES<C, V>>
        , IEquatable<KeyValuePairES<C, V>>
    {
        private C m_oClave;
        private V m_oValor;

        public KeyValuePairES(C clave, V valor)
        {
            m_oClave = clave;
            m_oValor = valor;
        }

        public C Key
        {
            get { return m_oClave; }
            set { m_oClave = value; }
        }

        public V Value
        {
            get { return m_oValor; }
            set { m_oValor = value; }
        }

        public C Clave()
        {
            return m_oClave;
        }

        public V Valor()
        {
            return m_oValor;
        }

        /// <summary>
        /// Compares both parts with the static object.Equals, so null keys or null values match
        /// each other.
        /// </summary>
        public bool Equals(KeyValuePairES<C, V> otro)
        {
            return otro != null && Equals(m_oClave, otro.Key) && Equals(m_oValor, otro.Value);
        }

        public override string ToString()
        {
            return m_oValor.ToString();
        }

        /// <summary>
        /// Orders by Value only. When both values implement IComparable, they are compared
        /// directly; otherwise their string forms are compared. For example, int values 10 and 9
        /// compare numerically as 10 &gt; 9, but as strings "10" sorts before "9".
        /// </summary>
        public int CompareTo(KeyValuePairES<C, V> otro)
        {
            if (this.Value is IComparable && otro.Value is IComparable)
            {
                return ((IComparable)m_oValor).CompareTo(otro.Value);
            }
            else
                return m_oValor.ToString().CompareTo(otro.Value.ToString());
        }
    }
}
