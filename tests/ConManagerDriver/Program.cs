// Test helper: shows ConManager's window, as started from the folder of this exe (where the
// web.config it edits lies), carries out the steps of its arguments and prints what it sees:
//   NAME=TEXT types into a box, NAME clicks a button, box or radio button, "dump" prints the fields;
// a message box is printed as MESSAGE=... and closed.
using System;
using System.Reflection;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static void Main(string[] pasos)
    {
        ConManager.ConMgr ventana = new ConManager.ConMgr();
        Timer mensajes = new Timer { Interval = 200 };
        mensajes.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms)
            {
                FieldInfo texto = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (texto != null)
                {
                    Console.WriteLine("MESSAGE=" + texto.GetValue(f));
                    f.Close();
                    return;
                }
            }
        };
        mensajes.Start();
        ventana.Shown += (s, e) =>
        {
            foreach (string paso in pasos)
            {
                string[] partes = paso.Split(new[] { '=' }, 2);
                if (paso == "dump")
                {
                    foreach (string nombre in new[] { "RBSQLSrv", "RBMySQL", "TxtServidor", "CBWindows", "TxtUsuario", "TxtPwd", "BProbar", "BAceptar", "BCancelar" })
                    {
                        Control c = ventana.Controls.Find(nombre, true)[0];
                        string valor = c is TextBox ? c.Text : c is CheckBox ? ((CheckBox)c).Checked + " " + c.Visible : c is RadioButton ? ((RadioButton)c).Checked.ToString() : c.Enabled.ToString();
                        Console.WriteLine(nombre + "=" + valor);
                    }
                    Console.WriteLine("Text=" + ventana.Text);
                }
                else if (partes.Length == 2)
                {
                    ventana.Controls.Find(partes[0], true)[0].Text = partes[1];
                }
                else
                {
                    Control c = ventana.Controls.Find(paso, true)[0];
                    if (c is Button) ((Button)c).PerformClick();
                    else if (c is RadioButton) ((RadioButton)c).PerformClick();
                    else ((CheckBox)c).Checked = !((CheckBox)c).Checked;
                }
            }
            Console.Out.Flush();
            ventana.Close();
        };
        Application.Run(ventana);
    }
}
