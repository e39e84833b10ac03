using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using E_Sniper.AddOns.Interfaces;
using E_Sniper.AddOns.Utils;
using E_Sniper.Interfaces;
using E_Sniper.Objetos;
using E_Sniper.Utiles;

/// <summary>
/// The console of one station: it talks to the web site through the esniperweb.mensajes table
/// (origen 0 from the site, origen 1 to it) and runs the ShootingController message loop on its
/// own thread until EXIT.
/// </summary>
internal sealed class ConsoleSession : IESniperAppWeb
{
    private readonly object m_oBloqueo = new object();
    private volatile bool m_bTerminado;
    private Thread m_tBucle;

    public ConsoleSession(string puesto)
    {
        Puesto = Convert.ToInt32(puesto);
        ConexionMsg = ConexionWeb();
        Conexion = ConexionPuesto();
        CameraAddOns = new List<Type>();
        TargetAddOns = new List<Type>();
        CargarDatosPuesto();
        CargarAddOns();
    }

    public DbConnection Conexion { get; private set; }
    public DbConnection ConexionMsg { get; private set; }
    public int Puesto { get; private set; }
    public string RutaTrabajo { get; private set; }
    public string Idioma { get; private set; }
    public string Camara { get; private set; }
    public List<Type> CameraAddOns { get; private set; }
    public List<Type> TargetAddOns { get; private set; }

    /// <summary>
    /// The folder of the console's exe, the site's Consola folder.
    /// </summary>
    internal static string CarpetaConsola
    {
        get { return Path.GetDirectoryName(Application.ExecutablePath); }
    }

    /// <summary>
    /// The AppDB entry of the web.config of the folder above the console's folder, read once.
    /// </summary>
    private static readonly Lazy<XmlElement> m_xAppDB = new Lazy<XmlElement>(() =>
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(Path.GetDirectoryName(CarpetaConsola), "web.config"));
        return (XmlElement)doc.SelectSingleNode("/configuration/connectionStrings/add[@name='AppDB']");
    });

    /// <summary>
    /// A new connection to the site's AppDB; the provider is the one its providerName names.
    /// </summary>
    internal static DbConnection ConexionWeb()
    {
        XmlElement appdb = m_xAppDB.Value;
        DbConnection conexion = DbProviderFactories.GetFactory(appdb.GetAttribute("providerName")).CreateConnection();
        conexion.ConnectionString = appdb.GetAttribute("connectionString");
        return conexion;
    }

    /// <summary>
    /// The station's own database: the ESniperPuesto connection string of the console's .config.
    /// </summary>
    private DbConnection ConexionPuesto()
    {
        ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["ESniperPuesto"];
        DbConnection conexion = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection();
        conexion.ConnectionString = cs.ConnectionString;
        return conexion;
    }

    private void CargarDatosPuesto()
    {
        using (DbConnection cn = ConexionWeb())
        {
            cn.Open();
            DbCommand cmd = cn.CreateCommand();
            cmd.CommandText = "select pp.ruta_trabajo, pp.idioma, c.nombre from esniperweb.parametros_puesto pp left join esniperweb.camaras c on c.id_camara = pp.id_camara where pp.id_puesto = @puesto";
            AgregaParametro(cmd, "@puesto", Puesto);
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    RutaTrabajo = reader["ruta_trabajo"].ToString();
                    Idioma = reader["idioma"].ToString();
                    Camara = reader["nombre"].ToString();
                }
            }
        }
        // A SQL Server station database may name its files under |DataDirectory|: the station's
        // working folder.
        AppDomain.CurrentDomain.SetData("DataDirectory", RutaTrabajo);
    }

    /// <summary>
    /// The exported camera and target types of the active modules of the ESniperAddOns section.
    /// </summary>
    private void CargarAddOns()
    {
        ESniperAddOns seccion = (ESniperAddOns)ConfigurationManager.GetSection("ESniperAddOns");
        if (seccion == null || seccion.Modules == null)
        {
            return;
        }
        foreach (ESniperModule modulo in seccion.Modules)
        {
            if (!modulo.Assembly.Active)
            {
                continue;
            }
            Assembly ensamblado = Assembly.LoadFile(Path.Combine(CarpetaConsola, modulo.Assembly.Name));
            foreach (Type t in ensamblado.GetExportedTypes())
            {
                if (typeof(IEsniperCamera).IsAssignableFrom(t))
                {
                    CameraAddOns.Add(t);
                }
                if (typeof(IExtensionTarget).IsAssignableFrom(t))
                {
                    TargetAddOns.Add(t);
                }
            }
        }
    }

    /// <summary>
    /// Starts the message loop on its own thread.
    /// </summary>
    public void LanzaE()
    {
        ShootingController controlador = new ShootingController(this);
        DianaBase.Aplicacion = this;
        m_tBucle = new Thread(controlador.RunMessageLoop);
        m_tBucle.IsBackground = true;
        m_tBucle.Start();
    }

    /// <summary>
    /// Waits a moment; true once the session has ended.
    /// </summary>
    public bool Loop()
    {
        Thread.Sleep(50);
        return m_bTerminado;
    }

    public void Terminate()
    {
        m_bTerminado = true;
    }

    /// <summary>
    /// The oldest message for this station from the site, deleted once read. With none waiting,
    /// it waits a moment and returns an empty command.
    /// </summary>
    public MessageData GetMessage()
    {
        MessageData resultado = new MessageData { comando = string.Empty, mensaje = string.Empty };
        lock (m_oBloqueo)
        {
            using (DbConnection cn = ConexionWeb())
            {
                cn.Open();
                DbCommand cmd = cn.CreateCommand();
                cmd.CommandText = "select id_mensaje, comando, mensaje from esniperweb.mensajes where origen = 0 and id_puesto = @puesto order by id_mensaje";
                AgregaParametro(cmd, "@puesto", Puesto);
                object id = null;
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        id = reader["id_mensaje"];
                        resultado.comando = reader["comando"].ToString();
                        resultado.mensaje = reader["mensaje"].ToString();
                    }
                }
                if (id != null)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "delete from esniperweb.mensajes where id_mensaje = @id";
                    AgregaParametro(cmd, "@id", id);
                    cmd.ExecuteNonQuery();
                    return resultado;
                }
            }
        }
        Thread.Sleep(100);
        return resultado;
    }

    public void SendMessage(string clave, string valor)
    {
        SendMessageList(new List<ParClaveValor<string, string>> { new ParClaveValor<string, string>(clave, valor) });
    }

    /// <summary>
    /// Queues the messages for the site in their order.
    /// </summary>
    public void SendMessageList(List<ParClaveValor<string, string>> mensajes)
    {
        lock (m_oBloqueo)
        {
            using (DbConnection cn = ConexionWeb())
            {
                cn.Open();
                foreach (ParClaveValor<string, string> mensaje in mensajes)
                {
                    DbCommand cmd = cn.CreateCommand();
                    cmd.CommandText = "insert into esniperweb.mensajes(origen, id_puesto, comando, mensaje) values(1, @puesto, @comando, @mensaje)";
                    AgregaParametro(cmd, "@puesto", Puesto);
                    AgregaParametro(cmd, "@comando", mensaje.Clave() ?? string.Empty);
                    AgregaParametro(cmd, "@mensaje", mensaje.Valor() ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }

    internal static void AgregaParametro(DbCommand cmd, string nombre, object valor)
    {
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = nombre;
        param.Value = valor;
        cmd.Parameters.Add(param);
    }
}
