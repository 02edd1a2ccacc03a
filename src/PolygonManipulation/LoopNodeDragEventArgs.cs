/*
 * Carries the dragged loop node, the input modifiers and whether the drag was interrupted; of the
 * three, only Interrupted can be changed after construction.
 */
namespace QuavoVan.Common.PolygonManipulation
{
    using System;
    using Tekla.BIM.DirectManipulation.Services.Toleration;

    public class LoopNodeDragEventArgs : EventArgs
    {
        public LoopNodeDragEventArgs(LoopNode node, InputModifiers modifiers, bool interrupted)
        {
            this.Node = node;
            this.InputModifiers = modifiers;
            this.Interrupted = interrupted;
        }

        public LoopNode Node { get; private set; }

        public InputModifiers InputModifiers { get; private set; }

        public bool Interrupted { get; set; }
    }
}
