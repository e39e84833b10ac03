/*
 * Maps the esniperweb tables for puestos, their parameters, cameras, camera models and camera
 * parameters to objects that load, insert, update and delete themselves. The insert constructors
 * and the public Update and Delete entry points open the connection they are given and close it in
 * finally. The load constructors and child Update and Delete methods expect it to be open already,
 * so a parent can call them in the middle of its own work. Deletes cascade by hand: a puesto
 * removes its messages and parameters, the parameters remove their camera, and the camera removes
 * its camera parameters. After an insert, the new identity is read back with IDENT_CURRENT on SQL
 * Server and with LAST_INSERT_ID otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Common;
using System.Data;
using Touchless.Vision.Camera;
namespace E_SniperWebServer.Models
{
    internal static class ParametrosSql
    {
        /// <summary>
        /// A null valor becomes an empty string before it is bound, matching AgregaParametro in
        /// MvcApplication.
        /// </summary>
        public static void Agrega(DbCommand cmd, string nombre, string valor)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = nombre;
            param.Value = valor ?? "";
            cmd.Parameters.Add(param);
        }
    }
    public class PuestoModel
    {
        /// <summary>
        /// Inserts a new non-admin puesto and loads its generated id. The connection is opened
        /// here, so it must be passed in closed. parametros is left null, and the caller has to
        /// create it separately.
        /// </summary>
        public PuestoModel(string nom, DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                DbCommand cmdupd = conexion.CreateCommand();
                cmdupd.Transaction = tran;
                cmdupd.CommandText = "insert into esniperweb.puestos(admin, puesto) values(0,@nom)";
                ParametrosSql.Agrega(cmdupd, "@nom", nom);
                cmdupd.ExecuteNonQuery();
                // Removes @nom so that the reused command sends the identity query with no
                // leftover parameter.
                cmdupd.Parameters.Clear();
                // Provider check: IDENT_CURRENT reads the last identity of the named table on SQL
                // Server, while any other connection type gets LAST_INSERT_ID().
                if (conexion is System.Data.SqlClient.SqlConnection)
                {
                    cmdupd.CommandText = "select IDENT_CURRENT('esniperweb.puestos')";
                }
                else
                {
                    cmdupd.CommandText = "select LAST_INSERT_ID()";
                }
                puesto = Convert.ToInt32(cmdupd.ExecuteScalar());
                admin = false;
                nombre = nom;
            }
            finally
            {
                // State is a flags value, so the Open bit is tested with a mask; the connection is
                // closed only if it is actually open.
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        /// <summary>
        /// Loads a puesto and its parameters by id. If no row matches, puesto still holds the id,
        /// admin is false and nombre is null, but ParametrosPuesto is still queried.
        /// </summary>
        public PuestoModel(int id, DbConnection conexion)
        {
            try
            {
                conexion.Open();
                puesto = id;
                DbCommand cmdsel = conexion.CreateCommand();
                cmdsel.CommandText = "select * from esniperweb.puestos where id_puesto = " + id.ToString();
                DbDataReader reader = cmdsel.ExecuteReader();
                if (reader.Read())
                {
                    admin = Convert.ToInt32(reader["admin"]) != 0;
                    nombre = reader["puesto"].ToString();
                }
                // The reader is closed before ParametrosPuesto runs its own reader on the same
                // open connection.
                reader.Close();
                parametros = new ParametrosPuesto(puesto, conexion);
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        /// <summary>
        /// Reads only the current row and does not advance the reader. parametros is not loaded
        /// here; ListaPuestosModel fills it afterwards.
        /// </summary>
        public PuestoModel(DbDataReader rdr)
        {
            puesto = Convert.ToInt32(rdr["id_puesto"]);
            admin = (Convert.ToInt32(rdr["admin"]) != 0);
            nombre = rdr["puesto"].ToString();
        }
        public PuestoModel(int id, bool adm, string nom)
        {
            puesto = id;
            admin = adm;
            nombre = nom;

        }
        public int puesto { get; set; }
        public bool admin { get; set; }
        public string nombre { get; set; }
        public string link { get; set; }
        public string delete { get; set; }
        public ParametrosPuesto parametros { get; set; }
        /// <summary>
        /// Does not open the connection, so the caller must already have it open, as
        /// ListaPuestosModel.Delete does. Messages and parameter rows for this id_puesto are
        /// deleted before the puesto row itself.
        /// </summary>
        public void Delete(DbConnection conexion, DbTransaction tran)
        {
            DbCommand cmddel = conexion.CreateCommand();
            cmddel.Transaction = tran;
            cmddel.CommandText = "delete from esniperweb.mensajes where id_puesto = "+puesto.ToString();
            cmddel.ExecuteNonQuery();
            if (parametros != null)
            {
                parametros.Delete(conexion,tran);
                parametros = null;
            }
            cmddel.CommandText = "delete from esniperweb.puestos where id_puesto = " + puesto.ToString();
            cmddel.ExecuteNonQuery();
        }
        /// <summary>
        /// Renames the puesto, then saves its parameters on the same open connection, because
        /// ParametrosPuesto.Update does not open one itself.
        /// </summary>
        public void Update(DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                DbCommand cmdupd = conexion.CreateCommand();
                cmdupd.Transaction = tran;
                cmdupd.CommandText = "update esniperweb.puestos set puesto = @nombre where id_puesto = " + puesto.ToString();
                ParametrosSql.Agrega(cmdupd, "@nombre", nombre);
                cmdupd.ExecuteNonQuery();
                if (parametros != null)
                {
                    parametros.Update(conexion,tran);
                }
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        public override string ToString()
        {
            // For example, id 7 gives "puesto7".
            return "puesto" + puesto.ToString();
        }
    }
    public class ParametrosPuesto
    {
        /// <summary>
        /// Inserts a parameters row with only id_puesto and ruta_trabajo set, then reads its
        /// identity. camara and idioma stay null in the object.
        /// </summary>
        public ParametrosPuesto(int puesto, string ruta, DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                DbCommand cmdupd = conexion.CreateCommand();
                cmdupd.Transaction = tran;
                cmdupd.CommandText = "insert into esniperweb.parametros_puesto(id_puesto, ruta_trabajo) values(" + puesto.ToString() + ",@ruta)";
                ParametrosSql.Agrega(cmdupd, "@ruta", ruta);
                cmdupd.ExecuteNonQuery();
                cmdupd.Parameters.Clear();
                if (conexion is System.Data.SqlClient.SqlConnection)
                {
                    cmdupd.CommandText = "select IDENT_CURRENT('esniperweb.parametros_puesto')";
                }
                else
                {
                    cmdupd.CommandText = "select LAST_INSERT_ID()";
                }
                id = Convert.ToInt32(cmdupd.ExecuteScalar());
                rutatrabajo = ruta;
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        /// <summary>
        /// Needs an already open connection. Index 1 in IsDBNull is id_camara, by the column order
        /// of the select. When that value is null or no row is found, idcamara stays 0 and no
        /// camera is loaded.
        /// </summary>
        public ParametrosPuesto(int puesto, DbConnection conexion)
        {
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.CommandText = "select id_parametro,id_camara,ruta_trabajo,idioma from esniperweb.parametros_puesto where id_puesto = " + puesto.ToString();
            DbDataReader reader = cmdupd.ExecuteReader(CommandBehavior.SingleRow);
            int idcamara = 0;
            if (reader.Read())
            {
                id = Convert.ToInt32(reader["id_parametro"]);
                rutatrabajo = reader["ruta_trabajo"].ToString();
                if (!reader.IsDBNull(1))
                {
                    idcamara = Convert.ToInt32(reader["id_camara"]);
                }
                idioma = reader["idioma"].ToString();
            }
            // Closed before CamaraPuesto issues its own query on the same connection.
            reader.Close();
            if (idcamara > 0)
            {
                camara = new CamaraPuesto(idcamara, conexion);
            }
        }
        public int id { get; set; }
        public string rutatrabajo { get; set; }
        public CamaraPuesto camara { get; set; }
        public string idioma { get; set; }
        /// <summary>
        /// A null camara writes SQL null into id_camara; otherwise its id is inlined, so camara.id
        /// 12 gives "id_camara = 12". The connection must already be open.
        /// </summary>
        public void Update(DbConnection conexion, DbTransaction tran = null)
        {
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.Transaction = tran;
            cmdupd.CommandText = "update esniperweb.parametros_puesto set id_camara = "+(camara==null ? "null" : camara.id.ToString())+", ruta_trabajo=@ruta,idioma=@idioma where id_parametro = " + id.ToString();
            ParametrosSql.Agrega(cmdupd, "@ruta", rutatrabajo);
            ParametrosSql.Agrega(cmdupd, "@idioma", idioma);
            cmdupd.ExecuteNonQuery();
        }
        /// <summary>
        /// The camera is deleted after the parameters row, and the camera's own Delete first
        /// removes its camera parameters.
        /// </summary>
        public void Delete(DbConnection conexion, DbTransaction tran)
        {
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.Transaction = tran;
            cmdupd.CommandText = "delete from esniperweb.parametros_puesto where id_parametro = " + id.ToString();
            cmdupd.ExecuteNonQuery();
            if (camara != null)
            {
                camara.Delete(conexion,tran);
                camara = null;
            }
        }
    }
    public class ListaPuestosModel
    {
        /// <summary>
        /// Builds the puesto list (non-admin only, by id) and a list of camera models. The first
        /// reader is closed before each puesto loads its parameters on the same connection. modelos
        /// starts with one entry per camera that CameraService reports, each with id 1, followed by
        /// the stored models sorted by nombre, leaving out the row whose uid equals the literal in
        /// the query.
        /// </summary>
        public ListaPuestosModel(DbConnection conexion)
        {
            try
            {
                conexion.Open();
                seleccion = 0;
                DbCommand cmdpuesto = conexion.CreateCommand();
                cmdpuesto.CommandText = "select * from esniperweb.puestos where admin = 0 order by id_puesto";
                DbDataReader reader = cmdpuesto.ExecuteReader();
                puestos = new List<PuestoModel>();
                while (reader.Read())
                {
                    puestos.Add(new PuestoModel(reader));
                }
                reader.Close();
                foreach (PuestoModel puesto in puestos)
                {
                    puesto.parametros = new ParametrosPuesto(puesto.puesto, conexion);
                }
                modelos = new List<ModeloCamaraModel>();
                foreach (Camera cam in CameraService.AvailableCameras)
                {
                    modelos.Add(new ModeloCamaraModel(cam.Name));
                }
                cmdpuesto.CommandText = "select * from esniperweb.modelos_camara where uid <> 'CCD0641E-1112-471A-AD01-DF4CEDC8227A' order by nombre";
                reader = cmdpuesto.ExecuteReader();
                while (reader.Read())
                {
                    modelos.Add(new ModeloCamaraModel(reader));
                }
                reader.Close();
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        public int seleccion { get; set; }
        public List<PuestoModel> puestos { get; set; }
        public List<ModeloCamaraModel> modelos { get; set; }
        /// <summary>
        /// Searches from the end and deletes only the first match it finds, in both the database
        /// and the list. If no puesto has that id, nothing is deleted, but the connection is still
        /// opened and closed.
        /// </summary>
        public void Delete(int puesto, DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                for (int i = puestos.Count - 1; i >= 0; i--)
                {
                    if (puestos[i].puesto == puesto)
                    {
                        puestos[i].Delete(conexion,tran);
                        puestos.RemoveAt(i);
                        break;
                    }
                }
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
    }
    public class ModeloCamaraModel
    {
        /// <summary>
        /// Reads the current row of an open reader without advancing it.
        /// </summary>
        public ModeloCamaraModel(DbDataReader rdr)
        {
            id = Convert.ToInt32(rdr["id_modelo"]);
            nombre = rdr["nombre"].ToString();
        }
        /// <summary>
        /// Models for cameras found at run time have no database row, so each one gets the fixed id
        /// 1.
        /// </summary>
        public ModeloCamaraModel(string nom)
        {
            id = 1;
            nombre = nom;
        }
        public int id { get; set; }
        public string nombre { get; set; }
    }
    public class ParametroCamara
    {
        public ParametroCamara(DbDataReader rdr)
        {
            id = Convert.ToInt32(rdr["id_parametro"]);
            nombre_es = rdr["nombre_es"].ToString();
            nombre_en = rdr["nombre_en"].ToString();
            UID = Convert.ToInt32(rdr["UID"]);
            valor = rdr["valor"].ToString();
        }
        /// <summary>
        /// Expects an open connection and writes only valor; valor is bound as a parameter, so null
        /// is stored as an empty string.
        /// </summary>
        public void Update(DbConnection conexion, DbTransaction tran)
        {
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.Transaction = tran;
            cmdupd.CommandText = "update esniperweb.parametros_camara set valor = @valor where id_parametro = "+id.ToString();
            ParametrosSql.Agrega(cmdupd, "@valor", valor);
            cmdupd.ExecuteNonQuery();
        }
        public int id { get; set; }
        public string nombre_es { get; set; }
        public string nombre_en { get; set; }
        public int UID { get; set; }
        public string valor { get; set; }
        public override string ToString()
        {
            // For example, id 3 gives "param3".
            return "param"+id.ToString();
        }
    }
    public class CamaraPuesto
    {
        /// <summary>
        /// Inserts the camera and reads its new id, then copies the template rows of its model from
        /// parametros_modelo into parametros_camara and loads them into parametros. The connection
        /// is opened here and closed in finally.
        /// </summary>
        public CamaraPuesto(int idm, string nom, DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                DbCommand cmdupd = conexion.CreateCommand();
                cmdupd.Transaction = tran;
                cmdupd.CommandText = "insert into esniperweb.camaras(nombre, id_modelo) values(@nom,"+idm.ToString()+")";
                ParametrosSql.Agrega(cmdupd, "@nom", nom);
                cmdupd.ExecuteNonQuery();
                cmdupd.Parameters.Clear();
                if (conexion is System.Data.SqlClient.SqlConnection)
                {
                    cmdupd.CommandText = "select IDENT_CURRENT('esniperweb.camaras')";
                }
                else
                {
                    cmdupd.CommandText = "select LAST_INSERT_ID()";
                }
                id = Convert.ToInt32(cmdupd.ExecuteScalar());
                idmodelo = idm;
                nombre = nom;
                cmdupd.CommandText = "select count(*) from esniperweb.parametros_modelo where id_modelo = " + idm.ToString();
                if (Convert.ToInt32(cmdupd.ExecuteScalar()) > 0)
                {
                    // Copies nombre_en, nombre_es and UID for each template row; valor is not set
                    // by this insert.
                    cmdupd.CommandText = "insert into esniperweb.parametros_camara(id_camara,nombre_en,nombre_es,UID) (select " + id.ToString() + ",nombre_en,nombre_es,UID from esniperweb.parametros_modelo where id_modelo = " + idm.ToString() + ")";
                }
                cmdupd.ExecuteNonQuery();
                LecturaParametros(conexion,tran);
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        /// <summary>
        /// Needs an open connection. id is set before the query, so even when no row matches
        /// (nombre null, idmodelo 0), LecturaParametros still runs for that id.
        /// </summary>
        public CamaraPuesto(int idc, DbConnection conexion)
        {
            id = idc;
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.CommandText = "select nombre, id_modelo from esniperweb.camaras where id_camara = " + idc.ToString();
            DbDataReader reader = cmdupd.ExecuteReader(CommandBehavior.SingleRow);
            if (reader.Read())
            {
                nombre = reader["nombre"].ToString();
                idmodelo = Convert.ToInt32(reader["id_modelo"]);
            }
            reader.Close();
            LecturaParametros(conexion,null);
        }
        public int id { get; set; }
        public string nombre { get; set; }
        public int idmodelo { get; set; }
        public List<ParametroCamara> parametros { get; set; }
        /// <summary>
        /// The camera parameters are deleted before the camera row they belong to.
        /// </summary>
        public void Delete(DbConnection conexion, DbTransaction tran)
        {
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.Transaction = tran;
            cmdupd.CommandText = "delete from esniperweb.parametros_camara where id_camara = "+id.ToString();
            cmdupd.ExecuteNonQuery();
            cmdupd.CommandText = "delete from esniperweb.camaras where id_camara = "+id.ToString();
            cmdupd.ExecuteNonQuery();
        }
        /// <summary>
        /// Changing the model deletes every stored parameter of the camera, and the reload that
        /// follows leaves parametros empty. The camaras row is rewritten only when the name or the
        /// model changes; with both unchanged, no command runs.
        /// </summary>
        public void Update(int idmod, string nom, DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                DbCommand cmdupd = conexion.CreateCommand();
                cmdupd.Transaction = tran;
                bool cambioModelo = idmod != idmodelo;
                if (cambioModelo)
                {
                    cmdupd.CommandText = "delete from esniperweb.parametros_camara where id_camara = " + id.ToString();
                    cmdupd.ExecuteNonQuery();
                    idmodelo = idmod;
                    LecturaParametros(conexion, tran);
                }
                if (nom != nombre || cambioModelo)
                {
                    nombre = nom;
                    cmdupd.CommandText = "update esniperweb.camaras set nombre = @nom, id_modelo = " + idmod.ToString() + " where id_camara = " + id.ToString();
                    ParametrosSql.Agrega(cmdupd, "@nom", nom);
                    cmdupd.ExecuteNonQuery();
                }
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        /// <summary>
        /// The parameter id hides the property id, so each ParametroCamara is compared with the
        /// argument. Only the first match is saved, and an unknown id writes nothing.
        /// </summary>
        public void UpdateParam(int id, string val, DbConnection conexion, DbTransaction tran = null)
        {
            try
            {
                conexion.Open();
                foreach (ParametroCamara param in parametros)
                {
                    if (param.id == id)
                    {
                        param.valor = val;
                        param.Update(conexion, tran);
                        break;
                    }
                }
            }
            finally
            {
                if ((conexion.State & System.Data.ConnectionState.Open) == System.Data.ConnectionState.Open)
                {
                    conexion.Close();
                }
            }
        }
        /// <summary>
        /// Replaces parametros with whatever rows are stored for this camera, using the caller's
        /// open connection and transaction.
        /// </summary>
        private void LecturaParametros(DbConnection conexion, DbTransaction tran)
        {
            DbCommand cmdupd = conexion.CreateCommand();
            cmdupd.Transaction = tran;
            cmdupd.CommandText = "select * from esniperweb.parametros_camara where id_camara = "+id.ToString();
            DbDataReader reader = cmdupd.ExecuteReader();
            parametros = new List<ParametroCamara>();
            while (reader.Read())
            {
                parametros.Add(new ParametroCamara(reader));
            }
            reader.Close();
        }

    }
    public class ParametroUpdateModel
    {
        public int id { get; set; }
        public string valor { get; set; }
    }
    /// <summary>
    /// Carries the edited fields of a puesto: its name, the chosen camera model id, the camera name
    /// and the edited camera parameters.
    /// </summary>
    public class PuestoUpdateModel
    {
        public string nombre { get; set; }
        public int modcamara { get; set; }
        public string nomcamara { get; set; }
        public IEnumerable<ParametroUpdateModel> parametros { get; set; }
    }
}
