using System.Data.Common;

namespace E_Sniper.AddOns.Interfaces
{
    /// <summary>
    /// Camera setup for the console; each stand reads its settings through the given connection.
    /// </summary>
    public interface IESniperConsoleCamera
    {
        /// <summary>
        /// registra el modelo de cámara en el sistema
        /// </summary>
        void RegisterModel(DbConnection conexion);
        /// <summary>
        /// debe leer la configuración para dejar el dispositivo buscado listo para ser utilizado.
        /// </summary>
        void ReadCameraConfiguration(int stand, DbConnection connection);
        /// <summary>
        /// Mostrará la pantalla de parámetros de la cámara en caso que los tengan y se guarden en la DataBase del sistema
        /// </summary>
        void ShowParameterDialog(int stand, DbConnection connection);
        /// <summary>
        /// Muestra la pantalla de configuración del dispositivo que se obtiene del configurador medianta el saved directory.
        /// </summary>
        void ShowCameraConfiguration(int stand, DbConnection connection);
    }
}
