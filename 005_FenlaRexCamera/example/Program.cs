// What the station console does with the camera add-on after framing or capture, in one example:
//   mono CameraExample.exe STATION FOLDER
// reads the station's camera parameters from esniperweb (AppDB of the .config), starts the
// camera, saves three frames in FOLDER, closes it, then opens the parameters dialog and the
// configuration window; closing the window stores brightness, contrast and flip for the station.
using System;
using System.Configuration;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FenlaRex.Camera;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        int puesto = int.Parse(args[0]);
        ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["AppDB"];
        DbConnection conexion = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection();
        conexion.ConnectionString = cs.ConnectionString;
        conexion.Open();

        CgiIPCamera camara = new CgiIPCamera();
        camara.ReadCameraConfiguration(puesto, conexion);
        conexion.Close();

        int guardadas = 0;
        ManualResetEvent hecho = new ManualResetEvent(false);
        camara.OnNewImage += bm =>
        {
            if (guardadas < 3)
            {
                bm.Save(Path.Combine(args[1], "frame" + (++guardadas) + ".png"));
                Console.WriteLine("frame " + guardadas + " " + bm.Width + "x" + bm.Height);
            }
            else
            {
                hecho.Set();
            }
        };
        camara.Start();
        hecho.WaitOne(30000);
        camara.Close();
        camara.ReleaseEvents();

        camara.ShowParameterDialog();
        camara.ShowCameraConfiguration(puesto, conexion);
        Form ventana = Application.OpenForms[0];
        ventana.VisibleChanged += (s, e) => { if (!ventana.Visible) Application.ExitThread(); };
        Application.Run();
    }
}
