using System.Configuration;

namespace E_Sniper.AddOns.Utils
{
    /// <summary>
    /// The descriptions of a module, one per language.
    /// </summary>
    [ConfigurationCollection(typeof(ESAssemblyName))]
    public class ESAssemblyNameCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ESAssemblyName();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ESAssemblyName)element).Lang;
        }

        public ESAssemblyName this[int index]
        {
            get { return (ESAssemblyName)BaseGet(index); }
        }

        public void Add(ESAssemblyName nombre)
        {
            BaseAdd(nombre);
        }
    }
}
