/*
 * Connects an HTTP CGI camera to a host through two camera interfaces, fetching snapshots on a
 * background thread and raising each one as a Bitmap through OnNewImage. The URL, user and
 * password come either from database rows read per stand or from the CameraParameters dialog, and
 * they sit in fields that the capture thread reads on every pass. Start needs these settings
 * filled in first: it sends any pending resolution change, then launches the capture loop at the
 * period set through Fps. Close stops the loop, and RegisterModel adds the model and its six
 * parameter rows when its UID is absent.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using E_Sniper.AddOns;
using E_Sniper.AddOns.Interfaces;
using FenlaRex.Camera.Properties;
using System.IO;
using System.Data;

namespace FenlaRex.Camera
{
    public class CgiIPCamera : IEsniperCamera, IESniperConsoleCamera
    {
		/// <summary>
		/// One configuration window is kept for the object's life, so ReadCameraConfiguration and
		/// ShowCameraConfiguration fill the same instance.
		/// </summary>
		CameraConfiguration m_dlgCfg = new CameraConfiguration();
        Thread m_tCapture;
        /// <summary>
        /// Checked by the capture loop on each pass and cleared by Close to end it.
        /// </summary>
        bool   m_bCapturing;
        /// <summary>
        /// Milliseconds between snapshots; the default of 100 reads back as an Fps of 10.
        /// </summary>
        int    m_nTimerPeriod = 100;
        /// <summary>
        /// Resolution code sent to camera_control.cgi; Width and Height pair 32 with 640x480 and 8
        /// with 320x200.
        /// </summary>
        int    m_nResolution = 32;
        string m_strUrl = "";
        string m_strName = "";
        string m_strPassword = "";
        /// <summary>
        /// Starts true so the first Start always sends the resolution.
        /// </summary>
        bool   m_bChangeResolution = true;
        Mutex  m_Mutex;

        public CgiIPCamera()
        {
			// Makes UIResources strings follow the creating thread's culture.
			UIResources.Culture = Thread.CurrentThread.CurrentCulture;
        }


		/// <summary>
		/// Inserts rows only when no model with the resource UID exists, so calling again adds
		/// nothing.
		/// </summary>
		public void RegisterModel(DbConnection conexion)
		{
			DbCommand cmd = conexion.CreateCommand();
			cmd.CommandText = "select count(*) from esniperweb.modelos_camara where uid = '" + FenlaRex.Camera.Properties.Resources.UID + "'";
			int r = Convert.ToInt32(cmd.ExecuteScalar());
			if (r == 0) {
				cmd.CommandText = "insert into esniperweb.modelos_camara(nombre, uid) values('" + ToString() + "','" + FenlaRex.Camera.Properties.Resources.UID + "')";
				cmd.ExecuteNonQuery();
				// obtiene el id
				if (conexion is SqlConnection) cmd.CommandText = "select IDENT_CURRENT('esniperweb.modelos_camara')";
				else cmd.CommandText = "select LAST_INSERT_ID()";
				// The new model id is read back with IDENT_CURRENT on a SqlConnection and with
				// LAST_INSERT_ID otherwise, and each parameter row is linked to it.
				int id_modelo = Convert.ToInt32(cmd.ExecuteScalar());
				// inserta los parámetros
				cmd.CommandText = "insert into esniperweb.parametros_modelo(nombre_en,nombre_es,uid,id_modelo) values('url','url',1," + id_modelo.ToString() + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "insert into esniperweb.parametros_modelo(nombre_en,nombre_es,uid,id_modelo) values('user','usuario',2," + id_modelo.ToString() + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "insert into esniperweb.parametros_modelo(nombre_en,nombre_es,uid,id_modelo) values('password','contraseña',3," + id_modelo.ToString() + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "insert into esniperweb.parametros_modelo(nombre_en,nombre_es,uid,id_modelo) values('contrast','contraste',4," + id_modelo.ToString() + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "insert into esniperweb.parametros_modelo(nombre_en,nombre_es,uid,id_modelo) values('brightness','brillo',5," + id_modelo.ToString() + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "insert into esniperweb.parametros_modelo(nombre_en,nombre_es,uid,id_modelo) values('flip horiz.','invertir horiz.',6," + id_modelo.ToString() + ")";
				cmd.ExecuteNonQuery();
			}
		}


		public void ReadCameraConfiguration(int stand, DbConnection connection)
		{
			DbCommand cmd = connection.CreateCommand();
			// Only values for the stand's camera are returned, joined through parametros_puesto
			// and ordered by uid.
			cmd.CommandText = "select pc.* from esniperweb.parametros_camara pc join esniperweb.parametros_puesto pp on pc.id_camara = pp.id_camara and pp.id_puesto = " + stand.ToString() + " order by pc.uid";
			DbDataReader r = cmd.ExecuteReader();
			List<KeyValuePair<int,string>> parametros = new List<KeyValuePair<int,string>>();
			while (r.Read()) {
				parametros.Add(new KeyValuePair<int,string>(Convert.ToInt32(r["uid"]), r["valor"].ToString()));
			}
			// All rows are buffered and the reader is closed before any value is applied.
			r.Close();
			foreach(KeyValuePair<int,string> parametro in parametros) {
				// Keys 1 to 3 set both the capture fields and the dialog, keys 4 to 6 reach only
				// the dialog, and other keys are ignored; if a key repeats, the later row wins.
				switch(parametro.Key) {
					case 1:
						m_strUrl = parametro.Value;
						m_dlgCfg.URL = m_strUrl;
						break;
					case 2:
						m_strName = parametro.Value;
						m_dlgCfg.Name = m_strName;
						break;
					case 3:
						m_strPassword = parametro.Value;
						m_dlgCfg.Password = m_strPassword;
						break;
					case 4:
						m_dlgCfg.SetContrast(parametro.Value);
						break;
					case 5:
						m_dlgCfg.SetBrightness(parametro.Value);
						break;
					case 6:
						m_dlgCfg.SetFlip(parametro.Value);
						break;
				}
			}
		}
		
		/// <summary>
		/// Opens no window: it binds the dialog to the stand and connection and loads the stored
		/// values into it.
		/// </summary>
		public void ShowParameterDialog(int stand, DbConnection connection)
		{
			m_dlgCfg.Connection = connection;
			m_dlgCfg.Stand = stand;
			ReadCameraConfiguration(stand, connection);
		}

		/// <summary>
		/// Binds the dialog first; the parameterless overload then copies the current fields into
		/// it and shows it.
		/// </summary>
		public void ShowCameraConfiguration(int stand, DbConnection connection)
		{
			m_dlgCfg.Connection = connection;
			m_dlgCfg.Stand = stand;
			ShowCameraConfiguration();
		}


		#region ICamera Members

		public int Width {
			get {
				// Any code other than 8 reports 640.
				return m_nResolution == 8 ? 320 : 640;	
			}
			set {
				int resolution = m_nResolution;
				// Widths above 320 select 32, so 640 gives 32 and 320 gives 8; Width and Height
				// share one code, so the last one set wins, and a change marks the resolution for
				// the next Start.
				m_nResolution = value > 320 ? 32 : 8;
				if (resolution != m_nResolution)
					m_bChangeResolution = true;
			}
		}

		public int Height {
			get {
				return m_nResolution == 8 ? 200 : 480;
			}
			set {
				int resolution = m_nResolution;
				m_nResolution = value > 200 ? 32 : 8;
				if (resolution != m_nResolution)
					m_bChangeResolution = true;
			}
		}

		public int Fps {
			get {
				// Integer division: a period of 100 gives 10, and a period of 66 gives 15.
				return 1000/m_nTimerPeriod;
			}
			set {
				// Values outside 10 to 15 are ignored; 12 gives a period of 83 ms, which reads
				// back as 12.
				if (value < 10 || value > 15)
					return;
				m_nTimerPeriod = 1000/value;
			}
		}

		public bool NeedsParameters {
			get {
				// The setter ignores its value; the result depends only on the three fields being
				// non-empty.
				return ((m_strUrl == "") || (m_strName == "") || (m_strPassword == ""));
			}
			set {
			}
		}

		public void ShowParameterDialog()
		{
			CameraParameters pd = new CameraParameters();
			pd.URL = m_strUrl;
			pd.UserName = m_strName;
			pd.Password = m_strPassword;
			// The fields change only on OK, so cancelling keeps the old settings.
			if (pd.ShowDialog() == DialogResult.OK)	{
				m_strUrl = pd.URL;
				m_strName = pd.UserName;
				m_strPassword = pd.Password;
			}
		}

		public void ShowCameraConfiguration()
		{
			m_dlgCfg.URL = m_strUrl;
			m_dlgCfg.Name = m_strName;
			m_dlgCfg.Password = m_strPassword;
			m_dlgCfg.Show();
		}

		public void Start()
		{
            try
            {
                // The flag is cleared only after the camera answers, so a failed request is sent
                // again on the next Start.
                if (m_bChangeResolution)
                {
                    // Credentials go out as an HTTP Basic header, the UTF-8 bytes of user:password
                    // in base64.
                    string auth = m_strName + ":" + m_strPassword;
                    UTF8Encoding encoding = new UTF8Encoding();
                    string url = m_strUrl + (m_strUrl.EndsWith("/") ? "" : "/") + "camera_control.cgi?param=0&value=" + m_nResolution.ToString();
                    HttpWebRequest req1 = (HttpWebRequest)WebRequest.Create(url);
                    req1.Method = WebRequestMethods.Http.Get;
                    req1.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(encoding.GetBytes(auth)));
                    WebResponse resp1 = req1.GetResponse();
                    resp1.Close();
                    m_bChangeResolution = false;
                }
                m_bCapturing = true;
                m_tCapture = new Thread(CaptureThread);
                // The period is passed as the thread argument, so an Fps change after Start does
                // not reach a running loop.
                m_tCapture.Start(m_nTimerPeriod);
            }
            catch
            {
                // Clearing the settings makes NeedsParameters true, and the original exception
                // still reaches the caller.
                m_strName = "";
                m_strPassword = "";
                m_strUrl = "";
                throw;
            }
		}

		public void Close()
		{
            try
            {
			 // Close before any Start returns at once.
			 if (m_tCapture == null)
				return;
		     m_bCapturing = false;
             m_tCapture.Abort();
             // Loops until the thread has ended; exceptions raised while stopping are swallowed.
             do{
             }while(m_tCapture.IsAlive);
            }
            catch { }
		}

		public event Action<Bitmap> OnNewImage;

		#endregion

		#region ICamera Members

		public void ReleaseEvents()
		{
            try
            {
                // With no subscriber the capture loop also ends at its next check.
                OnNewImage = null;
            }
            catch
            {}
		}

		#endregion

		void CaptureThread(object interval)
		{
			// Stops once m_bCapturing is cleared or no handler is subscribed.
			while (m_bCapturing && OnNewImage != null)
            {
				try
                {
				DateTime now = DateTime.Now;
                string auth = m_strName + ":" + m_strPassword;
                UTF8Encoding encoding = new UTF8Encoding();
                // The snapshot request carries the credentials both in the query string and in the
                // Basic header.
                string url = m_strUrl + (m_strUrl.EndsWith("/") ? "" : "/") + "snapshot.cgi?user=" + m_strName + "&pwd=" + m_strPassword;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = WebRequestMethods.Http.Get;
                req.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(encoding.GetBytes(auth)));
                WebResponse resp = req.GetResponse();
                // The image is read into memory so the response, and its connection, is released.
                MemoryStream stream = new MemoryStream();
                resp.GetResponseStream().CopyTo(stream);
                resp.Close();
                // A new Bitmap is made for each frame, and the loop keeps no reference to it after
                // raising it.
                OnNewImage?.Invoke(new Bitmap(stream));
                DateTime d2;
                TimeSpan diff;
                // Spins until the interval has passed since the request began: a 30 ms fetch with
                // a 100 ms period waits about 70 ms more, and a fetch longer than the period goes
                // straight on.
                do
                {
                    d2 = DateTime.Now;
                    diff = d2.Subtract(now);
                }
                while (diff.TotalMilliseconds <= (int)interval);
                }
                catch
                {
                    // An unreachable camera is tried again after the interval, not at once.
                    Thread.Sleep((int)interval);
                }
			}
		}

		public override string ToString()
		{
			// RegisterModel also stores this text as the model name.
			return "FenlaRex IP Camera";
		}
    }
}
