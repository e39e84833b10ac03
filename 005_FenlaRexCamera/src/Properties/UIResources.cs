using System.Globalization;
using System.Resources;

namespace FenlaRex.Camera.Properties
{
	/// <summary>
	/// Texts of the camera windows (UIResources.resx, in Spanish, and UIResources.en.resx)
	/// </summary>
	internal static class UIResources
	{
		static readonly ResourceManager m_Resources = new ResourceManager(typeof(UIResources));

		internal static CultureInfo Culture { get; set; }

		internal static string LAB_URL { get { return m_Resources.GetString("LAB_URL", Culture); } }
		internal static string LAB_USERNAME { get { return m_Resources.GetString("LAB_USERNAME", Culture); } }
		internal static string LAB_PASSWORD { get { return m_Resources.GetString("LAB_PASSWORD", Culture); } }
		internal static string BTN_ACCEPT { get { return m_Resources.GetString("BTN_ACCEPT", Culture); } }
		internal static string TEXT_CAMERAPARAMS { get { return m_Resources.GetString("TEXT_CAMERAPARAMS", Culture); } }
		internal static string LAB_BRIGHTNESS { get { return m_Resources.GetString("LAB_BRIGHTNESS", Culture); } }
		internal static string LAB_CONTRAST { get { return m_Resources.GetString("LAB_CONTRAST", Culture); } }
		internal static string LAB_FLIP { get { return m_Resources.GetString("LAB_FLIP", Culture); } }
	}
}
