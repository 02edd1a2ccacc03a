/*
 * Wraps one segment as a draggable handle with an optional linear dimension. OnInitialize builds
 * the handle from StartPoint and EndPoint and tags it with the handle number. It copies settings
 * from DragConfiguration and forwards the handle's drag and location events to this class's own
 * events. UpdateView pushes the points and drag settings back to the handle, then calls
 * UpdateDimension, which is also the switcher's callback; it creates, moves or disposes the
 * dimension depending on whether dimensions are enabled. UpdateView uses the handle, so
 * OnInitialize must have run first.
 */
using System;
using Tekla.BIM;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Input;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Interaction.HandlesCategory;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using QuavoVan.Common.PolygonManipulation;

namespace QuavoVan.Common.ProfileEditing
{
	public class RectangleSegment : Manipulator
	{
		#region Events Drag

		/// <summary>
		/// Triggered when drag operation is ongoing.
		/// </summary>
		public event Action<IHandle, HandleDragEventArgs> DragOngoing;

		/// <summary>
		/// Triggered when drag operation has ended.
		/// </summary>
		public event Action<IHandle, HandleDragEndedEventArgs> DragEnded;

		/// <summary>
		/// Triggered when handle location has changed.
		/// </summary>
		public event Action<IHandle, HandleLocationChangedEventArgs> LocationChanged;

		#endregion

		#region Events Dimension

		/// <summary>
		/// Triggered when the measure is changing during drag.
		/// </summary>
		public event Action<DimensionManipulatorBase> DimensionChangeOngoing;

		/// <summary>
		/// Triggered when the measure has changed.
		/// </summary>
		public event Action<DimensionManipulatorBase> DimensionChanged;

		#endregion

		#region Fields

		/// <summary>
		/// Copied to the handle's Tag and from there to the dimension's Tag, so both carry the same
		/// number.
		/// </summary>
		private readonly int handleNumber;
		/// <summary>
		/// Constructed with UpdateDimension as its callback and fed the handle's highlight and
		/// selection states.
		/// </summary>
		private readonly DimensionsVisualizationSwitcher visibleDimensionsSwitcher;

		private ISegmentHandle segmentHandle;
		/// <summary>
		/// Null while dimensions are disabled; UpdateDimension creates it on demand and disposes it
		/// again when they are switched off.
		/// </summary>
		private LinearDimensionManipulator dimensionManipulator = null;
		private Vector3 startPoint;
		private Vector3 endPoint;
		/// <summary>
		/// Serves twice: as the handle's snapping toleration, and through its Direction as the
		/// dimension's projection direction.
		/// </summary>
		private Line3 tolerationLine;

		#endregion

		#region Constructors
		/// <summary>
		/// The segment's negative end becomes StartPoint and its positive end becomes EndPoint; the
		/// handle itself is created later, in OnInitialize.
		/// </summary>
		public RectangleSegment(object parent, Segment3 segment, Line3 tolerationLine, int handleNumber)
			: base(parent)
		{
			StartPoint = segment.NegativeEnd;
			EndPoint = segment.PositiveEnd;
			TolerationLine = tolerationLine;
			this.handleNumber = handleNumber;

			// A fresh group that callers may adjust; its values are copied to the handle in
			// OnInitialize and again on every UpdateView.
			DragConfiguration = new DragConfigurationGroup();
			visibleDimensionsSwitcher = new DimensionsVisualizationSwitcher(UpdateDimension);
		}

		#endregion

		#region Properties

		public Vector3 StartPoint
		{
			get => startPoint;
			set => SetValueAndUpdateView(ref startPoint, value);
		}

		public Vector3 EndPoint
		{
			get => endPoint;
			set => SetValueAndUpdateView(ref endPoint, value);
		}

		public IDragConfiguration DragConfiguration { get; set; }

		public Line3 TolerationLine
		{
			get => tolerationLine;
			set => SetValueAndUpdateView(ref tolerationLine, value);
		}

		#endregion

		#region Methods
		/// <summary>
		/// DragConfiguration is a plain property whose setter triggers no redraw, so callers use
		/// this to push changed settings to the handle.
		/// </summary>
		public void ForceUpdate() => UpdateView();

