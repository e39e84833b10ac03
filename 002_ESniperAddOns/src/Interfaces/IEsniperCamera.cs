using System;
using System.Drawing;

namespace E_Sniper.AddOns.Interfaces
{
    /// <summary>
    /// A camera that delivers frames as Bitmap through OnNewImage.
    /// </summary>
    public interface IEsniperCamera
    {
        /// <summary>
        /// Width size of the image retrieved by the camera
        /// </summary>
        int Width { get;set;  }
        /// <summary>
        /// Height size of the image retrieved by the camera
        /// </summary>
        int Height { get; set;  }
        /// <summary>
        /// Frames Per Second of the camera
        /// </summary>
        int Fps { get; set;  }
        /// <summary>
        /// Tells if the camera needs parameters from the user
        /// </summary>
        bool NeedsParameters { get; set; }
        /// <summary>
        /// Ask for the camera needed parameters
        /// </summary>
        void ShowParameterDialog();
        /// <summary>
        /// Ask the camera to show any configuration dialog.
        /// </summary>
        void ShowCameraConfiguration();
        /// <summary>
        /// Tells the camera object to start.
        /// </summary>
        void Start();
        /// <summary>
        /// Ask the camera to close.
        /// </summary>
        void Close();
        /// <summary>
        /// Event fired when a new image is available
        /// </summary>
        event Action<Bitmap> OnNewImage;
        /// <summary>
        /// relases any needed event between the camera and the application.
        /// </summary>
        void ReleaseEvents();
    }
}
