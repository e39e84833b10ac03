using System;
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
        private static ESniperModule Ultimo(ESniperAddOns seccion)
        {
            ESniperModule ultimo = null;
            foreach (ESniperModule m in seccion.Modules) ultimo = m;
            return ultimo;
        }

        [Fact]
        public void ModulesReadBackAndSavedModuleComesBack()
        {
            // The section as a program reads its own .config (this assembly's App.config).
            ESniperModule uno = Ultimo((ESniperAddOns)ConfigurationManager.GetSection("ESniperAddOns"));
            Assert.Equal("Uno.dll", uno.Assembly.Name);
            Assert.False(uno.Assembly.Active);
            Assert.Equal(2, uno.Description.Count);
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

            // A module added and saved comes back the same.
            string fichero = Path.Combine(Path.GetTempPath(), "addons-" + Path.GetRandomFileName() + ".config");
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, fichero);
            ExeConfigurationFileMap mapa = new ExeConfigurationFileMap { ExeConfigFilename = fichero };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(mapa, ConfigurationUserLevel.None);
            ESniperModule dos = new ESniperModule();
            dos.Assembly = new ModuleAssembly { Name = "Dos.dll", Active = true };
            ((ESniperAddOns)config.GetSection("ESniperAddOns")).Modules.Add(dos);
            config.Save(ConfigurationSaveMode.Modified);

            ESniperModule leido = Ultimo((ESniperAddOns)ConfigurationManager.OpenMappedExeConfiguration(mapa, ConfigurationUserLevel.None).GetSection("ESniperAddOns"));
            Assert.Equal("Dos.dll", leido.Assembly.Name);
            Assert.True(leido.Assembly.Active);
            // With no description the module shows its assembly name.
            Assert.Equal("Dos.dll", leido.ToString());
        }
    }
}
