// Stand-in for the host program's direct-manipulation services (handles created with their toleration line or plane, drag configuration groups), written from the calls in src/.
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Interaction
{
    public partial interface IHandleInteractorService
    {
        IPointHandle CreatePointHandle(Vector3 location, HandleLocationType locationType, HandleTargetType targetType, Line3 tolerationLine, HandleCursorType cursorType);

        IPointHandle CreatePointHandle(Vector3 location, HandleLocationType locationType, HandleTargetType targetType, Plane3 tolerationPlane, HandleCursorType cursorType);

        ISegmentHandle CreateSegmentHandle(Segment3 segment, HandleLocationType locationType, HandleTargetType targetType, Line3 tolerationLine, bool snappable, HandleCursorType cursorType);
    }

    public partial class HandleInteractor
    {
        /// <summary>A point handle that the drag keeps on the line.</summary>
        public IPointHandle CreatePointHandle(Vector3 location, HandleLocationType locationType, HandleTargetType targetType, Line3 tolerationLine, HandleCursorType cursorType)
        {
            var handle = CreatePointHandle(location, locationType, targetType, cursorType);
            handle.DragConfiguration.Snapping.SetTolerationBehavior(tolerationLine);
            return handle;
        }

        /// <summary>A point handle that the drag keeps in the plane.</summary>
        public IPointHandle CreatePointHandle(Vector3 location, HandleLocationType locationType, HandleTargetType targetType, Plane3 tolerationPlane, HandleCursorType cursorType)
        {
            var handle = CreatePointHandle(location, locationType, targetType, cursorType);
            handle.DragConfiguration.Snapping.SetTolerationBehavior(tolerationPlane);
            return handle;
        }

        /// <summary>A segment handle that the drag moves along the line.</summary>
        public ISegmentHandle CreateSegmentHandle(Segment3 segment, HandleLocationType locationType, HandleTargetType targetType, Line3 tolerationLine, bool snappable, HandleCursorType cursorType)
        {
            var handle = CreateSegmentHandle(segment, locationType, targetType, snappable, cursorType);
            handle.DragConfiguration.Snapping.SetTolerationBehavior(tolerationLine);
            return handle;
        }
    }

    namespace HandlesCategory
    {
        /// <summary>Not part of the host's API: only makes the namespace exist for RectangleSegment.cs, which imports it but calls no member of it.</summary>
        internal static class NamespaceMarker
        {
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Input
{
    using Tekla.BIM.DirectManipulation.Services.Interaction;

    /// <summary>Drag settings kept apart from any handle, to be copied onto handles later.</summary>
    public partial class DragConfigurationGroup : DragConfiguration
    {
    }
}
