/*
 * Settings for loop-node handles: which handle kinds are enabled, how they look, and read-only
 * dimension and drag configuration.
 */
using Tekla.BIM.DirectManipulation.Services.Interaction;

namespace QuavoVan.Common.PolygonManipulation
{
    public interface ILoopNodeConfiguration
  {
    LoopNodeTypes EnabledHandleTypes { get; set; }

    NodeDimensionsConfiguration DimensionsConfiguration { get; }

    NodeDragConfiguration DragConfiguration { get; }

    HandleAppearanceType HandleAppearance { get; set; }
  }
}
