/*
 * Keeps a loop segment's vertices in step with a dimension manipulator while the user edits a
 * measure, and passes that progress on as drag events. The constructor subscribes to the
 * manipulator's two measure events and syncs the segment at once. Each ongoing change resyncs and
 * raises Ongoing. The final change resyncs, raises Ended and then LocationChanged, and
 * unsubscribes the session, so one session handles one completed measure edit.
 */
using System;

using Tekla.BIM;
using Tekla.BIM.DirectManipulation.Services.Manipulators;

namespace QuavoVan.Common.PolygonManipulation
{
    public class LoopSegmentDimensionDragSession :
        ILoopNodeDragSession, IDisposable
    {
        /// <summary>
        /// The segment is synced before any event fires, so its vertices already match the
        /// manipulator's segment when the session starts.
        /// </summary>
        public LoopSegmentDimensionDragSession(
            LoopSegment affectedSegment,
            DimensionManipulatorBase dimensionManipulator)
        {
            LoopSegment = affectedSegment;
            DimensionManipulator = dimensionManipulator;
            DimensionManipulator.MeasureChangeOngoing += OnMeasureChangeOngoing;
            DimensionManipulator.MeasureChanged += OnMeasureChanged;
            this.LoopSegment.UpdateSegmentVertices(dimensionManipulator.Segment);
        }

        public LoopSegment LoopSegment { get; private set; }

        public DimensionManipulatorBase DimensionManipulator { get; private set; }

        public event LoopNodeDragEventHandler Ongoing;
        public event LoopNodeDragEventHandler Ended;
        public event Action<LoopNode> LocationChanged;

        /// <summary>
        /// Only detaches the two handlers, and OnMeasureChanged calls it itself; a second call just
        /// removes handlers that are no longer attached, which C# events ignore.
        /// </summary>
        public void Dispose()
        {
            DimensionManipulator.MeasureChangeOngoing -= OnMeasureChangeOngoing;
            DimensionManipulator.MeasureChanged -= OnMeasureChanged;
        }

        private void OnMeasureChangeOngoing(DimensionManipulatorBase dimensionManipulator)
        {
            this.LoopSegment.UpdateSegmentVertices(dimensionManipulator.Segment);
            // Ongoing and Ended both get the same arguments: the segment as the node, with no
            // input modifiers.
            Ongoing.Raise(this, new LoopNodeDragEventArgs(LoopSegment, Tekla.BIM.DirectManipulation.Services.Toleration.InputModifiers.None, false));
        }

        private void OnMeasureChanged(DimensionManipulatorBase dimensionManipulator)
        {
            LoopSegment.UpdateSegmentVertices(dimensionManipulator.Segment);
            Ended.Raise(this, new LoopNodeDragEventArgs(LoopSegment, Tekla.BIM.DirectManipulation.Services.Toleration.InputModifiers.None, false));
            // Ended is raised before LocationChanged; the session then unsubscribes, so later
            // measure events from the manipulator no longer reach it.
            LocationChanged.Raise(this.LoopSegment);
            Dispose();
        }
    }
}
