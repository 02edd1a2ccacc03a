/*
 * Represents one polygon edge that sits between two vertex nodes in a loop. Its geometry is read
 * from, and written through to, the previous and next vertices. On each view update it creates,
 * refreshes or disposes up to three interactive pieces, depending on configuration flags and on
 * whether the edge has zero length: a segment handle, an insertion handle and a dimension
 * manipulator. Dragging the insertion handle gives it to the polygon as a new vertex. Editing the
 * dimension starts a drag session, moves both vertices and then raises DimensionChanged.
 */
namespace QuavoVan.Common.PolygonManipulation
{
   using System;
   using System.Diagnostics;

   using Tekla.BIM.DirectManipulation.Services.Interaction;
   using Tekla.BIM.DirectManipulation.Services.Manipulators;
   using Tekla.BIM.DirectManipulation.Services.Toleration;
   using Tekla.BIM.Geometry;
   using Tekla.Common.Geometry;

   [DebuggerDisplay("Segment = {" + nameof(Segment) + "}")]
   public class LoopSegment : LoopNode
   {
      /// <summary>
      /// Created lazily in UpdateSegmentHandle, and only while the polygon's
      /// CreateComplexSegmentHandle is false; null otherwise, which every member guards against.
      /// </summary>
      private ISegmentHandle segmentHandle;
      /// <summary>
      /// Exists only while the InsertionPoint handle type is enabled; ownership passes to the
      /// polygon when the user starts dragging it.
      /// </summary>
      private IPointHandle midPointHandle;
      /// <summary>
      /// Exists only while dimensions are visible and the edge has nonzero length; event
      /// subscriptions are always removed before it is disposed.
      /// </summary>
      private SegmentDimensionManipulator segmentDimensionManipulator;

      public LoopSegment(LoopNodeCollection owningPolygon, ILoopNodeConfiguration configuration)
         : base(owningPolygon, configuration)
      {
         // Nothing to do here
      }

      /// <summary>
      /// Raised after a dimension edit has moved both vertices, with this segment as both sender
      /// and argument.
      /// </summary>
      public event EventHandler<LoopSegment> DimensionChanged;

      public Segment3 Segment
      {
         // Builds a new value on every read, so changing the returned segment does not move the
         // vertices; the setter writes NegativeEnd to the previous vertex and PositiveEnd to the
         // next.
         get => new Segment3(this.StartPoint, this.EndPoint);
         set
         {
            this.StartPoint = value.NegativeEnd;
            this.EndPoint = value.PositiveEnd;
         }
      }

      /// <summary>
      /// Uses the vertices' original locations, so it describes the edge as it was before any
      /// edits.
      /// </summary>
      public Segment3 OriginalSegment => new Segment3(((LoopVertex)this.Previous).Point.OriginalLocation, ((LoopVertex)this.Next).Point.OriginalLocation);

      public Vector3 StartPoint
      {
         // Previous and Next must be LoopVertex nodes, otherwise the cast throws
         // InvalidCastException.
         get => ((LoopVertex)this.Previous).Location;
         set => ((LoopVertex)this.Previous).Location = value;
      }

      public Vector3 EndPoint
      {
         get => ((LoopVertex)this.Next).Location;
         set => ((LoopVertex)this.Next).Location = value;
      }

      /// <summary>
      /// The edge has no state of its own to modify, so it counts as modified when either
      /// neighbouring vertex is.
      /// </summary>
      public override Boolean IsModified
         => this.Previous.IsModified || this.Next.IsModified;

      /// <summary>
      /// A handle that has not been created counts as not selected.
      /// </summary>
      public override Boolean Selected => (this.segmentHandle?.Selected ?? false) || (this.midPointHandle?.Selected ?? false);

      public override Boolean Invalid
      {
         // Without a segment handle this reads false, and assignments are silently dropped.
         get => this.segmentHandle?.Invalid ?? false;
         set
         {
            if (this.segmentHandle != null)
            {
               this.segmentHandle.Invalid = value;
            }
         }
      }

      public Int32 Priority
      {
         // Reports 2000 until the segment handle exists; writes before that are lost.
         get => this.segmentHandle?.Priority ?? 2000;
         set
         {
            if (this.segmentHandle != null)
            {
               this.segmentHandle.Priority = value;
            }
         }
      }

      /// <summary>
      /// Depends only on the Segment flag, not on whether the edge currently has nonzero length.
      /// </summary>
      public override Boolean Visible => this.Configuration.EnabledHandleTypes.HasFlag(LoopNodeTypes.Segment);

