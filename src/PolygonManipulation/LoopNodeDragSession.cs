/*
 * Base for drag sessions of one loop node: the constructor takes the node from the handle's Tag
 * and subscribes to the handle's drag and location events, and each event moves the node through
 * the derived Move and re-raises a session event.
 */
namespace QuavoVan.Common.PolygonManipulation;

using System;
using Tekla.BIM;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

public abstract class LoopNodeDragSession<TNode> : ILoopNodeDragSession where TNode : LoopNode
{
    protected LoopNodeDragSession(ITranslationHandle draggedHandle)
    {
        // The Tag must hold a TNode, or the cast throws.
        this.Node = (TNode)draggedHandle.Tag;
        draggedHandle.Events.DragOngoing += this.OnDragOngoing;
        draggedHandle.Events.DragEnded += this.OnDragEnded;
        draggedHandle.Events.LocationChanged += this.OnLocationChanged;
    }

    public event LoopNodeDragEventHandler Ended;

    public event LoopNodeDragEventHandler Ongoing;

    public event Action<LoopNode> LocationChanged;

    protected TNode Node { get; private set; }

    protected abstract void Move(Vector3 newLocation);

    private void OnDragEnded(ITranslationHandle sender, HandleDragEndedEventArgs eventArgs)
    {
        // LocationChanged stays subscribed, so later location changes still call Move after the
        // drag has ended.
        sender.Events.DragOngoing -= this.OnDragOngoing;
        sender.Events.DragEnded -= this.OnDragEnded;

        this.Ended.Raise(this, new LoopNodeDragEventArgs(this.Node, eventArgs.InputModifiers, eventArgs.Interrupted));
    }

    private void OnLocationChanged(IHandle sender, HandleLocationChangedEventArgs eventargs)
    {
        this.Move(sender.Location);
        this.LocationChanged.Raise(this.Node);
    }

    private void OnDragOngoing(ITranslationHandle sender, HandleDragEventArgs eventArgs)
    {
        // A zero translation step causes no Move and no Ongoing event.
        if (eventArgs.DeltaTranslation.ZeroVector())
        {
            return;
        }

        this.Move(sender.Location);
        this.Ongoing.Raise(this, new LoopNodeDragEventArgs(this.Node, eventArgs.InputModifiers, false));
    }
}
