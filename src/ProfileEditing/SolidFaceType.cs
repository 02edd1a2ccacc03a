/*
 * Names a solid's six faces: four sides plus start and end.
 */
namespace QuavoVan.Common.ProfileEditing
{
  public enum SolidFaceType
  {
    Left = 0,
    Top = 1,
    Right = 2,
    Bottom = 3,
    Start = 4,
    End = 5,
  }
}
