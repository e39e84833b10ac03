namespace FenlaRex.Camera.Properties
{
	internal static class Resources
	{
		/// <summary>
		/// The uid of this camera model in esniperweb.modelos_camara
		/// </summary>
		internal const string UID = "F307337F-5F6B-4740-85FA-753850579E44";
	}
}