      /// <summary>
      /// Dimensions appear when this edge or either neighbouring vertex requests them.
      /// </summary>
      public override Boolean VisibleDimensions => base.VisibleDimensions || this.Next.VisibleDimensions || this.Previous.VisibleDimensions;

      public Boolean IsMidPointSelected => this.midPointHandle?.Selected == true;

      public void RequestDelete()
      {
         // Reports the segment handle as the source, with no event arguments.
         this.OnDeleteRequested(this.segmentHandle, null);
      }

      public void ToggleDimension(Boolean isEnabled)
      {
         // The switch change is applied at once, so the manipulator is created or removed in the
         // same call.
         this.VisibleDimensionsSwitcher.ToggleDimension(isEnabled);

         this.UpdateDimensions();
      }

      public void UpdateDimensions()
      {
         if (!this.VisibleDimensions)
         {
            if (this.segmentDimensionManipulator != null)
            {
               this.segmentDimensionManipulator.MeasureChangeOngoing -= this.OnMeasureChangeStarted;
               this.segmentDimensionManipulator.MeasureChanged -= this.OnSegmentManipulatorMeasureChanged;
               this.segmentDimensionManipulator.Dispose();
               this.segmentDimensionManipulator = null;
            }

            return;
         }

         if (this.segmentDimensionManipulator == null)
         {
            // The manipulator takes its snap step from the drag configuration, so dimension edits
            // snap the same way as dragging.
            this.segmentDimensionManipulator = new SegmentDimensionManipulator(this.Parent, this.Segment, this.Polygon.Plane.Normal, this.Configuration.DimensionsConfiguration.VisibleAxes)
            {
               Configuration =
               {
                  SnapStep = this.Configuration.DragConfiguration.SnapStep
               }
            };

            this.segmentDimensionManipulator.MeasureChangeOngoing += this.OnMeasureChangeStarted;
            this.segmentDimensionManipulator.MeasureChanged += this.OnSegmentManipulatorMeasureChanged;

            this.segmentDimensionManipulator.InputDirection = this.Configuration.DimensionsConfiguration.InputDirection;

            this.ManipulatorManager.Attach(this.segmentDimensionManipulator);
         }

         // Runs on every call, including just after creation, so normal, segment and axes always
         // match the current vertices.
         using (this.segmentDimensionManipulator.BeginUpdate())
         {
            this.segmentDimensionManipulator.Normal = this.Polygon.Plane.Normal;
            this.segmentDimensionManipulator.Segment = this.Segment;
            this.segmentDimensionManipulator.VisibleAxes = this.Configuration.DimensionsConfiguration.VisibleAxes;
         }
      }

      public void UpdateInputHandle()
      {
         // Turning off InsertionPoint removes and disposes any existing handle.
         if (!this.Configuration.EnabledHandleTypes.HasFlag(LoopNodeTypes.InsertionPoint))
         {
            if (this.midPointHandle != null)
            {
               this.DetachHandle(this.midPointHandle);

               this.midPointHandle.Dispose();
               this.midPointHandle = null;
            }

            return;
         }

         if (this.midPointHandle == null)
         {
            this.midPointHandle = this.HandleInteractor.CreatePointHandle(this.Segment.Origin, HandleLocationType.Extra);
            this.midPointHandle.Tag = this;

            this.AttachHandle(this.midPointHandle);
         }

         // Re-placed at the segment's Origin on each update, so it follows vertex moves.
         this.midPointHandle.Location = this.Segment.Origin;
         this.midPointHandle.Visible = true;
      }

      public override void UpdateTolerationBehavior()
      {
         if (this.segmentHandle != null)
         {
            this.Configuration.DragConfiguration.ApplyOn(this.segmentHandle, this.Polygon);
         }

         if (this.midPointHandle != null)
         {
            this.Configuration.DragConfiguration.ApplyOn(this.midPointHandle, this.Polygon);
         }
      }

      public void SetHandleSelected(Boolean invokeContextualTools = true)
      {
         // The non-short-circuit & means SetSelected always runs; contextual tools open only when
         // it returns true and invokeContextualTools is true.
         if (this.HandleInteractor.SetSelected(this.segmentHandle, true) & invokeContextualTools)
         {
            this.HandleInteractor.SetContextualTools(this.segmentHandle, true);
         }
      }

