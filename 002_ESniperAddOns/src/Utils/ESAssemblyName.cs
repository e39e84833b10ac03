using System.Configuration;

namespace E_Sniper.AddOns.Utils
{
    /// <summary>
    /// A module's display name in one language.
    /// </summary>
    public class ESAssemblyName : ConfigurationElement
    {
        [ConfigurationProperty("lang", IsRequired = true, IsKey = true)]
        public string Lang
        {
            get { return (string)this["lang"]; }
            set { this["lang"] = value; }
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }
    }
}
