using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Data.Common;
using E_Sniper.AddOns.Interfaces;
using System.Configuration;
using E_Sniper.AddOns.Utils;

/// <summary>
/// Installs add-on packages from an XML setup file, copying files first and then registering
/// assemblies in the application configuration.
/// </summary>
public sealed class AddOnLoader
{

    private DbConnection conBDD;

    public AddOnLoader(DbConnection Conn)
    {
        conBDD = Conn;
    }

    private void cargarCamara(string ruta)
    {
        // The plug-in path is resolved against the executable folder, so a relative name cannot
        // load an assembly from outside that folder.
        Assembly ensamblado = System.Reflection.Assembly.LoadFile(rutaDentro(System.IO.Path.GetDirectoryName(Application.ExecutablePath), ruta));
        foreach (Type t in ensamblado.GetExportedTypes())
        {
            // Only exported types implementing IESniperConsoleCamera are loaded; each must have a
            // public parameterless constructor or GetConstructor returns null and the call throws.
            if (t.GetInterface("IESniperConsoleCamera") != null)
            {
                IESniperConsoleCamera camara = (IESniperConsoleCamera)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                camara.RegisterModel(conBDD);
            }
        }
    }

    /// <summary>
    /// Resolves a relative path under carpetaBase and throws UnauthorizedAccessException if the
    /// result leaves it, for example "..\x.dll" or an absolute path.
    /// </summary>
    private static string rutaDentro(string carpetaBase, string relativa)
    {
        string raiz = Path.GetFullPath(carpetaBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string completa = Path.GetFullPath(Path.Combine(raiz, relativa));
        // The trailing separator is appended to both sides so that the base folder itself matches
        // and a sibling such as "app2" does not pass a prefix test against "app".
        string comparada = completa.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!comparada.StartsWith(raiz, StringComparison.OrdinalIgnoreCase))
        {
            throw new UnauthorizedAccessException("La ruta queda fuera de la carpeta de la aplicación: " + relativa);
        }
        return completa;
    }

    /// <summary>
    /// Compares the file name only, case-insensitively, so a protected name is caught in any
    /// subfolder.
    /// </summary>
    private bool esDLLProtegida(string nombre)
    {
        string name = System.IO.Path.GetFileName(nombre).ToLower();
        return name == "e-sniper.addons.dll" || name == "e-sniper.web.dll" ||
               name == "system.data.sqlite.dll" || name == "touchless.vision.dll" ||
               name == "e-sniperconsola.exe" || name == "e-sniperconsola.exe.config";
    }

    private void instalar(string ruta, XmlElement nodo)
    {
        foreach (XmlElement nodo2 in nodo)
        {
            if (nodo2.Name == "archivo")
            {
                foreach (XmlAttribute atributo2 in nodo2.Attributes)
                {
                    if (atributo2.Name == "destino")
                    {
                        // A protected file name stops the whole method, so entries listed after it
                        // are not copied either.
                        if (esDLLProtegida(nodo2.InnerText))
                        {
                            return;
                        }

                        switch (atributo2.Value)
                        {
                            // %PRINCIPAL% copies to the executable folder by file name only; any
                            // folder part in the entry text is dropped from the target.
                            case "%PRINCIPAL%":
                                File.Copy(Path.Combine(ruta, nodo2.InnerText), Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Path.GetFileName(nodo2.InnerText)), true);
                                break;
                            default:
                                // Any other destination must lie inside the executable folder and
                                // is created if absent.
                                string carpetaDestino = rutaDentro(Path.GetDirectoryName(Application.ExecutablePath), atributo2.Value);
                                if (!Directory.Exists(carpetaDestino))
                                {
                                    Directory.CreateDirectory(carpetaDestino);
                                }
                                // Existing files are overwritten.
                                File.Copy(Path.Combine(ruta, nodo2.InnerText), Path.Combine(carpetaDestino, Path.GetFileName(nodo2.InnerText)), true);
                                break;
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds or reactivates modules in the ESniperAddOns section of the exe configuration, then
    /// saves only the modified sections.
    /// </summary>
    private void instalar(XmlElement nodo)
    {
        System.Configuration.Configuration config2 = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        ESniperAddOns config = (ESniperAddOns)config2.GetSection("ESniperAddOns");
        foreach (XmlElement nodo2 in nodo)
        {
            if (nodo2.Name == "ensamblado")
            {
                string name = string.Empty;
                List<ESAssemblyName> description = new List<ESAssemblyName>();
                foreach (XmlElement nodo3 in nodo2.ChildNodes)
                {
                    if (nodo3.Name == "nombre")
                    {
                        name = nodo3.InnerText;
                    }
                    else if (nodo3.Name == "descripciones")
                    {
                        foreach (XmlElement nodo4 in nodo3.ChildNodes)
                        {
                            if (nodo4.Name == "descripcion")
                            {
                                // A description without a lang attribute defaults to "es".
                                string lang = "es";
                                foreach (XmlAttribute atributo4 in nodo4.Attributes)
                                {
                                    if (atributo4.Name == "lang")
                                    {
                                        lang = atributo4.Value;
                                    }
                                }
                                ESAssemblyName nombreIdioma = new ESAssemblyName();
                                nombreIdioma.Lang = lang;
                                nombreIdioma.Name = nodo4.InnerText;
                                description.Add(nombreIdioma);
                            }
                        }
                    }
                }
                bool esNuevo = true;
                if (
                    config.Modules == null
                    )
                    config.Modules = new ModuleCollection();
                foreach (ESniperModule container in config.Modules)
                {
                    // Module names match case-insensitively; an existing module is only
                    // reactivated, its descriptions are left as they are, and its camera is not
                    // loaded again.
                    if (string.Compare(container.Assembly.Name, name, true) == 0)
                    {
                        container.Assembly.Active = true;
                        esNuevo = false;
                        break;
                    }
                }
                if (esNuevo)
                {
                    ESniperModule container = new ESniperModule();
                    container.Assembly = new ModuleAssembly { Name = name, Active = true };
                    foreach (ESAssemblyName altItem in description)
                    {
                        container.Description.Add(altItem);
                    }
                    config.Modules.Add(container);
                    // Camera loading runs before the configuration is saved, so an exception here
                    // skips the save for every module in this node.
                    cargarCamara(name);
                }
            }
        }

        config2.Save(ConfigurationSaveMode.Modified);
    }

    /// <summary>
    /// Errors are printed to the console and swallowed; a missing file or a root other than
    /// ESniperSetup does nothing.
    /// </summary>
    public void LoadConfiguration(string ruta)
    {
        try
        {
            if (File.Exists(ruta))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps external entities and DTDs from being fetched while
                // loading.
                doc.XmlResolver = null;
                doc.Load(ruta);
                XmlElement root;
                root = doc.DocumentElement;
                if (root.Name != "ESniperSetup")
                {
                    return;
                }
                foreach (XmlElement nodo in root.ChildNodes)
                {
                    if (nodo.Name == "archivos")
                    {
                        // Files are copied from the "Archivos" folder beside the setup file, and
                        // all file nodes run before any assembly node, so plug-ins exist on disk
                        // before cargarCamara loads them.
                        instalar(Path.GetDirectoryName(ruta) + "\\Archivos", nodo);
                    }

                }
                foreach (XmlElement nodo in root.ChildNodes)
                {
                    if (nodo.Name == "ensamblados")
                    {
                        instalar(nodo);
                    }
                }
            }
        }
        catch (Exception err)
        {
            if (err.InnerException != null) { Console.WriteLine(err.InnerException.Message); }
            Console.WriteLine(err.Message);
        }
    }

}
