/*
 * Handler signature for drag events, receiving the raising session and its data.
 */
namespace QuavoVan.Common.PolygonManipulation
{
    public delegate void LoopNodeDragEventHandler(ILoopNodeDragSession sender, LoopNodeDragEventArgs e);
}
