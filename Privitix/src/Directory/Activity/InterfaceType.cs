/*
 * Interfaces activity can come through: Desktop 1, Mobile 2, Soap 3.
 */
namespace Privitix.Directory.Activity
{
    public enum InterfaceType
    {
        Desktop = 0x1,
        Mobile = 0x2,
        Soap = 0x3
    }
}
