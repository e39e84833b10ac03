using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using E_Sniper.AddOns.Utils;
using Xunit;

namespace ESniper.Tests
{
    public class AddOnsConfigTests
    {
        private static Configuration Abrir(string fichero)
        {
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = fichero }, ConfigurationUserLevel.None);
        }

        [Fact]
        public void ModulesReadBackAndSavedModuleComesBack()
        {
            string fichero = Path.Combine(Path.GetTempPath(), "addons-" + Path.GetRandomFileName() + ".config");
            File.WriteAllText(fichero, @"<?xml version=""1.0""?>
<configuration>
  <configSections><section name=""ESniperAddOns"" type=""E_Sniper.AddOns.Utils.ESniperAddOns, E-Sniper.AddOns"" /></configSections>
  <ESniperAddOns><addonmodules>
    <add><assembly name=""Uno.dll"" active=""false"" /><description><add lang=""es"" name=""Cámara uno"" /><add lang=""en"" name=""Camera one"" /></description></add>
  </addonmodules></ESniperAddOns>
</configuration>");
            ESniperAddOns seccion = (ESniperAddOns)Abrir(fichero).GetSection("ESniperAddOns");
            ESniperModule uno = null;
            foreach (ESniperModule m in seccion.Modules) uno = m;
            Assert.Equal("Uno.dll", uno.Assembly.Name);
            Assert.False(uno.Assembly.Active);
            Assert.Equal(2, uno.Description.Count);

            Configuration config = Abrir(fichero);
            ESniperModule dos = new ESniperModule();
            dos.Assembly = new ModuleAssembly { Name = "Dos.dll", Active = true };
            ((ESniperAddOns)config.GetSection("ESniperAddOns")).Modules.Add(dos);
            config.Save(ConfigurationSaveMode.Modified);

            ESniperModule leido = null;
            foreach (ESniperModule m in ((ESniperAddOns)Abrir(fichero).GetSection("ESniperAddOns")).Modules) leido = m;
            Assert.Equal("Dos.dll", leido.Assembly.Name);
            Assert.True(leido.Assembly.Active);
            // With no description the module shows its assembly name.
            Assert.Equal("Dos.dll", leido.ToString());

            CultureInfo antes = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en");
                Assert.Equal("Camera one", uno.ToString());
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr");
                Assert.Equal("Cámara uno", uno.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = antes;
            }
        }
    }
}
