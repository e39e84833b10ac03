/*
 * A fixed, centered dialog that collects a camera's URL, user name and password. The three
 * properties read and write the text boxes directly, so values set before ShowDialog appear as
 * defaults and the entered text is readable afterwards. The Accept button closes the dialog with
 * DialogResult.OK and, as AcceptButton, also answers Enter.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FenlaRex.Camera.Properties;
using E_Sniper.AddOns.Web;

namespace FenlaRex.Camera
{
	public class CameraParameters : Form
	{
		IContainer components;
		Label      LUrl;
		TextBox    TxtUrl;
		Label      LUser;
		TextBox    TxtUser;
		Label      LPassword;
		TextBox    TxtPassword;
		Button     BAccept;

		public CameraParameters()
		{
			InitializeComponent();

			LUrl.Text		= UIResources.LAB_URL;
			LUser.Text		= UIResources.LAB_USERNAME;
			LPassword.Text	= UIResources.LAB_PASSWORD;
			BAccept.Text	= UIResources.BTN_ACCEPT;
		}

		public string URL
		{
			get
			{
				return TxtUrl.Text;
			}
			set
			{
				TxtUrl.Text = value;
			}
		}

		public string UserName
		{
			get
			{
				return TxtUser.Text;
			}
			set
			{
				TxtUser.Text = value;
			}
		}

		public string Password
		{
			get
			{
				return TxtPassword.Text;
			}
			set
			{
				TxtPassword.Text = value;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CameraParameters));
			LUrl        = new Label();
			TxtUrl      = new TextBox();
			LUser       = new Label();
			TxtUser     = new TextBox();
			LPassword   = new Label();
			TxtPassword = new TextBox();
			BAccept     = new Button();
			SuspendLayout();
			// 
			// LUrl
			// 
			LUrl.AutoSize = true;
			LUrl.Location = new Point(42, 46);
			LUrl.Name = "LUrl";
			LUrl.Size = new Size(32, 13);
			LUrl.TabIndex = 0;
			LUrl.Text = "URL:";
			LUrl.TextAlign = ContentAlignment.TopRight;
			// 
			// TxtUrl
			// 
			TxtUrl.Location = new Point(111, 43);
			TxtUrl.Name = "TxtUrl";
			TxtUrl.Size = new Size(269, 20);
			TxtUrl.TabIndex = 1;
			// 
			// LUser
			// 
			LUser.AutoSize = true;
			LUser.Location = new Point(42, 79);
			LUser.Name = "LUser";
			LUser.Size = new Size(32, 13);
			LUser.TabIndex = 2;
			LUser.Text = "User:";
			LUser.TextAlign = ContentAlignment.TopRight;
			// 
			// TxtUser
			// 
			TxtUser.Location = new Point(111, 76);
			TxtUser.Name = "TxtUser";
			TxtUser.Size = new Size(269, 20);
			TxtUser.TabIndex = 3;
			// 
			// LPassword
			// 
			LPassword.AutoSize = true;
			LPassword.Location = new Point(42, 112);
			LPassword.Name = "LPassword";
			LPassword.Size = new Size(56, 13);
			LPassword.TabIndex = 4;
			LPassword.Text = "Password:";
			LPassword.TextAlign = ContentAlignment.TopRight;
			// 
			// TxtPassword
			// 
			TxtPassword.Location = new Point(111, 109);
			TxtPassword.Name = "TxtPassword";
			TxtPassword.Size = new Size(269, 20);
			TxtPassword.TabIndex = 5;
			// 
			// BAccept
			// 
			BAccept.DialogResult = DialogResult.OK;
			BAccept.Location = new Point(305, 151);
			BAccept.Name = "BAccept";
			BAccept.Size = new Size(75, 23);
			BAccept.TabIndex = 6;
			BAccept.Text = "Accept";
			BAccept.UseVisualStyleBackColor = true;
			// 
			// CameraParameters
			// 
			AcceptButton = BAccept;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(424, 196);
			Controls.Add(BAccept);
			Controls.Add(TxtPassword);
			Controls.Add(LPassword);
			Controls.Add(TxtUser);
			Controls.Add(LUser);
			Controls.Add(TxtUrl);
			Controls.Add(LUrl);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CameraParameters";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "CameraParameters";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
