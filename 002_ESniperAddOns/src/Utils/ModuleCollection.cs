using System.Configuration;

namespace E_Sniper.AddOns.Utils
{
    /// <summary>
    /// The add-on modules, keyed by assembly name.
    /// </summary>
    [ConfigurationCollection(typeof(ESniperModule))]
    public class ModuleCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ESniperModule();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ESniperModule)element).Assembly.Name;
        }

        public void Add(ESniperModule modulo)
        {
            BaseAdd(modulo);
        }
    }
}
