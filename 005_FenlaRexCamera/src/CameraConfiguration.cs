/*
 * A fixed dialog that adjusts a network camera over HTTP and stores the final settings in a
 * database. On load it reads the camera's current brightness, contrast and flip values into the
 * controls. Each user change or public Set call then builds a CGI URL from URL and sends it
 * through RequestCommand with Basic credentials from Name and Password. The four arrow buttons
 * each alternate between two commands, tracked by their own flag. Closing writes the three control
 * values for the camera linked to Stand, and every network and database step swallows its
 * exceptions.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using E_Sniper.AddOns.Web;
using FenlaRex.Camera.Properties;

namespace FenlaRex.Camera 
{
	public class CameraConfiguration : Form 
	{
		/// <summary>
		/// Direction toggles: while false, the next click sends the first of that button's two
		/// commands; each flag flips only after its request returns without throwing.
		/// </summary>
		bool m_bMoveUp   = false;
		bool m_bMoveDown = false;
		bool m_bMoveLeft = false;
		bool m_bMoveRight= false;

		IContainer components;
		Label      LBrightness;
		TrackBar   TBBrightness;
		Label      LContrast;
		TrackBar   TBContrast;
		CheckBox   CBFlip;
		Button     BUp;
		Button     BLeft;
		Button     BRight;
		Button     BDown;

		public CameraConfiguration()
		{
			// InitializeComponent must run first: it creates the controls whose designer texts the
			// localized strings then overwrite.
			InitializeComponent();

			Text				= UIResources.TEXT_CAMERAPARAMS;
			LBrightness.Text	= UIResources.LAB_BRIGHTNESS;
			LContrast.Text		= UIResources.LAB_CONTRAST;
			CBFlip.Text			= UIResources.LAB_FLIP;
		}

		/// <summary>
		/// Returns or sets the camera's URL
		/// </summary>
		public string URL
		{
			get;
			set;
		}

		/// <summary>
		/// Returns or sets the camera's connection name
		/// </summary>
		public string Name
		{
			// Declaring Name here hides Control.Name, so the designer's Name assignment in
			// InitializeComponent lands in this property, which holds "CameraConfiguration" until
			// a caller sets it.
			get;
			set;
		}
		
		/// <summary>
		/// Returns or sets the camera's connection password
		/// </summary>
		public string Password
		{
			get;
			set;
		}

		/// <summary>
		/// Returns or sets the database connection
		/// </summary>
		public DbConnection Connection
		{
			// Used only on close; the form opens it if needed and closes only a connection it
			// opened itself.
			get;
			set;
		}
		
		/// <summary>
		/// Returns or sets the camera's stand number
		/// </summary>
		public int Stand
		{
			// Read only by the closing handler, to look up the camera id for this stand.
			get;
			set;
		}

		/// <summary>
		/// Returns the whole response body decoded as UTF-8; the header carries base64 of UTF-8
		/// "Name:Password". A 2000 ms timeout or any HTTP error surfaces as an exception, which
		/// every caller catches.
		/// </summary>
		string RequestCommand(string url)
		{
			string           strResponse = "";
			string           basicAuthenticationInfo;
			UTF8Encoding     encoding;
			HttpWebRequest   request;
			WebResponse      response;
			Stream           stream;
			StreamReader     streamReader;

			basicAuthenticationInfo = Name + ":" + Password;
			encoding = new UTF8Encoding();
			request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "GET";
			request.Timeout = 2000;
			request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(encoding.GetBytes(basicAuthenticationInfo)));
			response = request.GetResponse();
			using (response)
			{
				stream = response.GetResponseStream();
				streamReader = new StreamReader(stream, Encoding.UTF8);
				strResponse = streamReader.ReadToEnd();
			}

			return strResponse;
		}

		/// <summary>
		/// Turns lines such as "var brightness=128;" into pairs: stripping "var " and ";" leaves
		/// "brightness=128", split into key "brightness" and value "128". A later duplicate key
		/// overwrites an earlier one, an empty response gives an empty dictionary, and a line
		/// without '=' throws to the caller.
		/// </summary>
		StringDictionary DecodeResponse(string  response)
		{
			StringDictionary dictionary = new StringDictionary();
			StringReader     stringReader = new StringReader(response);
			string[]         decodedLine;
			string           line = stringReader.ReadLine();

			while(line != null)
			{
				line = line.Replace("var ", "");
				line = line.Replace(";", "");
				decodedLine = line.Split('=');
				dictionary[decodedLine[0]] = decodedLine[1];
				line = stringReader.ReadLine();
			}

			return dictionary;
		}

		void GetCurrentSettings()
		{
			try
			{
				string           strURL, strResponse;
				StringDictionary dictionary;

				strURL      = URL + (URL.EndsWith("/")?"":"/") + "get_camera_params.cgi?user="+Name+"&pwd="+Password;
				strResponse = RequestCommand(strURL);
				dictionary  = DecodeResponse(strResponse);

				// A missing key yields null, which Convert.ToInt32 turns into 0. A value outside
				// the trackbar range throws and leaves the later controls unchanged. Setting Value
				// in code does not raise Scroll, so nothing is sent back.
				TBBrightness.Value = Convert.ToInt32(dictionary["brightness"]);
				TBContrast.Value   = Convert.ToInt32(dictionary["contrast"]);
				// The camera reports flipped as "2". Changing Checked here raises
				// CBFlip_CheckedChanged, which sends the matching flip command.
				CBFlip.Checked     = (dictionary["flip"] == "2");
			}
			catch
			{
			}
		}

		void TBBrightness_Scroll(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				// Raised only by user scrolling; brightness is sent as param 1 with the trackbar's
				// 0–255 value.
				strURL = URL + (URL.EndsWith("/")?"":"/") + "camera_control.cgi?param=1&value="+TBBrightness.Value.ToString();
				RequestCommand(strURL);
			}
			catch
			{
			}
		}

		public void SetBrightness(string value)
		{
			// An empty string is ignored. A non-numeric or out-of-range value throws before the
			// request, so the camera is left unchanged. The raw string, not the parsed number,
			// goes into the URL.
			if (value != "")
			{
				try
				{
					string strURL;

					TBBrightness.Value = int.Parse(value);
					strURL = URL + (URL.EndsWith("/")?"":"/") + "camera_control.cgi?param=1&value="+value;
					RequestCommand(strURL);
				}
				catch
				{
				}
			}
		}

		void TBContrast_Scroll(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				// Contrast is sent as param 2, with the trackbar limited to 0–6.
				strURL = URL + (URL.EndsWith("/")?"":"/") + "camera_control.cgi?param=2&value="+TBContrast.Value.ToString();
				RequestCommand(strURL);
			}
			catch
			{
			}
		}

		public void SetContrast(string value)
		{
			if (value != "")
			{
				try
				{
					string strURL;

					TBContrast.Value = int.Parse(value);
					strURL = URL + (URL.EndsWith("/")?"":"/") + "camera_control.cgi?param=2&value="+value;
					RequestCommand(strURL);
				}
				catch
				{
				}
			}
		}

		void CBFlip_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				// Sends 2 for checked and 0 for unchecked, the same values GetCurrentSettings
				// reads back.
				strURL = URL + (URL.EndsWith("/")?"":"/") + "camera_control.cgi?param=5&value="+(CBFlip.Checked?"2":"0");
				RequestCommand(strURL);
			}
			catch
			{
			}
		}

		public void SetFlip(string value)
		{
			if (value != "")
			{
				try
				{
					string strURL;

					// Callers pass "1" for flipped, which is translated to the camera's "2".
					// Changing Checked also raises CBFlip_CheckedChanged, so the same command can
					// go out twice.
					CBFlip.Checked = (value == "1");
					strURL = URL + (URL.EndsWith("/")?"":"/") + "camera_control.cgi?param=5&value="+((value == "1")?"2":"0");
					RequestCommand(strURL);
				}
				catch
				{
				}
			}
		}

		void BUp_Click(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				strURL = URL + (URL.EndsWith("/")?"":"/") + "decoder_control.cgi?command=";
				// With the flag false a click sends command 2 and the next click sends 3. If the
				// request throws, the flag stays and the next click repeats the same command; the
				// other arrows pair 0/1, 6/7 and 4/5 the same way.
				if (m_bMoveUp) 
				{
					strURL += "3";
				}
				else
				{
					strURL += "2";
				}
				RequestCommand(strURL);
				m_bMoveUp = !m_bMoveUp;
			}
			catch
			{
			}
		}

		void BDown_Click(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				strURL = URL + (URL.EndsWith("/")?"":"/") + "decoder_control.cgi?command=";
				if (m_bMoveDown) 
				{
					strURL += "1";
				}
				else
				{
					strURL += "0";
				}
				RequestCommand(strURL);
				m_bMoveDown = !m_bMoveDown;
			}
			catch
			{
			}
		}

		void BLeft_Click(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				strURL = URL + (URL.EndsWith("/")?"":"/") + "decoder_control.cgi?command=";
				if (m_bMoveLeft) 
				{
					strURL += "7";
				}
				else
				{
					strURL += "6";
				}
				RequestCommand(strURL);
				m_bMoveLeft = !m_bMoveLeft;
			}
			catch
			{
			}
		}

		void BRight_Click(object sender, EventArgs e)
		{
			try
			{
				string strURL;

				strURL = URL + (URL.EndsWith("/")?"":"/") + "decoder_control.cgi?command=";
				if (m_bMoveRight) 
				{
					strURL += "5";
				}
				else
				{
					strURL += "4";
				}
				RequestCommand(strURL);
				m_bMoveRight = !m_bMoveRight;
			}
			catch
			{
			}
		}

		void CameraConfiguration_Load(object sender, EventArgs e)
		{
			GetCurrentSettings();
		}

		void CameraConfiguration_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				if (Connection != null)
				{
					bool bCloseConnection = false;

					try
					{
						// Records whether this method opened the connection, so the finally block
						// closes only that case.
						if ((Connection.State & ConnectionState.Open) != ConnectionState.Open)
						{
							bCloseConnection = true;
							Connection.Open();
						}

						IDbCommand command = Connection.CreateCommand();

						command.CommandText = "select id_camara from esniperweb.parametros_puesto where id_puesto = "+Stand.ToString();
						// If no row matches the stand, ExecuteScalar returns null, ToString throws
						// and no update runs.
						string id_camera = command.ExecuteScalar().ToString();

						// The rows with uid 5, 4 and 6 receive brightness, contrast and flip. Flip
						// is stored as "1"/"0", the form SetFlip accepts, not the camera's "2".
						command.CommandText = "update esniperweb.parametros_camara set valor='"+TBBrightness.Value.ToString()+
											"' where id_camara = "+id_camera+" and uid = 5";
						command.ExecuteNonQuery();
						command.CommandText = "update esniperweb.parametros_camara set valor='"+TBContrast.Value.ToString()+
											"' where id_camara = "+id_camera+" and uid = 4";
						command.ExecuteNonQuery();
						command.CommandText = "update esniperweb.parametros_camara set valor='"+(CBFlip.Checked?"1":"0")+
											"' where id_camara = "+id_camera+" and uid = 6";
						command.ExecuteNonQuery();
					}
					finally
					{
						if (bCloseConnection && ((Connection.State & ConnectionState.Open) == ConnectionState.Open))
						{
							Connection.Close();
						}
					}
				}
			}
			catch
			{
			}
			// Cancelling the user's close and hiding keeps the instance for reuse, so the settings
			// are saved on every close; an owner, application or system close goes through.
			e.Cancel = e.CloseReason == CloseReason.UserClosing;
			Hide();
		}

		/// <summary>
		/// InitializeComponent never assigns components, so the null check skips it and only the
		/// base form's resources are released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets brightness to 0–255 with a tick every 16 and contrast to 0–6, and wires the Scroll,
		/// CheckedChanged, Click, Load and FormClosing handlers. The constructor replaces the
		/// label, checkbox and form texts set here with localized strings.
		/// </summary>
		void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CameraConfiguration));
			LBrightness  = new Label();
			TBBrightness = new TrackBar();
			LContrast    = new Label();
			TBContrast   = new TrackBar();
			CBFlip       = new CheckBox();
			BUp          = new Button();
			BLeft        = new Button();
			BRight       = new Button();
			BDown        = new Button();
			((ISupportInitialize)(TBBrightness)).BeginInit();
			((ISupportInitialize)(TBContrast)).BeginInit();
			SuspendLayout();
			// 
			// LBrightness
			// 
			LBrightness.AutoSize = true;
			LBrightness.Location = new Point(23, 31);
			LBrightness.Name = "LBrightness";
			LBrightness.Size = new Size(59, 13);
			LBrightness.TabIndex = 0;
			LBrightness.Text = "Brightness:";
			// 
			// TBBrightness
			// 
			TBBrightness.LargeChange = 10;
			TBBrightness.Location = new Point(26, 58);
			TBBrightness.Maximum = 255;
			TBBrightness.Name = "TBBrightness";
			TBBrightness.Size = new Size(293, 45);
			TBBrightness.TabIndex = 1;
			TBBrightness.TickFrequency = 16;
			TBBrightness.Scroll += new EventHandler(TBBrightness_Scroll);
			// 
			// LContrast
			// 
			LContrast.AutoSize = true;
			LContrast.Location = new Point(26, 110);
			LContrast.Name = "LContrast";
			LContrast.Size = new Size(49, 13);
			LContrast.TabIndex = 2;
			LContrast.Text = "Contrast:";
			// 
			// TBContrast
			// 
			TBContrast.LargeChange = 1;
			TBContrast.Location = new Point(26, 138);
			TBContrast.Maximum = 6;
			TBContrast.Name = "TBContrast";
			TBContrast.Size = new Size(293, 45);
			TBContrast.TabIndex = 3;
			TBContrast.Scroll += new EventHandler(TBContrast_Scroll);
			// 
			// CBFlip
			// 
			CBFlip.AutoSize = true;
			CBFlip.Location = new Point(29, 200);
			CBFlip.Name = "CBFlip";
			CBFlip.Size = new Size(90, 17);
			CBFlip.TabIndex = 4;
			CBFlip.Text = "Flip horizontal";
			CBFlip.UseVisualStyleBackColor = true;
			CBFlip.CheckedChanged += new EventHandler(CBFlip_CheckedChanged);
			// 
			// BUp
			// 
			BUp.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			BUp.Location = new Point(464, 21);
			BUp.Name = "BUp";
			BUp.Size = new Size(32, 32);
			BUp.TabIndex = 5;
			BUp.Text = "▲";
			BUp.UseVisualStyleBackColor = true;
			BUp.Click += new EventHandler(BUp_Click);
			// 
			// BLeft
			// 
			BLeft.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			BLeft.Location = new Point(423, 58);
			BLeft.Name = "BLeft";
			BLeft.Size = new Size(35, 32);
			BLeft.TabIndex = 6;
			BLeft.Text = "◄";
			BLeft.UseVisualStyleBackColor = true;
			BLeft.Click += new EventHandler(BLeft_Click);
			// 
			// BRight
			// 
			BRight.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			BRight.Location = new Point(502, 58);
			BRight.Name = "BRight";
			BRight.Size = new Size(32, 32);
			BRight.TabIndex = 8;
			BRight.Text = "►";
			BRight.UseVisualStyleBackColor = true;
			BRight.Click += new EventHandler(BRight_Click);
			// 
			// BDown
			// 
			BDown.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			BDown.Location = new Point(464, 96);
			BDown.Name = "BDown";
			BDown.Size = new Size(32, 32);
			BDown.TabIndex = 9;
			BDown.Text = "▼";
			BDown.UseVisualStyleBackColor = true;
			BDown.Click += new EventHandler(BDown_Click);
			// 
			// CameraConfiguration
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(562, 245);
			Controls.Add(BDown);
			Controls.Add(BRight);
			Controls.Add(BLeft);
			Controls.Add(BUp);
			Controls.Add(CBFlip);
			Controls.Add(TBContrast);
			Controls.Add(LContrast);
			Controls.Add(TBBrightness);
			Controls.Add(LBrightness);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CameraConfiguration";
			Text = "CameraConfiguration";
			FormClosing += new FormClosingEventHandler(CameraConfiguration_FormClosing);
			Load += new EventHandler(CameraConfiguration_Load);
			((ISupportInitialize)(TBBrightness)).EndInit();
			((ISupportInitialize)(TBContrast)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
