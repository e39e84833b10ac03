using System;
using System.Collections.Generic;
using System.Data.Common;
using E_Sniper.Utiles;

namespace E_Sniper.Interfaces
{
    /// <summary>
    /// Un mensaje recibido de la web: la orden (comando) y su parámetro (mensaje)
    /// </summary>
    public class MessageData
    {
        public string comando;
        public string mensaje;
    }

    /// <summary>
    /// La aplicación que atiende un puesto: mensajes con la web, conexiones y datos del puesto
    /// </summary>
    public interface IESniperAppWeb
    {
        /// <summary>
        /// Base de datos del puesto: dianas y disparos
        /// </summary>
        DbConnection Conexion { get; }
        /// <summary>
        /// Base de datos de la web, por la que se intercambian los mensajes
        /// </summary>
        DbConnection ConexionMsg { get; }
        int Puesto { get; }
        string RutaTrabajo { get; }
        string Idioma { get; }
        string Camara { get; }
        List<Type> CameraAddOns { get; }
        List<Type> TargetAddOns { get; }

        MessageData GetMessage();
        void SendMessage(string clave, string valor);
        void SendMessageList(List<ParClaveValor<string, string>> mensajes);
        void Terminate();
    }
}
