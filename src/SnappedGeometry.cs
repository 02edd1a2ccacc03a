/*
 * Holds the result of a snap, with fallbacks for missing inputs, and caches model object solids by
 * identifier number so each is built once until the cache is cleared.
 */
using System.Collections.Generic;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;

namespace QuavoVan.Common
{
    /// <summary>
    /// Represents a snapped object.
    /// </summary>
    public sealed class SnappedGeometry
    {
        public SnappedGeometry(ModelObject snappedObject, Plane3? offsetPlane, Segment3[] referenceEdges)
        {
            this.SnappedObject = snappedObject;
            // A null plane falls back to the current work plane, and null edges to an empty array;
            // the object itself may stay null.
            this.OffsetPlane = offsetPlane ?? CoordinateSystem3Extensions.AsPlane3(CoordinateSystem3.WorkPlane);
            this.ReferenceEdges = referenceEdges ?? new Segment3[0];
        }

        public SnappedGeometry()
            : this(null, null, null)
        {
        }

        public ModelObject SnappedObject { get; set; }

        public Plane3 OffsetPlane { get; set; }

        public Segment3[] ReferenceEdges { get; set; }
    }

    public class SolidCache
    {
        private readonly Solid.SolidCreationTypeEnum partCreationType;
        private Dictionary<int, Solid> cache;
        public SolidCache(Solid.SolidCreationTypeEnum partCreationType = Solid.SolidCreationTypeEnum.NORMAL)
        {
            cache = new Dictionary<int, Solid>();
            this.partCreationType = partCreationType;
        }

        public Solid GetSolid(ModelObject modelObject)
        {
            if (modelObject == null)
            {
                return null;
            }
            // A hit returns the stored solid even if the object has changed since, until
            // Invalidate is called.
            if (cache.TryGetValue(modelObject.Identifier.ID, out var solid))
            {
                return solid;
            }
            if (modelObject is Part)
            {
                solid = (modelObject as Part).GetSolid(partCreationType);
            }
            else if (modelObject is PourObject)
            {
                solid = (modelObject as PourObject).GetSolid();
            }
            else
            {
                // Objects other than parts and pour objects are cached as null, so later lookups
                // skip the type checks.
                solid = null;
            }
            cache.Add(modelObject.Identifier.ID, solid);
            return solid;
        }

        public void Invalidate()
        {
            cache = new Dictionary<int, Solid>();
        }
    }
}
