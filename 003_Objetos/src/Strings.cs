using System.Globalization;
using System.Resources;

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class Strings
{
    private static ResourceManager resourceManager;
    private static CultureInfo culture;

    internal Strings()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceManager, null))
        {
            resourceManager = new ResourceManager(Labels.qc(-1902778332), typeof(Strings).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return culture;
    }

    internal static void SetCulture(CultureInfo value)
    {
        culture = value;
    }

    internal static string LocalizedTextSf()
    {
        return GetResourceManager().GetString(Labels.qc(-1902778311), culture);
    }

    internal static string LocalizedTextHi()
    {
        return GetResourceManager().GetString(Labels.qc(-1902778360), culture);
    }

    internal static string LocalizedTextHj()
    {
        return GetResourceManager().GetString(Labels.qc(-1902778346), culture);
    }

    internal static string GridFormat()
    {
        return GetResourceManager().GetString("Indicacion_Diana_CCR", culture);
    }

    internal static string FramingHint()
    {
        return GetResourceManager().GetString("Indicacion_Diana_CBN", culture);
    }

    internal static string LocalizedTextHm()
    {
        return GetResourceManager().GetString(Labels.qc(-1902778282), culture);
    }

    internal static string LocalizedTextHn()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777410), culture);
    }

    internal static string LocalizedTextHo()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777465), culture);
    }

    internal static string LocalizedTextHp()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777363), culture);
    }

    internal static string MissMessage()
    {
        return GetResourceManager().GetString("Marca_Fuera", culture);
    }

    internal static string LocalizedTextHr()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777395), culture);
    }

    internal static string LocalizedTextHs()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777379), culture);
    }

    internal static string LocalizedTextHt()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777559), culture);
    }

    internal static string LocalizedTextHu()
    {
        return GetResourceManager().GetString(Labels.qc(-1902777541), culture);
    }
}
