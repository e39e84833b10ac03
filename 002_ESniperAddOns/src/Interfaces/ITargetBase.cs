/*
 * Describes a target base that holds an IExtensionTarget and repeats its grid, radius, guide,
 * border, ring and center settings as settable properties, and adds drawing of frame points and a
 * query for page size.
 */
using System.Drawing;
using E_Sniper.AddOns.Utils;

namespace E_Sniper.AddOns.Interfaces
{
    public interface ITargetBase
    {
        IExtensionTarget Extension { get; set; }

        int TargetsHorizontal { get; set; }
        int TargetsVertical { get; set; }
        /// <summary>
        /// Radius of a target of the set.
        /// </summary>
        float Radius { get; set; }
        KeyValuePairES<bool, string> ExternalGuides { get; set; }
        float ExternalGuidesThick { get; set; }
        KeyValuePairES<bool, string> InternalGuides { get; set; }
        float InternalGuidesThick { get; set; }
        KeyValuePairES<bool, string> Border { get; set; }
        float BorderThick { get; set; }
        float RingThick { get; set; }
        KeyValuePairES<Color, string> CenterColor { get; set; }
        int CenterStart { get; set; }

        void DrawFramePoints(Graphics gr);
        /// <summary>
        /// Returns the page width and height in whole units through mmx and mmy, plus a border
        /// size.
        /// </summary>
        void PageSize(out int mmx, out int mmy, out Size border);
    }
}
