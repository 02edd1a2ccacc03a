// Stand-in for the host program's direct-manipulation toleration services, written from the calls in src/.
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;

namespace Tekla.BIM.DirectManipulation.Services.Toleration
{
    /// <summary>A face of a model object that the cursor hit.</summary>
    public partial class ToleratedFace
    {
        public ToleratedFace(Identifier identifier, Face3 face, Vector3 hitPoint, UnitVector3 normal)
        {
            Identifier = identifier; Face = face; HitPoint = hitPoint; Normal = normal;
        }

        public Identifier Identifier { get; }
        public Face3 Face { get; }
        public Vector3 HitPoint { get; }
        public UnitVector3 Normal { get; }
    }
}
