namespace ConManager
{
    partial class ConMgr
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConMgr));
            this.RBSQLSrv = new System.Windows.Forms.RadioButton();
            this.RBMySQL = new System.Windows.Forms.RadioButton();
            this.LServidor = new System.Windows.Forms.Label();
            this.TxtServidor = new System.Windows.Forms.TextBox();
            this.CBWindows = new System.Windows.Forms.CheckBox();
            this.LUsuario = new System.Windows.Forms.Label();
            this.TxtUsuario = new System.Windows.Forms.TextBox();
            this.LPwd = new System.Windows.Forms.Label();
            this.TxtPwd = new System.Windows.Forms.TextBox();
            this.BProbar = new System.Windows.Forms.Button();
            this.BAceptar = new System.Windows.Forms.Button();
            this.BCancelar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RBSQLSrv
            // 
            this.RBSQLSrv.AutoSize = true;
            this.RBSQLSrv.Checked = true;
            this.RBSQLSrv.Location = new System.Drawing.Point(13, 13);
            this.RBSQLSrv.Name = "RBSQLSrv";
            this.RBSQLSrv.Size = new System.Drawing.Size(80, 17);
            this.RBSQLSrv.TabIndex = 0;
            this.RBSQLSrv.TabStop = true;
            this.RBSQLSrv.Text = "SQL Server";
            this.RBSQLSrv.UseVisualStyleBackColor = true;
            this.RBSQLSrv.Click += new System.EventHandler(this.RBSQLSrv_Click);
            // 
            // RBMySQL
            // 
            this.RBMySQL.AutoSize = true;
            this.RBMySQL.Location = new System.Drawing.Point(128, 13);
            this.RBMySQL.Name = "RBMySQL";
            this.RBMySQL.Size = new System.Drawing.Size(60, 17);
            this.RBMySQL.TabIndex = 1;
            this.RBMySQL.TabStop = true;
            this.RBMySQL.Text = "MySQL";
            this.RBMySQL.UseVisualStyleBackColor = true;
            this.RBMySQL.Click += new System.EventHandler(this.RBSQLSrv_Click);
            // 
            // LServidor
            // 
            this.LServidor.AutoSize = true;
            this.LServidor.Location = new System.Drawing.Point(13, 37);
            this.LServidor.Name = "LServidor";
            this.LServidor.Size = new System.Drawing.Size(49, 13);
            this.LServidor.TabIndex = 2;
            this.LServidor.Text = "Servidor:";
            // 
            // TxtServidor
            // 
            this.TxtServidor.Location = new System.Drawing.Point(16, 54);
            this.TxtServidor.Name = "TxtServidor";
            this.TxtServidor.Size = new System.Drawing.Size(299, 20);
            this.TxtServidor.TabIndex = 3;
            this.TxtServidor.TextChanged += new System.EventHandler(this.TxtServidor_TextChanged);
            // 
            // CBWindows
            // 
            this.CBWindows.AutoSize = true;
            this.CBWindows.Location = new System.Drawing.Point(16, 81);
            this.CBWindows.Name = "CBWindows";
            this.CBWindows.Size = new System.Drawing.Size(153, 17);
            this.CBWindows.TabIndex = 4;
            this.CBWindows.Text = "Autenticación de Windows";
            this.CBWindows.UseVisualStyleBackColor = true;
            this.CBWindows.CheckedChanged += new System.EventHandler(this.CBWindows_CheckedChanged);
            // 
            // LUsuario
            // 
            this.LUsuario.AutoSize = true;
            this.LUsuario.Location = new System.Drawing.Point(16, 105);
            this.LUsuario.Name = "LUsuario";
            this.LUsuario.Size = new System.Drawing.Size(46, 13);
            this.LUsuario.TabIndex = 5;
            this.LUsuario.Text = "Usuario:";
            // 
            // TxtUsuario
            // 
            this.TxtUsuario.Location = new System.Drawing.Point(19, 122);
            this.TxtUsuario.Name = "TxtUsuario";
            this.TxtUsuario.Size = new System.Drawing.Size(296, 20);
            this.TxtUsuario.TabIndex = 6;
            this.TxtUsuario.TextChanged += new System.EventHandler(this.TxtServidor_TextChanged);
            // 
            // LPwd
            // 
            this.LPwd.AutoSize = true;
            this.LPwd.Location = new System.Drawing.Point(19, 149);
            this.LPwd.Name = "LPwd";
            this.LPwd.Size = new System.Drawing.Size(61, 13);
            this.LPwd.TabIndex = 7;
            this.LPwd.Text = "Contraseña";
            // 
            // TxtPwd
            // 
            this.TxtPwd.Location = new System.Drawing.Point(22, 166);
            this.TxtPwd.Name = "TxtPwd";
            this.TxtPwd.PasswordChar = '*';
            this.TxtPwd.Size = new System.Drawing.Size(293, 20);
            this.TxtPwd.TabIndex = 8;
            this.TxtPwd.TextChanged += new System.EventHandler(this.TxtServidor_TextChanged);
            // 
            // BProbar
            // 
            this.BProbar.Enabled = false;
            this.BProbar.Location = new System.Drawing.Point(22, 219);
            this.BProbar.Name = "BProbar";
            this.BProbar.Size = new System.Drawing.Size(128, 23);
            this.BProbar.TabIndex = 9;
            this.BProbar.Text = "Probar conexión";
            this.BProbar.UseVisualStyleBackColor = true;
            this.BProbar.Click += new System.EventHandler(this.BProbar_Click);
            // 
            // BAceptar
            // 
            this.BAceptar.Enabled = false;
            this.BAceptar.Location = new System.Drawing.Point(157, 219);
            this.BAceptar.Name = "BAceptar";
            this.BAceptar.Size = new System.Drawing.Size(75, 23);
            this.BAceptar.TabIndex = 10;
            this.BAceptar.Text = "Aceptar";
            this.BAceptar.UseVisualStyleBackColor = true;
            this.BAceptar.Click += new System.EventHandler(this.BAceptar_Click);
            // 
            // BCancelar
            // 
            this.BCancelar.Location = new System.Drawing.Point(239, 219);
            this.BCancelar.Name = "BCancelar";
            this.BCancelar.Size = new System.Drawing.Size(75, 23);
            this.BCancelar.TabIndex = 11;
            this.BCancelar.Text = "Cancelar";
            this.BCancelar.UseVisualStyleBackColor = true;
            this.BCancelar.Click += new System.EventHandler(this.BCancelar_Click);
            // 
            // ConMgr
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(327, 262);
            this.Controls.Add(this.BCancelar);
            this.Controls.Add(this.BAceptar);
            this.Controls.Add(this.BProbar);
            this.Controls.Add(this.TxtPwd);
            this.Controls.Add(this.LPwd);
            this.Controls.Add(this.TxtUsuario);
            this.Controls.Add(this.LUsuario);
            this.Controls.Add(this.CBWindows);
            this.Controls.Add(this.TxtServidor);
            this.Controls.Add(this.LServidor);
            this.Controls.Add(this.RBMySQL);
            this.Controls.Add(this.RBSQLSrv);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConMgr";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton RBSQLSrv;
        private System.Windows.Forms.RadioButton RBMySQL;
        private System.Windows.Forms.Label LServidor;
        private System.Windows.Forms.TextBox TxtServidor;
        private System.Windows.Forms.CheckBox CBWindows;
        private System.Windows.Forms.Label LUsuario;
        private System.Windows.Forms.TextBox TxtUsuario;
        private System.Windows.Forms.Label LPwd;
        private System.Windows.Forms.TextBox TxtPwd;
        private System.Windows.Forms.Button BProbar;
        private System.Windows.Forms.Button BAceptar;
        private System.Windows.Forms.Button BCancelar;
    }
}
