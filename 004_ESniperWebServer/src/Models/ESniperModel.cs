/*
 * Defines the view models for a shooting screen. ListaParametrosTiroModel builds a fixed list of
 * thirteen shot parameters, labelled in Spanish when the puesto's idioma is "es" and in English
 * otherwise, and each one starts with id 0 and an empty valor. MensajeModel is the
 * command-and-text pair that GetMessage returns. The remaining classes are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Touchless.Vision.Camera;

namespace E_SniperWebServer.Models
{
    public class ESniperModel
    {
        public bool bencuadre { get; set; }
        public bool bfinencuadre { get; set; }
    }
    public class ValorItemModel
    {
        public int id { get; set; }
        public string valor { get; set; }
    }
    public class ParametroModel
    {
        public string cssid { get; set; }
        public string nombre { get; set; }
        public int id { get; set; }
        public string valor { get; set; }
    }
    public class ListaParametrosTiroModel
    {
        /// <summary>
        /// The labels read puesto.parametros.idioma. If puesto or its parametros is null, the first
        /// call throws, the empty catch swallows it, and parametros stays an empty list rather than
        /// null. Any idioma other than "es", including null, gives the English labels.
        /// </summary>
        public ListaParametrosTiroModel(PuestoModel puesto)
        {
            parametros = new List<ParametroModel>();
            try
            {
                CargaParametro("paramarma", puesto.parametros.idioma == "es" ? "Modelo de arma" : "Gun Model");
                CargaParametro("paramdistancia", puesto.parametros.idioma == "es" ? "Distancia" : "Distance");
                CargaParametro("paramluz", puesto.parametros.idioma == "es" ? "Luz ambiente" : "Ambient Light");
                CargaParametro("parammunicion", puesto.parametros.idioma == "es" ? "Tipo munición" : "Ammo Type");
                CargaParametro("paramoptica", puesto.parametros.idioma == "es" ? "Optica" : "Optics");
                CargaParametro("paramposicion", puesto.parametros.idioma == "es" ? "Posición" : "Position");
                CargaParametro("parampropelente", puesto.parametros.idioma == "es" ? "Propelente" : "Propellant");
                CargaParametroNA("paramtemp", puesto.parametros.idioma == "es" ? "Temperatura" : "Temperature");
                CargaParametro("paramtirador", puesto.parametros.idioma == "es" ? "Tirador" : "Shooter");
                CargaParametroNA("paramviento", puesto.parametros.idioma == "es" ? "Velocidad viento" : "Wind Speed");
                CargaParametro("parammodalidad", puesto.parametros.idioma == "es" ? "Modalidad" : "Shot Class");
                CargaParametroNA("parampresion", puesto.parametros.idioma == "es" ? "Presión gatillo" : "Trigger Weight");
                CargaParametro("paramttiro", puesto.parametros.idioma == "es" ? "Tarjeta tiro" : "Shooting Card");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Each css id is stored as cssid, next to the label shown to the user.
        /// </summary>
        private void CargaParametro(string css,string parametro)
        {
            parametros.Add(new ParametroModel { cssid = css, nombre = parametro, id = 0, valor = "" });
        }
        /// <summary>
        /// Adds an entry with the same fields and defaults as CargaParametro.
        /// </summary>
        private void CargaParametroNA(string css, string parametro)
        {
            parametros.Add(new ParametroModel { cssid = css, nombre = parametro, id = 0, valor = "" });
        }
        public List<ParametroModel> parametros { get; set; }
    }
    /// <summary>
    /// The "end" comando added by GetMessage marks the end of a batch rather than a stored message.
    /// </summary>
    public class MensajeModel
    {
        public string comando { get; set; }
        public string mensaje { get; set; }
    }
}
