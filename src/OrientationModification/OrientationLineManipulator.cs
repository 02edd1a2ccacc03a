/*
 * Lets the user edit a model object's orientation line by direct manipulation. The line is shown
 * as two point handles, a segment handle between them, and an arrow from start toward end. During
 * a drag the three handles are kept in step and the arrow is redrawn. When the drag ends, the
 * handle locations are written into the given LineSegment, Modify is called on the model object,
 * and the model is committed. Numeric input on the segment handle turns the line to a typed
 * direction while keeping its start and length. Refresh swaps in a new line and rebuilds the
 * handles and the arrow.
 */
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Model = Tekla.Structures.Model;

namespace QuavoVan.Common.OrientationModification
{
    public class OrientationLineManipulator : Manipulator
    {
        /// <summary>
        /// Passed unchanged as the last argument of every arrow graphic drawn.
        /// </summary>
        private readonly double maximumArrowSize;
        /// <summary>
        /// Mutated in place by the drag-end and numeric-input handlers and replaced by Refresh. A
        /// null line means no handles and no arrow.
        /// </summary>
        private LineSegment orientationLine;
        private readonly ModelObject modelObject;
        /// <summary>
        /// The three handle fields are null whenever the line is null. DrawArrow checks the two
        /// point handles for that case.
        /// </summary>
        private IPointHandle startHandle;
        private IPointHandle endHandle;
        private ISegmentHandle lineHandle;

        public OrientationLineManipulator(ModelObject modelObject, LineSegment orientationLine, double maximumArrowSize)
        : base(null)
        {
            this.modelObject = modelObject;
            this.orientationLine = orientationLine;
            this.maximumArrowSize = maximumArrowSize;
        }

        public void Refresh(LineSegment orientationLine)
        {
            this.orientationLine = orientationLine;
            // Existing handles and graphics are cleared first, so handles for the old line are not
            // left next to the new ones.
            this.HandleInteractor.Clear();
            this.GraphicsContext.Clear();
            CreateHandles();
            DrawArrow();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Handles are created before the arrow is drawn, because DrawArrow reads their
            // locations.
            CreateHandles();
            DrawArrow();
        }

        private void CreateHandles()
        {
            // With no line, the handle fields are cleared and no event handlers are attached.
            if (this.orientationLine == null)
            {
                this.startHandle = null;
                this.endHandle = null;
                this.lineHandle = null;
                return;
            }

            var startVector = orientationLine.StartPoint.ToVector3();
            var endVector = orientationLine.EndPoint.ToVector3();

            startHandle = this.HandleInteractor.CreatePointHandle(startVector, HandleLocationType.OnPlane, HandleTargetType.AllowUpdate, HandleCursorType.Dot);
            startHandle.Events.DragOngoing += Events_DragOngoing;
            startHandle.Events.DragEnded += Events_DragEnded;

            endHandle = this.HandleInteractor.CreatePointHandle(endVector, HandleLocationType.OnPlane, HandleTargetType.AllowUpdate, HandleCursorType.Dot);
            endHandle.Events.DragOngoing += Events_DragOngoing;
            endHandle.Events.DragEnded += Events_DragEnded;

            // The segment spans the same two points as the end handles, so dragging it moves both
            // ends together. Only this handle accepts numeric input.
            lineHandle = this.HandleInteractor.CreateSegmentHandle(new Segment3(startVector, endVector), HandleLocationType.InMiddle, HandleTargetType.AllowUpdate, false, HandleCursorType.Dot);
            lineHandle.Events.DragOngoing += Events_DragOngoing;
            lineHandle.Events.DragEnded += Events_DragEnded;
            lineHandle.DragConfiguration.NumericInput.Enabled = true;
            lineHandle.Events.NumericInputReceived += Events_NumericInputReceived;

            TolerationBehaviors.SetFreeTolerationWithOrthoReferences(lineHandle);
        }

