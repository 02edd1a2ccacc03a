namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// Raises a <see cref="LoopNodeDragEventHandler"/>; nothing happens when no one is subscribed.
    /// </summary>
    public static class LoopNodeDragEventHandlerExtensions
    {
        public static void Raise(this LoopNodeDragEventHandler handler, ILoopNodeDragSession sender, LoopNodeDragEventArgs e)
        {
            handler?.Invoke(sender, e);
        }
    }
}
