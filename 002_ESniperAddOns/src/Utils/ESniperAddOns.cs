/*
 * Defines a configuration section whose "addonmodules" element is read and written as a
 * ModuleCollection.
 */
using System.Configuration;

namespace E_Sniper.AddOns.Utils
{
    public class ESniperAddOns : ConfigurationSection
    {
        [ConfigurationProperty("addonmodules")]
        public ModuleCollection Modules
        {
            get { return (ModuleCollection)this["addonmodules"]; }
            set { this["addonmodules"] = value; }
        }

    }
}
