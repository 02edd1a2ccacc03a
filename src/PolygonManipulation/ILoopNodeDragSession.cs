/*
 * Events for drag progress, drag end, and a node's location change.
 */
using System;

namespace QuavoVan.Common.PolygonManipulation
{
  public interface ILoopNodeDragSession
  {
    event LoopNodeDragEventHandler Ongoing;

    event LoopNodeDragEventHandler Ended;

    event Action<LoopNode> LocationChanged;
  }
}
