/*
 * Chooses a drag session by the type of the node in the handle's Tag: vertices and the complex
 * segment get their own sessions, and other nodes get a segment session.
 */
namespace QuavoVan.Common.PolygonManipulation;

using Tekla.BIM.DirectManipulation.Services.Interaction;

public static class LoopNodeDragSessionFactory
{
    public static ILoopNodeDragSession Create(ITranslationHandle draggedHandle)
    {
        var draggedNode = (LoopNode)draggedHandle.Tag;
        if (draggedNode is LoopVertex)
        {
            return new LoopVertexDragSession(draggedHandle);
        }

        if (draggedNode is LoopComplexSegment)
        {
            return new LoopComplexSegmentDragSession(draggedHandle);
        }

        // The offset session needs both a plane cached by the last UpdateView and a restricted
        // toleration setting.
        return draggedNode.Polygon.IsPlanar && 
               draggedNode.Configuration.DragConfiguration.TolerationBehavior is RestrictedTolerationBehaviorSetting 
                   ? (ILoopNodeDragSession)new LoopSegmentOffsetSession(draggedHandle) 
                   : new LoopSegmentDragSession(draggedHandle);
    }
}
