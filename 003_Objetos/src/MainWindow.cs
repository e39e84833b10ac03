using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The launcher: a window that lists what it has done while it handles what the site sends the
/// console (esniperweb.mensajes, origen 2): "launch" starts a station's console and "addon"
/// installs the add-on package of the AddOn folder beside the console.
/// </summary>
internal sealed class MainWindow : Form
{
    private readonly ListBox m_lbHecho = new ListBox();
    private readonly Timer m_tMensajes = new Timer();
    private readonly Dictionary<string, Process> m_dPuestos = new Dictionary<string, Process>();

    public MainWindow()
    {
        Text = "E-Sniper";
        ClientSize = new System.Drawing.Size(480, 320);
        m_lbHecho.Dock = DockStyle.Fill;
        Controls.Add(m_lbHecho);
        m_tMensajes.Interval = 1000;
        m_tMensajes.Tick += (s, e) => RevisaMensajes();
    }

    /// <summary>
    /// Opens the main window and handles the site's messages until it is closed.
    /// </summary>
    public void Menu()
    {
        m_tMensajes.Start();
        Application.Run(this);
    }

    /// <summary>
    /// What the window lists.
    /// </summary>
    internal ListBox.ObjectCollection Hecho
    {
        get { return m_lbHecho.Items; }
    }

    /// <summary>
    /// The add-on package that "addon" installs.
    /// </summary>
    internal static string PaqueteAddOn
    {
        get { return Path.Combine(Path.Combine(ConsoleSession.CarpetaConsola, "AddOn"), "ESniperSetup.xml"); }
    }

    /// <summary>
    /// Reads the launcher's messages, deletes them and carries each one out once.
    /// </summary>
    internal void RevisaMensajes()
    {
        List<KeyValuePair<string, string>> mensajes = new List<KeyValuePair<string, string>>();
        try
        {
            using (DbConnection cn = ConsoleSession.ConexionWeb())
            {
                cn.Open();
                DbCommand cmd = cn.CreateCommand();
                cmd.CommandText = "select id_mensaje, comando, mensaje from esniperweb.mensajes where origen = 2 order by id_mensaje";
                List<object> ids = new List<object>();
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader["id_mensaje"]);
                        mensajes.Add(new KeyValuePair<string, string>(reader["comando"].ToString(), reader["mensaje"].ToString()));
                    }
                }
                cmd.CommandText = "delete from esniperweb.mensajes where id_mensaje = @id";
                foreach (object id in ids)
                {
                    cmd.Parameters.Clear();
                    ConsoleSession.AgregaParametro(cmd, "@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
            foreach (KeyValuePair<string, string> mensaje in mensajes)
            {
                if (mensaje.Key == "launch")
                {
                    LanzaPuesto(mensaje.Value);
                }
                else if (mensaje.Key == "addon")
                {
                    InstalaAddOn();
                }
            }
        }
        catch (Exception ex)
        {
            Hecho.Add(ex.Message);
        }
    }

    /// <summary>
    /// Starts the station's console, unless it is already running.
    /// </summary>
    private void LanzaPuesto(string puesto)
    {
        Process p;
        if (m_dPuestos.TryGetValue(puesto, out p) && !p.HasExited)
        {
            Hecho.Add("launch " + puesto + ": ya en marcha");
            return;
        }
        m_dPuestos[puesto] = Process.Start(new ProcessStartInfo(Application.ExecutablePath, puesto) { UseShellExecute = false, WorkingDirectory = ConsoleSession.CarpetaConsola });
        Hecho.Add("launch " + puesto);
    }

    private void InstalaAddOn()
    {
        using (DbConnection cn = ConsoleSession.ConexionWeb())
        {
            cn.Open();
            new AddOnLoader(cn).LoadConfiguration(PaqueteAddOn);
        }
        Hecho.Add("addon " + PaqueteAddOn);
    }
}
