/*
 * Carries a gate user's icon settings: an x and y offset, an icon GUID string, and whether the
 * icon may rotate. The parameterless constructor leaves these at 0, 0, null and false, while the
 * other constructor sets all four.
 */
using System;

using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Directory
{
    [Serialize]
    public class GateUserIconBag
    {
        public GateUserIconBag(int IconOffsetX , int IconOffsetY , string IconGUID, bool Rotatable)
        {
            this.IconOffsetX = IconOffsetX;
            this.IconOffsetY = IconOffsetY;
            this.IconGUID = IconGUID;
            this.Rotatable = Rotatable;
        }

        public GateUserIconBag()
        {
        }

        [Serialize("iconOffsetX")]
        public Int32 IconOffsetX { get; set; }

        [Serialize("iconOffsetY")]
        public Int32 IconOffsetY { get; set; }

        [Serialize]
        public String IconGUID { get; set; }

        [Serialize("rotatable")]
        public Boolean Rotatable { get; set; }
    }
}
