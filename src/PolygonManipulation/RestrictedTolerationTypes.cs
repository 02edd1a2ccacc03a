/*
 * Restriction kinds; Perpendicular's value 3 equals Line and Plane combined.
 */
namespace QuavoVan.Common.PolygonManipulation
{
    public enum RestrictedTolerationTypes
    {
        Line = 0b0001,

        Plane = 0b0010,

        Perpendicular = 0b0011,

        Longitudinal = 0b0100,
    }
}
