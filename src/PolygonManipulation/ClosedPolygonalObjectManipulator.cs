using System.ComponentModel;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// Represents an <see cref="PolygonalObjectManipulator{TModelObject,TPoint}"/> with a closed control polygon.
    /// </summary>
    /// <typeparam name="TModelObject">The type of the <see cref="ModelObject"/> being edited.</typeparam>
    /// <typeparam name="TPoint">The type of the points of the polygon.</typeparam>
    public abstract class ClosedPolygonalObjectManipulator<TModelObject, TPoint> : PolygonalObjectManipulator<TModelObject, TPoint>
        where TModelObject : ModelObject
        where TPoint : Point, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClosedPolygonalObjectManipulator{TModelObject,TPoint}"/> class with
        /// <see cref="PolygonalObjectManipulator{TModelObject,TPoint}.Polygon"/> initialized with
        /// <see cref="PolygonRequirements.Closed"/>, <see cref="PolygonRequirements.ConstantPlaneNormal"/> and
        /// <see cref="PolygonRequirements.Planar"/> properties to <c>true</c> and
        /// <see cref="PolygonRequirements.SelfIntersectable"/> property to <c>false</c>.
        /// </summary>
        /// <param name="target">The <see cref="ModelObject"/> to manipulate.</param>
        /// <exception cref="InvalidEnumArgumentException">
        /// Provided <paramref name="target"/> does not belong to a supported polygon manipulation type.
        /// </exception>
        protected ClosedPolygonalObjectManipulator(TModelObject target)
            : base(target, true)
        {
            // These requirements are set after the base constructor has run, so they replace
            // whatever the base set up for Polygon.
            Polygon.Requirements.Closed = true;
            Polygon.Requirements.ConstantPlaneNormal = true;
            Polygon.Requirements.Planar = true;
            Polygon.Requirements.SelfIntersectable = false;
        }
    }
}
