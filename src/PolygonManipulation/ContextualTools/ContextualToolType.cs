/*
 * Kinds of contextual tool as flags; Creation also sets the Modification bit, giving value 6.
 */
using System;

namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
    [Flags]
    public enum ContextualToolType
    {
        Appearance = 1 << 0,

        Modification = 1 << 1,

        Creation = Modification | 1 << 2,
    }
}
