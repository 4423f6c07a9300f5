/*
 * Holds an area's center, three corners and rotation as settable properties, with no validation or
 * values derived from them.
 */
using Fei.Types;

namespace Maps.AvizoBridge.Plugin.Types
{
    public class AvizoAreaOfInterest
    {
        public PointLength Center { get; set; }

        public PointLength CornerTopRight { get; set; }

        public PointLength CornerBottomRight { get; set; }

        public PointLength CornerTopLeft { get; set; }

        public Angle Rotation { get; set; }
    }
}
