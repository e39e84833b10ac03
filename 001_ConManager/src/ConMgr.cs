/*
 * Edits the connection string named AppDB in the web.config of the folder that holds the
 * executable, or of its parent when that folder is named Consola. The constructor picks the UI
 * language, then fills the controls from the stored entry. Every edit re-checks whether the Test
 * and Accept buttons may be used. CadenaConexion builds a connection string from the current
 * control values. Test opens a connection with it, and Accept writes it back as the only entry
 * under connectionStrings and ends the program.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ConManager.Properties;

namespace ConManager
{
    public partial class ConMgr : Form
    {
        /// <summary>
        /// The order matters: the controls must exist before LeerConexion fills them. The culture
        /// must also be set before the RecursosUI strings are read, so the labels come out in the
        /// chosen language. Filling the text boxes raises their TextChanged handlers, which can
        /// already enable the buttons. If web.config is missing or cannot be parsed, the exception
        /// leaves the constructor.
        /// </summary>
        public ConMgr()
        {
            InitializeComponent();
            SeleccionarIdioma();
            LeerConexion();
            LServidor.Text = RecursosUI.STR_SERVIDOR;
            CBWindows.Text = RecursosUI.STR_AUTH;
            LUsuario.Text = RecursosUI.STR_USR;
            LPwd.Text = RecursosUI.STR_PWD;
            BProbar.Text = RecursosUI.STR_TESTCON;
            BAceptar.Text = RecursosUI.STR_ACEPTAR;
            BCancelar.Text = RecursosUI.STR_CANCELAR;
            Text = RecursosUI.STR_CONADMIN;
        }

        private void SeleccionarIdioma()
        {
            // Only two UI languages exist. A culture such as "ca-ES" gives "ca" and maps to
            // Spanish, while "fr-FR" falls through to English.
            string idioma = "en";
            switch (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName)
            {
                case "es":
                case "an":
                case "ca":
                case "eu":
                case "gl":
                    idioma = "es";
                    break;
            }
            // This replaces the thread's whole culture with a neutral one, so formatting changes
            // along with the resource lookup.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(idioma);
            RecursosUI.Culture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Rebuilt on each read from whatever the controls hold at that moment, so Test and Accept
        /// always use the same values.
        /// </summary>
        private string CadenaConexion
        {
            get
            {
                if (RBSQLSrv.Checked)
                {
                    var Conn = new SqlConnectionStringBuilder();
                    // The "Server" key is the same setting as DataSource, which is the property
                    // LeerConexion reads back.
                    Conn["Server"] = TxtServidor.Text;
                    Conn.InitialCatalog = "esniperweb";
                    // With Windows authentication the user and password boxes are ignored and no
                    // credentials are written into the string.
                    if (CBWindows.Checked)
                        Conn.IntegratedSecurity = true;
                    else
                    {
                        Conn.IntegratedSecurity = false;
                        Conn.UserID = TxtUsuario.Text;
                        Conn.Password = TxtPwd.Text;
                    }
                    Conn.ConnectTimeout = 30;
                    Conn.MultipleActiveResultSets = true;
                    return Conn.ToString();
                }
                else
                {
                    // The keys server, User Id and password must match the ones LeerConexion reads
                    // for the non-SqlClient case.
                    // The builder quotes a value holding a semicolon, an equals sign or a quote.
                    var Conn = new DbConnectionStringBuilder();
                    Conn["database"] = "esniperweb";
                    Conn["password"] = TxtPwd.Text;
                    Conn["server"] = TxtServidor.Text;
                    Conn["User Id"] = TxtUsuario.Text;
                    return Conn.ConnectionString;
                }
            }
        }

        /// <summary>
        /// Each connectionStrings element is scanned in turn. Inside one of them, only the first
        /// add named AppDB is applied, because break leaves the inner loop.
        /// </summary>
        private void LeerConexion()
        {
            // Strips a trailing "\Consola" so that, for example, "C:\site\Consola" becomes
            // "C:\site", while "C:\site\bin" stays as it is.
            var Path2Config = System.Text.RegularExpressions.Regex.Replace(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), @"\\Consola$", "");
            var ConfigDoc = new XmlDocument();
            ConfigDoc.Load(System.IO.Path.Combine(Path2Config, "web.config"));
            foreach (XmlElement X in ConfigDoc.GetElementsByTagName("connectionStrings"))
            {
                // Only the add entries are read; a clear element or a comment is passed over.
                foreach (XmlElement Y in X.GetElementsByTagName("add"))
                {
                    // An add element without a name attribute gives a null attribute here, and
                    // reading Value then throws.
                    if (Y.Attributes["name"].Value == "AppDB")
                    {
                        if (Y.Attributes["providerName"].Value == "System.Data.SqlClient")
                        {
                            // The |DataDirectory| placeholder becomes the App_Data folder under
                            // the config folder before the builder parses the string.
                            var Con = new SqlConnectionStringBuilder(Y.Attributes["connectionString"].Value.Replace("|DataDirectory|", Path.Combine(Path2Config, "App_Data")));
                            TxtServidor.Text = Con.DataSource;
                            CBWindows.Checked = Con.IntegratedSecurity;
                            TxtUsuario.Text = Con.UserID;
                            TxtPwd.Text = Con.Password;
                            // Setting Checked from code does not raise Click, which is why the
                            // other branch hides CBWindows itself instead of relying on
                            // RBSQLSrv_Click.
                            RBSQLSrv.Checked = true;
                        }
                        else
                        {
                            var Con = new DbConnectionStringBuilder();
                            Con.ConnectionString = Y.Attributes["connectionString"].Value;
                            // The builder's keys ignore case, but a key that is absent makes the
                            // indexer throw.
                            TxtServidor.Text = Con["server"].ToString();
                            CBWindows.Checked = false;
                            CBWindows.Visible = false;
                            TxtUsuario.Text = Con["User Id"].ToString();
                            TxtPwd.Text = Con["password"].ToString();
                            RBMySQL.Checked = true;
                        }


                        break;
                    }
                }
            }
        }

        private void TxtServidor_TextChanged(object sender, EventArgs e)
        {
            // This one handler is shared by all three text boxes and the checkbox. A server is
            // always required, plus either Windows authentication or both a user and a password.
            // For example, server "db1" with user "sa" and an empty password keeps both buttons
            // disabled.
            if (TxtServidor.Text != "" && ((CBWindows.Checked) || (TxtPwd.Text != "" && TxtUsuario.Text != "")))
            {
                BAceptar.Enabled = true;
                BProbar.Enabled = true;
            }
            else
            {
                BAceptar.Enabled = false;
                BProbar.Enabled = false;
            }
        }

        private void CBWindows_CheckedChanged(object sender, EventArgs e)
        {
            TxtUsuario.Enabled = !CBWindows.Checked;
            TxtPwd.Enabled = !CBWindows.Checked;
            // Turning the checkbox on or off changes the rule for the buttons, so they are
            // re-checked without waiting for a text edit.
            TxtServidor_TextChanged(sender, e);
        }

        private void BProbar_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            if (RBSQLSrv.Checked)
            {
                var Con = new SqlConnection(this.CadenaConexion);
                try
                {
                    Con.Open();
                    // When Open succeeds, the state includes the Open flag, and a success message
                    // is shown.
                    if ((Con.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(RecursosUI.MSG_CONEXION);
                    }
                }
                catch (Exception X)
                {
                    Cursor = Cursors.Default;
                    MessageBox.Show(X.Message);
                }
                finally
                {
                    if ((Con.State & ConnectionState.Open) == ConnectionState.Open)
                        Con.Close();
                }
            }
            else
            {
                DbProviderFactory FConexiones;
                DbConnection Conexion = null;
                try
                {
                    // This works only if a provider with this invariant name is registered.
                    // Otherwise GetFactory throws, and the catch block shows its message.
                    FConexiones = DbProviderFactories.GetFactory("MySql.Data.MySqlClient");
                    Conexion = FConexiones.CreateConnection();
                    Conexion.ConnectionString = CadenaConexion;
                    Conexion.Open();
                    if ((Conexion.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(RecursosUI.MSG_CONEXION);
                    }
                }
                catch (Exception X)
                {
                    Cursor = Cursors.Default;
                    MessageBox.Show(X.Message);
                }
                finally
                {
                    // Conexion is still null if the factory or connection could not be created, so
                    // it is checked before State is read.
                    if ((Conexion != null) && ((Conexion.State & ConnectionState.Open) == ConnectionState.Open))
                        Conexion.Close();
                }
            }

        }

        /// <summary>
        /// Both radio buttons share this handler. Click runs after the checked state has changed,
        /// so RBMySQL.Checked already shows the new choice.
        /// </summary>
        private void RBSQLSrv_Click(object sender, EventArgs e)
        {
            if (RBMySQL.Checked)
            {
                CBWindows.Checked = false;
                CBWindows.Visible = false;
            }
            else
                CBWindows.Visible = true;
        }

        private void BAceptar_Click(object sender, EventArgs e)
        {
            var Path2Config = System.Text.RegularExpressions.Regex.Replace(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), @"\\Consola$", "");
            var ConfigDoc = new XmlDocument();
            ConfigDoc.Load(System.IO.Path.Combine(Path2Config, "web.config"));
            XmlElement CS = (XmlElement)(ConfigDoc.GetElementsByTagName("connectionStrings"))[0];
            // RemoveAll clears every child entry and attribute of the first connectionStrings
            // element, so afterwards the file holds only the AppDB entry built below.
            CS.RemoveAll();
            XmlAttribute XA;
            XmlElement XC = ConfigDoc.CreateElement("add");
            XA = ConfigDoc.CreateAttribute("name");
            XA.Value = "AppDB";
            XC.Attributes.Append(XA);
            XA = ConfigDoc.CreateAttribute("connectionString");
            XA.Value = CadenaConexion;
            XC.Attributes.Append(XA);
            XA = ConfigDoc.CreateAttribute("providerName");
            // The provider name saved here is what LeerConexion uses on the next start to choose
            // between SqlConnectionStringBuilder and the generic builder.
            if (RBMySQL.Checked)
                XA.Value = "MySql.Data.MySqlClient";
            else
                XA.Value = "System.Data.SqlClient";
            XC.Attributes.Append(XA);
            CS.AppendChild(XC);
            ConfigDoc.Save(System.IO.Path.Combine(Path2Config, "web.config"));
            Application.Exit();
        }

        private void BCancelar_Click(object sender, EventArgs e)
        {
            // Exits without writing anything, so web.config stays as it was loaded.
            Application.Exit();
        }
    }
}
