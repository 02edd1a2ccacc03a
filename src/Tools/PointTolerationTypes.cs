/*
 * Single-bit flags for point restriction modes, combinable with bitwise operators.
 */
using System;

namespace QuavoVan.Common.Tools
{
  [Flags]
  public enum PointTolerationTypes
  {
    Unrestricted = 1 << 0,
    Line = 1 << 1,
    DefaultPlane = 1 << 2,
    CustomPlane = 1 << 3,
    AlongLine = 1 << 4
  }
}
