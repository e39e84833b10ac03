using System.Collections.Generic;
using System.Drawing;
using E_Sniper.AddOns.Utils;

namespace E_Sniper.AddOns.Interfaces
{
    /// <summary>
    /// A printable set of targets that also scores impacts on them.
    /// </summary>
    public interface IExtensionTarget
    {
        string Tip { get; }
        string Mnemonic { get; }
        /// <summary>
        /// is the extension in debug mode? if so you can send only one bullet
        /// </summary>
        bool DebugMode { get; }
        /// <summary>
        /// How many degrees are the rectangle tilted cw?
        /// </summary>
        float DebugAngle { get; }
        /// <summary>
        /// The set is a grid of TargetsHorizontal by TargetsVertical targets.
        /// </summary>
        int TargetsHorizontal { get; set; }
        int TargetsVertical { get; set; }
        /// <summary>
        /// Radius of a target of the set.
        /// </summary>
        float Radius { get; set; }
        /// <summary>
        /// Each bool in these pairs switches the element on; the string is shown through ToString.
        /// </summary>
        KeyValuePairES<bool, string> ExternalGuides { get; set; }
        float ExternalGuidesThick { get; set; }
        KeyValuePairES<bool, string> InternalGuides { get; set; }
        float InternalGuidesThick { get; set; }
        KeyValuePairES<bool, string> Border { get; set; }
        float BorderThick { get; set; }
        float RingThick { get; set; }
        /// <summary>
        /// The Color is the fill colour; the string is its display text.
        /// </summary>
        KeyValuePairES<Color, string> CenterColor { get; set; }
        int CenterStart { get; set; }
        /// <summary>
        /// Areas to discard in the score
        /// </summary>
        List<RectangleF> BlindAreas { get; }
        /// <summary>
        /// the centers of the individual targets
        /// </summary>
        List<PointF> TargetCenters { get; }
        /// <summary>
        /// Size of the target set
        /// </summary>
        RectangleF Frame { get; }

        /// <summary>
        /// Draws the target set onto gr; number selects what is printed.
        /// </summary>
        void PrintTarget(Graphics gr, int number);
        /// <summary>
        /// scores an impact
        /// </summary>
        /// <param name="center">Center of the impact in mm</param>
        /// <param name="calibre">dimension of the impact in mm. 0 is center calibre</param>
        /// <returns>points of the impact</returns>
        int Score(PointF center, float calibre);

    }
}
