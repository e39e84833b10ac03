// Stand-in for the Touchless.Vision library (local cameras). The cameras of this machine come from the
// folder named by the environment variable TOUCHLESS_CAMERAS: each subfolder is one camera, named after
// it, whose frames are its image files in name order, the last one repeated.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Touchless.Vision.Contracts;

namespace Touchless.Vision.Camera
{
    /// <summary>
    /// A local camera: a folder of image files.
    /// </summary>
    public class Camera : IDisposable
    {
        private readonly string carpeta;

        internal Camera(string carpeta)
        {
            this.carpeta = carpeta;
            CaptureWidth = 640;
            CaptureHeight = 480;
            Fps = 10;
        }

        public string Name
        {
            get { return Path.GetFileName(carpeta); }
        }

        public int CaptureWidth { get; set; }

        public int CaptureHeight { get; set; }

        public int Fps { get; set; }

        /// <summary>
        /// The image files of the folder, in name order.
        /// </summary>
        internal string[] Imagenes()
        {
            return Directory.GetFiles(carpeta).Where(f => !string.IsNullOrEmpty(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// A folder camera has no driver dialog.
        /// </summary>
        public void ShowPropertiesDialog()
        {
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The cameras of this machine.
    /// </summary>
    public static class CameraService
    {
        public static IList<Camera> AvailableCameras
        {
            get
            {
                string raiz = Environment.GetEnvironmentVariable("TOUCHLESS_CAMERAS");
                if (string.IsNullOrEmpty(raiz) || !Directory.Exists(raiz))
                {
                    return new List<Camera>();
                }
                return Directory.GetDirectories(raiz).OrderBy(d => d, StringComparer.Ordinal).Select(d => new Camera(d)).ToList();
            }
        }
    }

    /// <summary>
    /// Delivers a camera's frames on a background thread at its Fps.
    /// </summary>
    public class CameraFrameSource : IFrameSource
    {
        private Thread hilo;
        private volatile bool activo;

        public CameraFrameSource(Camera camera)
        {
            Camera = camera;
        }

        public Camera Camera { get; private set; }

        public event Action<IFrameSource, Frame, double> NewFrame;

        public void StartFrameCapture()
        {
            activo = true;
            hilo = new Thread(Capturar) { IsBackground = true };
            hilo.Start();
        }

        public void ReleaseEvents()
        {
            activo = false;
            NewFrame = null;
        }

        private void Capturar()
        {
            string[] imagenes = Camera.Imagenes();
            int n = 0;
            while (activo && imagenes.Length > 0)
            {
                Bitmap bm = new Bitmap(Camera.CaptureWidth, Camera.CaptureHeight, PixelFormat.Format32bppArgb);
                using (Image origen = Image.FromFile(imagenes[Math.Min(n, imagenes.Length - 1)]))
                using (Graphics g = Graphics.FromImage(bm))
                {
                    g.DrawImage(origen, 0, 0, bm.Width, bm.Height);
                }
                n++;
                Action<IFrameSource, Frame, double> manejador = NewFrame;
                if (manejador != null)
                {
                    manejador(this, new Frame(bm), Camera.Fps);
                }
                Thread.Sleep(1000 / Math.Max(1, Camera.Fps));
            }
        }
    }
}
