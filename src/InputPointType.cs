/*
 * Lists whether input takes one point, two points, or is undefined.
 */
namespace QuavoVan.Common
{
  public enum InputPointType
  {
    Undefined = 0,
    OnePoint = 1,
    TwoPoints = 2
  }
}
