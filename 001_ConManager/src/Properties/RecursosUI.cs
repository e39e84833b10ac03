using System.Globalization;
using System.Resources;

namespace ConManager.Properties
{
    /// <summary>
    /// Textos de la ventana (RecursosUI.resx, en español, y RecursosUI.en.resx)
    /// </summary>
    internal static class RecursosUI
    {
        private static readonly ResourceManager recursos = new ResourceManager(typeof(RecursosUI));

        internal static CultureInfo Culture { get; set; }

        internal static string STR_SERVIDOR { get { return recursos.GetString("STR_SERVIDOR", Culture); } }
        internal static string STR_AUTH { get { return recursos.GetString("STR_AUTH", Culture); } }
        internal static string STR_USR { get { return recursos.GetString("STR_USR", Culture); } }
        internal static string STR_PWD { get { return recursos.GetString("STR_PWD", Culture); } }
        internal static string STR_TESTCON { get { return recursos.GetString("STR_TESTCON", Culture); } }
        internal static string STR_ACEPTAR { get { return recursos.GetString("STR_ACEPTAR", Culture); } }
        internal static string STR_CANCELAR { get { return recursos.GetString("STR_CANCELAR", Culture); } }
        internal static string STR_CONADMIN { get { return recursos.GetString("STR_CONADMIN", Culture); } }
        internal static string MSG_CONEXION { get { return recursos.GetString("MSG_CONEXION", Culture); } }
    }
}
