/*
 * Extension methods that read a model object's local X, Y and Z directions from its coordinate
 * system as unit vectors.
 */
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    internal static class ModelObjectExtensions
    {
        public static UnitVector3 ObjectXDirection(this ModelObject modelObject)
        {
            return modelObject.GetCoordinateSystem().AxisX.ToUnitVector3();
        }

        public static UnitVector3 ObjectYDirection(this ModelObject modelObject)
        {
            return modelObject.GetCoordinateSystem().AxisY.ToUnitVector3();
        }

        public static UnitVector3 ObjectZDirection(this ModelObject modelObject)
        {
            // Z is not read directly; it is the cross product of AxisX and AxisY, converted with
            // ToUnitVector3.
            return modelObject.GetCoordinateSystem().AxisX.Cross(modelObject.GetCoordinateSystem().AxisY).ToUnitVector3();
        }
    }
}
