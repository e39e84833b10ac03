// Stand-in for the HTTP IP camera that the FenlaRex camera add-on drives (a device). It answers the
// CGI calls of the add-on on 127.0.0.1:
//   mono IPCamera.exe PORT FOLDER USER PASSWORD
// snapshot.cgi gives the image files of FOLDER in name order, the last one repeated;
// camera_control.cgi holds param/value (0 resolution, 1 brightness, 2 contrast, 5 flip);
// decoder_control.cgi holds the last pan/tilt command; get_camera_params.cgi reports them.
// Every call must carry Basic authorization for USER:PASSWORD. Each call is written to stdout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

internal static class IPCamera
{
    private static void Main(string[] args)
    {
        string[] imagenes = Directory.GetFiles(args[1]).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        string autorizacion = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[2] + ":" + args[3]));
        Dictionary<string, string> estado = new Dictionary<string, string>
        {
            { "0", "32" }, { "1", "128" }, { "2", "3" }, { "5", "0" }, { "command", "" }
        };
        int siguiente = 0;

        HttpListener oyente = new HttpListener();
        oyente.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        oyente.Start();
        Console.WriteLine("listening " + args[0]);
        while (true)
        {
            HttpListenerContext c = oyente.GetContext();
            string ruta = c.Request.Url.AbsolutePath.TrimStart('/');
            Console.WriteLine(ruta + c.Request.Url.Query);
            byte[] cuerpo = new byte[0];
            if (c.Request.Headers["Authorization"] != autorizacion)
            {
                c.Response.StatusCode = 401;
            }
            else if (ruta == "snapshot.cgi" && imagenes.Length > 0)
            {
                cuerpo = File.ReadAllBytes(imagenes[Math.Min(siguiente++, imagenes.Length - 1)]);
                c.Response.ContentType = "image/jpeg";
            }
            else if (ruta == "camera_control.cgi")
            {
                estado[c.Request.QueryString["param"]] = c.Request.QueryString["value"];
            }
            else if (ruta == "decoder_control.cgi")
            {
                estado["command"] = c.Request.QueryString["command"];
            }
            else if (ruta == "get_camera_params.cgi")
            {
                cuerpo = Encoding.UTF8.GetBytes("var resolution=" + estado["0"] + ";\nvar brightness=" + estado["1"] +
                    ";\nvar contrast=" + estado["2"] + ";\nvar flip=" + estado["5"] + ";\nvar command=" + estado["command"] + ";\n");
            }
            else
            {
                c.Response.StatusCode = 404;
            }
            c.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            c.Response.Close();
        }
    }
}
