// Stand-in for the Touchless.Vision library (local cameras): the frame contracts the project calls.
using System.Drawing;

namespace Touchless.Vision.Contracts
{
    /// <summary>
    /// Something that delivers frames.
    /// </summary>
    public interface IFrameSource
    {
    }

    /// <summary>
    /// One frame of a camera.
    /// </summary>
    public class Frame
    {
        public Bitmap Image { get; set; }

        public Frame(Bitmap image)
        {
            Image = image;
        }
    }
}
