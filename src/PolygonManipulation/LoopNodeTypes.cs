/*
 * Handle kinds as bit flags that combine bitwise; None selects no kinds.
 */
using System;

namespace QuavoVan.Common.PolygonManipulation
{
    [Flags]
    public enum LoopNodeTypes
    {
        None = 0,

        Point = 0b0001,

        Segment = 0b0010,

        EndPoint = 0b0100,

        InsertionPoint = 0b1000,
    }
}