		protected override void OnInitialize()
		{

			var segment = new Segment3(StartPoint, EndPoint);
			segmentHandle = HandleInteractor.CreateSegmentHandle(segment, HandleLocationType.MassPoint, HandleTargetType.Vertex, TolerationLine, false, HandleCursorType.ResizeWE);
			segmentHandle.Tag = handleNumber;

			var handleEvents = segmentHandle.Events;
			handleEvents.DragOngoing += OnSegmentHandleDragOngoing;
			handleEvents.DragEnded += OnSegmentHandleDragEnded;
			handleEvents.LocationChanged += OnSegmentHandleLocationChanged;

			// Highlight and selection changes are passed to the switcher, which was given
			// UpdateDimension as its callback.
			handleEvents.HighlightChanged += (sender, args) =>
			{
				visibleDimensionsSwitcher.OnHighlightChanged(args.State);
			};
			handleEvents.SelectedChanged += (sender, args) =>
			{
				visibleDimensionsSwitcher.OnSelectionChanged(args.State);
			};

			// These two settings are copied only here, so changing them in DragConfiguration
			// afterwards does not reach the handle; the other settings are refreshed by
			// UpdateDragConfiguration.
			segmentHandle.DragConfiguration.DrawTolerationBehavior = DragConfiguration.DrawTolerationBehavior;
			segmentHandle.DragConfiguration.NumericInput.Enabled = DragConfiguration.NumericInput.Enabled;

			UpdateDragConfiguration();
		}

		/// <summary>
		/// Depends on segmentHandle, which is null until OnInitialize has created it.
		/// </summary>
		protected override void UpdateView()
		{
			segmentHandle.StartPoint = StartPoint;
			segmentHandle.EndPoint = EndPoint;
			UpdateDragConfiguration();

			UpdateDimension();
		}

		private void OnSegmentHandleDragOngoing(IHandle sender, HandleDragEventArgs e)
		{
			DragOngoing.Raise(sender, e);
		}

		private void OnSegmentHandleDragEnded(IHandle sender, HandleDragEndedEventArgs e)
		{
			DragEnded.Raise(sender, e);
		}


		private void OnSegmentHandleLocationChanged(IHandle sender, HandleLocationChangedEventArgs e)
		{
			LocationChanged.Raise(sender, e);
		}

		private void OnMeasureChangeOngoing(DimensionManipulatorBase measure)
		{
			DimensionChangeOngoing.Raise(measure);
		}

		private void OnMeasureChanged(DimensionManipulatorBase measure)
		{
			DimensionChanged.Raise(measure);
		}

		private void UpdateDragConfiguration()
		{
			segmentHandle.DragConfiguration.NumericInput.OffsetDirection = DragConfiguration.NumericInput.OffsetDirection;
			segmentHandle.DragConfiguration.NumericInput.OffsetAbsoluteReference = DragConfiguration.NumericInput.OffsetAbsoluteReference;

			// Re-applied on every update so that a new TolerationLine also changes the handle's
			// snapping.
			segmentHandle.DragConfiguration.Snapping.SetTolerationBehavior(TolerationLine);
			segmentHandle.DragConfiguration.Snapping.Limiter = DragConfiguration.Snapping.Limiter;
		}

		private void UpdateDimension()
		{
			// For example, with dimensions enabled, a first call creates the dimension and later
			// calls only move it; a call after disabling disposes it and sets the field back to
			// null.
			if (visibleDimensionsSwitcher.EnableDimensions)
			{
				if (dimensionManipulator == null)
				{
					// Measures StartPoint to EndPoint projected along the toleration line's
					// direction and takes the handle's Tag.
					dimensionManipulator = ManipulatorFactory.CreateLinearDimensionManipulator(ManipulatorManager, Parent, StartPoint, EndPoint, tolerationLine.Direction);
					dimensionManipulator.InputDirection = DimensionInputDirection.Positive;
					dimensionManipulator.Tag = segmentHandle.Tag;

					dimensionManipulator.MeasureChanged += OnMeasureChanged;
					dimensionManipulator.MeasureChangeOngoing += OnMeasureChangeOngoing;
				}
				else
				{
					// Moving the existing dimension instead of recreating it keeps its event
					// subscriptions intact.
					dimensionManipulator.Segment = new Segment3(StartPoint, EndPoint);
					dimensionManipulator.ProjectionDirection = tolerationLine.Direction;
				}
			}
			else
			{
				if (dimensionManipulator != null)
				{

					// Handlers are removed before Dispose, so the discarded dimension can no
					// longer raise DimensionChanged or DimensionChangeOngoing through this
					// segment.
					dimensionManipulator.MeasureChanged -= OnMeasureChanged;
					dimensionManipulator.MeasureChangeOngoing -= OnMeasureChangeOngoing;
					dimensionManipulator.Dispose();
					dimensionManipulator = null;
				}
			}
		}
		#endregion
	}
}
