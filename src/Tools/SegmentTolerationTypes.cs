/*
 * Single-bit flags for segment movement restrictions, combinable with bitwise operators.
 */
using System;

namespace QuavoVan.Common.Tools
{
  [Flags]
  public enum SegmentTolerationTypes
  {
    Unrestricted = 1 << 0,
    Longitudinal = 1 << 1,
    Perpendicular = 1 << 2
  }
}
