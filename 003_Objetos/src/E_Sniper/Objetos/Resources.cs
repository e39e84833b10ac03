using System.Resources;

namespace E_Sniper.Objetos
{
    /// <summary>
    /// Textos de las dianas (Resources.resx, en español, y Resources.en.resx)
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager m_rmRecursos = new ResourceManager(typeof(Resources));

        internal static string s_ITargetBase
        {
            get { return m_rmRecursos.GetString("s_ITargetBase"); }
        }

        internal static string txt_Milimetros
        {
            get { return m_rmRecursos.GetString("txt_Milimetros"); }
        }

        internal static string txt_Puntos
        {
            get { return m_rmRecursos.GetString("txt_Puntos"); }
        }
    }
}
