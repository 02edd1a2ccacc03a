/*
 * Builds segments, complex segments and vertices; a vertex comes from a polygon point, a location,
 * or a handle with an insertion callback.
 */
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.PolygonManipulation
{
  public interface ILoopNodeFactory
  {
    LoopComplexSegment ConstructComplexSegment();

    LoopSegment ConstructSegment();

    LoopVertex ConstructVertex(PolygonPoint polygonPoint);

    LoopVertex ConstructVertex(Vector3 vertexLocation);

    LoopVertex ConstructVertex(IPointHandle vertexHandle, System.Action<LoopNode> doInsert);

    /// <summary>
    /// Prepares a node that already exists.
    /// </summary>
    void InitializeNode(LoopNode loopNode);
  }
}
