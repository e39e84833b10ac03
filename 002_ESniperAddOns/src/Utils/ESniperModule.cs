/*
 * Describes one configured add-on module, with a required assembly element and a required set of
 * localized description names.
 */
using System.Configuration;
using System.Threading;

namespace E_Sniper.AddOns.Utils
{
    public class ESniperModule :ConfigurationElement
    {
        [ConfigurationProperty("assembly", IsRequired = true)]
        public ModuleAssembly Assembly
        {
            get { return (ModuleAssembly)this["assembly"]; }
            set { this["assembly"] = value; }
        }

        [ConfigurationProperty("description", IsRequired = true)]
        public ESAssemblyNameCollection Description
        {
            get { return (ESAssemblyNameCollection)this["description"]; }
            set { this["description"] = value; }
        }
        /// <summary>
        /// Picks a display name in three steps: the first Description entry whose Lang matches the
        /// current culture's two-letter code, else the first entry, else the assembly Name. For
        /// example, with culture "es" and entries en, es, the es Name is returned. An entry with an
        /// empty Name counts as no match, so the search falls through.
        /// </summary>
        public override string ToString()
        {
            string resu="";
            foreach (ESAssemblyName a in Description)
            {
                if (a.Lang == Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName)
                {
                    resu = a.Name;
                    break;
                }
            }
            if (resu == "" && Description.Count>0)
            {
                resu = Description[0].Name;
            }
            if (resu == "")
            {
                resu = Assembly.Name;
            }
            
            return resu;
        }

    }
}
