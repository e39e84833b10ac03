using System.Configuration;

namespace E_Sniper.AddOns.Utils
{
    /// <summary>
    /// The assembly of an add-on module and whether it is loaded.
    /// </summary>
    public class ModuleAssembly : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("active", DefaultValue = true)]
        public bool Active
        {
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }
    }
}