      public void SetHandleSelection(Boolean selected)
      {
         this.HandleInteractor.SetSelected(this.segmentHandle, selected);
      }

      internal void SetSnappable(Boolean snappable)
      {
         if (this.segmentHandle != null)
         {
            this.segmentHandle.Snappable = snappable;
         }
      }

      protected override void OnDragStarted(ITranslationHandle draggedHandle, HandleDragEventArgs eventArgs)
      {
         // A drag on any handle other than the insertion handle goes through the base drag logic.
         if (draggedHandle != this.midPointHandle)
         {
            base.OnDragStarted(draggedHandle, eventArgs);

            this.UpdateTolerationBehavior();
         }
         else
         {
            // The insertion handle is detached and inserted after the previous vertex. Nulling the
            // field lets the next UpdateInputHandle create a fresh one. Dimension visibility state
            // is reset for the split edge.
            this.DetachHandle(this.midPointHandle);
            this.Polygon.AddAfter((LoopVertex)this.Previous, this.midPointHandle);
            this.midPointHandle = null;

            this.VisibleDimensionsSwitcher.ResetState();
         }
      }

      protected override void UpdateView()
      {
         // A zero-length edge hides both handles. A manipulator that is in the middle of a change
         // is kept, so the ongoing edit is not torn down.
         if (this.StartPoint.Equivalent(this.EndPoint))
         {
            if (this.segmentHandle != null)
            {
               this.segmentHandle.Visible = false;
            }

            if (this.midPointHandle != null)
            {
               this.midPointHandle.Visible = false;
            }

            if (this.segmentDimensionManipulator != null && !this.segmentDimensionManipulator.Changing)
            {
               this.segmentDimensionManipulator.MeasureChangeOngoing -= this.OnMeasureChangeStarted;
               this.segmentDimensionManipulator.MeasureChanged -= this.OnSegmentManipulatorMeasureChanged;
               this.segmentDimensionManipulator.Dispose();
               this.segmentDimensionManipulator = null;
            }
         }
         else
         {
            this.UpdateSegmentHandle();

            this.UpdateInputHandle();

            this.UpdateDimensions();
         }
      }

      private void UpdateSegmentHandle()
      {
         // When CreateComplexSegmentHandle is true this method leaves any existing handle
         // untouched.
         if (!this.Polygon.CreateComplexSegmentHandle)
         {
            if (!this.Visible)
            {
               if (this.segmentHandle != null)
               {
                  this.DetachHandle(this.segmentHandle);

                  this.segmentHandle.Dispose();
                  this.segmentHandle = null;
               }

               return;
            }

            if (this.segmentHandle == null)
            {
               // The handle is attached before its appearance and toleration are applied, and
               // toleration is applied only on creation here.
               this.segmentHandle = this.HandleInteractor.CreateSegmentHandle(new Segment3(((LoopVertex)this.Previous).Location, ((LoopVertex)this.Next).Location), HandleLocationType.Segment);
               this.segmentHandle.Type.Color = this.Polygon.HandleColor;

               this.AttachHandle(this.segmentHandle);

               this.segmentHandle.Type.Appearance = this.Configuration.HandleAppearance;
               this.UpdateTolerationBehavior();
            }

            this.segmentHandle.StartPoint = ((LoopVertex)this.Previous).Location;
            this.segmentHandle.EndPoint = ((LoopVertex)this.Next).Location;

            this.segmentHandle.Visible = true;
         }
      }

      private void OnMeasureChangeStarted(DimensionManipulatorBase dimensionManipulator)
      {
         // Unsubscribing ensures a single drag session per edit; the Ended handler subscribes
         // again for the next edit.
         dimensionManipulator.MeasureChangeOngoing -= this.OnMeasureChangeStarted;

         var session = new LoopSegmentDimensionDragSession(this, dimensionManipulator);
         session.Ended += delegate
         {
            this.segmentDimensionManipulator.MeasureChangeOngoing += this.OnMeasureChangeStarted;
         };

         this.OnDragStarted(session, InputModifiers.None);
      }

      private void OnSegmentManipulatorMeasureChanged(DimensionManipulatorBase dimensionManipulator)
      {
         // Both vertices are moved to the manipulator's new segment before listeners are notified,
         // so handlers see the updated geometry.
         LoopNodeExtensions.UpdateSegmentVertices(this, dimensionManipulator.Segment);

         this.DimensionChanged?.Invoke(this, this);
      }
   }
}
