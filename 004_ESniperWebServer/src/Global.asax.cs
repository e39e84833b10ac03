/*
 * Opens one database connection at startup and keeps it for the life of the process, then
 * registers Web API, the global filters and the routes. Static helpers run their commands on that
 * shared connection to pass messages through esniperweb.mensajes, look up a puesto by name, change
 * the admin row and clear a puesto's messages. Every helper that executes a command on it first
 * waits on a single-slot semaphore, so only one request at a time uses the connection. The
 * Conexion property instead returns a new, unopened connection built from the same connection
 * string, for callers that open and close it themselves.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;
using E_SniperWebServer.Models;

namespace E_SniperWebServer
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // The provider name and the connection string both come from the "AppDB" entry, so
            // changing the provider there also changes which DbConnection type the helpers
            // receive.
            DbProviderFactory factory = DbProviderFactories.GetFactory(WebConfigurationManager.ConnectionStrings["AppDB"].ProviderName);
            m_cConexion = factory.CreateConnection();
            m_strConexion = WebConfigurationManager.ConnectionStrings["AppDB"].ConnectionString;
            m_cConexion.ConnectionString = m_strConexion;
            // The connection is opened here and never closed by this class; if opening fails, the
            // exception is raised from Application_Start, before any routes are registered.
            m_cConexion.Open();
            WebApiConfig.Register(GlobalConfiguration.Configuration);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
        /// <summary>
        /// Each get builds a separate connection and leaves it closed, so the caller must open and
        /// close it. It relies on m_strConexion, which holds its configured value only after
        /// Application_Start has run.
        /// </summary>
        public static DbConnection Conexion
        {
            get
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(WebConfigurationManager.ConnectionStrings["AppDB"].ProviderName);
                DbConnection conexion = factory.CreateConnection();
                conexion.ConnectionString = m_strConexion;
                return conexion;
            }
        }
        /// <summary>
        /// Returns the pending messages with origen 1 for one puesto, in id_mensaje order, and
        /// deletes each one after it has been read. Rows written by SendMessage (origen 0) or
        /// SendConsoleMessage (origen 2) are never returned here.
        /// </summary>
        public static List<MensajeModel> GetMessage(int puesto)
        {
            List<MensajeModel> lista = new List<MensajeModel>();
            if (m_cConexion != null)
            {
                // The lock covers the admin lookup, the read and the deletes, so no other request
                // uses the shared connection meanwhile and each message is handed out once.
                m_sMensajes.WaitOne();
                try
                {
                    DbCommand cmdsel = m_cConexion.CreateCommand();
                    // A puesto of -1 means the admin puesto: its id is looked up first. If no
                    // admin row exists, ExecuteScalar returns null and Convert.ToInt32 turns that
                    // into 0.
                    if (puesto == -1)
                    {
                        cmdsel.CommandText = "select id_puesto from esniperweb.puestos where admin = 1";
                        puesto = Convert.ToInt32(cmdsel.ExecuteScalar());
                    }
                    // The ids are collected and the deletes run only after the reader is closed,
                    // because the deletes reuse the same command on the same connection.
                    List<string> BorradoNecesario = new List<string>();
                    cmdsel.CommandText = "select * from esniperweb.mensajes where origen = 1 and id_puesto = " + puesto.ToString() + " order by id_mensaje";
                    DbDataReader reader = null;
                    try
                    {
                        reader = cmdsel.ExecuteReader();
                        while (reader.Read())
                        {
                            lista.Add(new MensajeModel { comando = reader["comando"].ToString(), mensaje = reader["mensaje"].ToString() });
                            BorradoNecesario.Add(reader["id_mensaje"].ToString());
                        }
                    }
                    finally
                    {
                        if (reader != null) reader.Close();
                    }
                    foreach (string id in BorradoNecesario)
                    {
                        cmdsel.CommandText = "delete from esniperweb.mensajes where id_mensaje = " + id;
                        cmdsel.ExecuteNonQuery();
                    }
                }
                finally
                {
                    m_sMensajes.Release();
                }
            }
            // The "end" entry is always appended, even when the connection is null or no rows were
            // found. For example, two stored messages yield three entries, and the last one has
            // comando "end".
            lista.Add(new MensajeModel { comando = "end", mensaje = "" });
            return lista;
        }
        /// <summary>
        /// Queues a message for a puesto as a row with origen 0. A null cmd or mensaje is stored as
        /// an empty string by AgregaParametro.
        /// </summary>
        public static void SendMessage(string cmd, string mensaje, string puesto)
        {
            try
            {
                m_sMensajes.WaitOne();
                DbCommand cmdsel = m_cConexion.CreateCommand();
                cmdsel.CommandText = "insert into esniperweb.mensajes(origen,id_puesto,comando,mensaje) values(0,@puesto,@cmd,@mensaje)";
                AgregaParametro(cmdsel, "@puesto", puesto);
                AgregaParametro(cmdsel, "@cmd", cmd);
                AgregaParametro(cmdsel, "@mensaje", mensaje);
                cmdsel.ExecuteNonQuery();
            }
            finally
            {
                m_sMensajes.Release();
            }
        }
        /// <summary>
        /// Same as SendMessage, except that the row is stored with origen 2.
        /// </summary>
        public static void SendConsoleMessage(string cmd, string mensaje, string puesto)
        {
            try
            {
                m_sMensajes.WaitOne();
                DbCommand cmdsel = m_cConexion.CreateCommand();
                cmdsel.CommandText = "insert into esniperweb.mensajes(origen,id_puesto,comando,mensaje) values(2,@puesto,@cmd,@mensaje)";
                AgregaParametro(cmdsel, "@puesto", puesto);
                AgregaParametro(cmdsel, "@cmd", cmd);
                AgregaParametro(cmdsel, "@mensaje", mensaje);
                cmdsel.ExecuteNonQuery();
            }
            finally
            {
                m_sMensajes.Release();
            }
        }
        /// <summary>
        /// Writes the given value into the puesto column of every row with admin = 1. GetPuesto
        /// later matches that column against the upper-cased name it receives.
        /// </summary>
        public static void ChgPwdAdmin(string pwd)
        {
            try
            {
                m_sMensajes.WaitOne();
                DbCommand cmdsel = m_cConexion.CreateCommand();
                cmdsel.CommandText = "update esniperweb.puestos set puesto = @pwd where admin = 1";
                AgregaParametro(cmdsel, "@pwd", pwd);
                cmdsel.ExecuteNonQuery();
            }
            finally
            {
                m_sMensajes.Release();
            }
        }
        /// <summary>
        /// Finds a puesto by its puesto column, comparing against the upper-cased id. It returns
        /// null when no row matches.
        /// </summary>
        public static PuestoModel GetPuesto(string id)
        {
            DbCommand cmdsel = m_cConexion.CreateCommand();
            cmdsel.CommandText = "select id_puesto, admin from esniperweb.puestos where puesto = @puesto";
            AgregaParametro(cmdsel, "@puesto", id.ToUpper());
            DbDataReader reader = null;
            try
            {
                m_sMensajes.WaitOne();
                reader = cmdsel.ExecuteReader();
                if (reader.Read())
                {
                    // The returned model keeps the id exactly as the caller passed it, not
                    // upper-cased, and its parametros is left null.
                    PuestoModel puesto = new PuestoModel(Convert.ToInt32(reader["id_puesto"]), Convert.ToInt32(reader["admin"]) != 0, id);
                    reader.Close();
                    return puesto;
                }
            }
            finally
            {
                // The reader is closed before the lock is released, so no other request finds it
                // open on the shared connection.
                if (reader != null) reader.Close();
                m_sMensajes.Release();
            }
            return null;
        }
        /// <summary>
        /// Deletes every message for the puesto, whatever its origen.
        /// </summary>
        public static void LimpiaMensajesPuesto(string puesto)
        {
            try
            {
                m_sMensajes.WaitOne();
                DbCommand cmdsel = m_cConexion.CreateCommand();
                cmdsel.CommandText = "delete from esniperweb.mensajes where id_puesto = @puesto";
                AgregaParametro(cmdsel, "@puesto", puesto);
                cmdsel.ExecuteNonQuery();
            }
            finally
            {
                m_sMensajes.Release();
            }
        }
        /// <summary>
        /// A null valor becomes an empty string, so the parameter is never sent as null.
        /// </summary>
        private static void AgregaParametro(DbCommand cmd, string nombre, string valor)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = nombre;
            param.Value = valor ?? "";
            cmd.Parameters.Add(param);
        }
        /// <summary>
        /// The shared connection that Application_Start opens. If it is still null, GetMessage
        /// returns only the "end" marker.
        /// </summary>
        static DbConnection m_cConexion = null;
        /// <summary>
        /// The saved connection string that the Conexion getter copies into each new connection.
        /// </summary>
        static string m_strConexion = "";
        /// <summary>
        /// Created with an initial and maximum count of 1, so it acts as a mutual-exclusion lock
        /// around the shared connection.
        /// </summary>
        static System.Threading.Semaphore m_sMensajes = new System.Threading.Semaphore(1,1);
    }
}