        private bool Events_NumericInputReceived(IHandle sender, NumericInputCompletedEventArgs eventArgs)
        {
            // Input that yields no direction changes nothing, but the event is still reported as
            // handled by returning true.
            if (ExtractDirection(eventArgs, out UnitVector3 direction))
            {
                var orientLineLength = orientationLine.Length();
                // The start point and length are kept and the end is turned toward the direction.
                // For example, a line from (0,0,0) to (3,4,0) has length 5, so X input moves the
                // end to (5,0,0).
                orientationLine.Point2 = orientationLine.Point1 + (orientLineLength * direction.ToVector());

                modelObject.Modify();
                // Each accepted numeric input is committed at once, under the same command id as a
                // finished drag.
                new Model.Model().CommitChanges("TsCommand:Common.DirectModification");
            }

            return true;
        }

        /// <summary>
        /// Checks in order: a canceled input gives false; typed coordinates that can be normalized
        /// win; otherwise an X, Y or Z axis prefix gives that unit axis; anything else gives false.
        /// On the false paths UnitX only fills the out parameter.
        /// </summary>
        private static bool ExtractDirection(NumericInputCompletedEventArgs eventArgs, out UnitVector3 direction)
        {
            if (eventArgs.Canceled)
            {
                direction = UnitVector3.UnitX;
                return false;
            }

            if (eventArgs.Coordinates.TryGetNormalized(out direction))
            {
                return true;
            }

            if (eventArgs.AxisPrefix == NumericAxisPrefix.X)
            {
                direction = UnitVector3.UnitX;
                return true;
            }

            if (eventArgs.AxisPrefix == NumericAxisPrefix.Y)
            {
                direction = UnitVector3.UnitY;
                return true;
            }

            if (eventArgs.AxisPrefix == NumericAxisPrefix.Z)
            {
                direction = UnitVector3.UnitZ;
                return true;
            }

            direction = UnitVector3.UnitX;
            return false;
        }

        private void DrawArrow()
        {
            this.GraphicsContext.Clear();
            if (startHandle == null || endHandle == null)
            {
                return;
            }

            var start = startHandle.Location;

            // Coincident handles give a zero vector that cannot be normalized. Then no arrow is
            // drawn, since the graphics were already cleared above.
            if ((endHandle.Location - start).TryGetNormalized(out UnitVector3 arrowDirection))
            {
                this.GraphicsContext.Draw(
                    new ViewDependentArrowGraphic(start, arrowDirection, 12, 300, this.maximumArrowSize));
            }
        }

        /// <summary>
        /// The model is changed and committed only when a drag ends, not on every drag step. An
        /// interrupted drag commits nothing and puts the handles and the arrow back from the line.
        /// </summary>
        private void Events_DragEnded(ITranslationHandle sender, HandleDragEndedEventArgs eventArgs)
        {
            if (eventArgs.Interrupted)
            {
                Refresh(orientationLine);
                return;
            }

            // Both handles are read even if only one moved, because the drag handler keeps all
            // three handles in step.
            orientationLine.Point1 = startHandle.Location.ToPoint();
            orientationLine.Point2 = endHandle.Location.ToPoint();

            this.modelObject.Modify();
            new Model.Model().CommitChanges("TsCommand:Common.DirectModification");
        }

        private void Events_DragOngoing(ITranslationHandle sender, HandleDragEventArgs eventArgs)
        {
            // A segment drag moves both end handles. An end-handle drag moves the matching end of
            // the segment, so the next segment drag starts from the current ends.
            if (sender == this.lineHandle)
            {
                this.startHandle.Location = lineHandle.StartPoint;
                this.endHandle.Location = lineHandle.EndPoint;
            }
            else if (sender == this.startHandle)
            {
                lineHandle.StartPoint = startHandle.Location;
            }
            else if (sender == this.endHandle)
            {
                lineHandle.EndPoint = endHandle.Location;
            }

            // The arrow follows every drag step, while the model stays unchanged until the drag
            // ends.
            DrawArrow();
        }
    }
}
