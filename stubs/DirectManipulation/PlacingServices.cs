// Stand-in for the host program's direct-manipulation services (coordinate-system and dimension manipulators, their factory, advanced-graphic updates, meshes, measurement geometry, user notifications), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    /// <summary>One filled polygon drawn by a graphics context.</summary>
    public partial class DrawnMesh
    {
        public DrawnMesh(IList<Vector3> points, FaceType faceType) { Points = points.ToList(); FaceType = faceType; }

        public IList<Vector3> Points { get; }
        public FaceType FaceType { get; }

        public override string ToString() => $"mesh {string.Join(" ", Points)} ({FaceType})";
    }

    public partial interface IGraphicsContext
    {
        void DrawMesh(IList<Vector3> points, FaceType faceType, bool doubleSided);
    }

    public partial class GraphicsContext
    {
        public void DrawMesh(IList<Vector3> points, FaceType faceType, bool doubleSided) => drawn.Add(new DrawnMesh(points, faceType));
    }

    /// <summary>A value change of an advanced graphic redraws it, once at the end of an update block.</summary>
    public abstract partial class AdvancedGraphic
    {
        private int updateDepth;
        private bool updatePending;

        protected bool SetValueAndUpdateView<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            if (updateDepth > 0)
            {
                updatePending = true;
            }
            else
            {
                InvokeUpdateView();
            }

            return true;
        }

        public IDisposable BeginUpdate()
        {
            updateDepth++;
            return new UpdateBlock(() =>
            {
                if (--updateDepth == 0 && updatePending)
                {
                    updatePending = false;
                    InvokeUpdateView();
                }
            });
        }
    }

    internal sealed class UpdateBlock : IDisposable
    {
        private Action end;

        internal UpdateBlock(Action end) { this.end = end; }

        public void Dispose()
        {
            end?.Invoke();
            end = null;
        }
    }

    /// <summary>The geometry of a measurement: the measured segment and the normal of the plane it is shown in.</summary>
    public partial class MeasurementGraphicGeometry
    {
        public MeasurementGraphicGeometry(Segment3 segment, UnitVector3 normal) { Segment = segment; Normal = normal; }

        public Segment3 Segment { get; }
        public UnitVector3 Normal { get; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    public abstract partial class GeometricReference
    {
    }

    /// <summary>A segment that a measurement refers to, with the geometry it came from.</summary>
    public partial class SegmentReference : GeometricReference
    {
        public SegmentReference(Segment3 segment, GeometricReference[] references) { Segment = segment; References = references; }

        public Segment3 Segment { get; }
        public GeometricReference[] References { get; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Interaction
{
    public partial class Handle
    {
        /// <summary>A disabled handle stays in place: the user cannot drag it.</summary>
        public bool Enabled { get; set; } = true;
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public partial class ManipulatorManager
    {
        /// <summary>The attached manipulators and, in turn, those they attached.</summary>
        public IEnumerable<Manipulator> AllManipulators => manipulators.SelectMany(m => new[] { m }.Concat(m.Attached.AllManipulators));

        internal void Detach(Manipulator manipulator) => manipulators.Remove(manipulator);
    }

    public abstract partial class Manipulator
    {
        internal ManipulatorManager Attached => manipulatorManager;
    }

    public partial class AxisConfiguration
    {
        public bool DrawDistanceEnabled { get; set; } = true;
    }

    /// <summary>One axis of a coordinate-system manipulator: the handle that drags the system along it.</summary>
    public partial class CoordinateSystemAxis
    {
        public AxisConfiguration Configuration { get; } = new AxisConfiguration();

        public ISegmentHandle Handle { get; internal set; }
    }

    /// <summary>
    /// The host's coordinate-system manipulator: the origin handle drags the system freely, each axis handle
    /// along its axis. An interrupted drag puts the system back where the drag started.
    /// </summary>
    public partial class CoordinateSystemManipulator : Manipulator
    {
        private CoordinateSystem3 coordSys;
        private CoordinateSystem3 dragStartCoordSys;
        private double referenceLength;

        public CoordinateSystemManipulator(object parent, CoordinateSystem3 coordSys, double referenceLength)
            : base(parent)
        {
            this.coordSys = coordSys;
            this.referenceLength = referenceLength;
        }

        public event Action<CoordinateSystemManipulator> ChangeStarted;

        public event Action<CoordinateSystemManipulator> ChangeOngoing;

        public event Action<CoordinateSystemManipulator, bool> ChangeEnded;

        public IPointHandle Origin { get; private set; }

        public CoordinateSystemAxis AxisX { get; } = new CoordinateSystemAxis();
        public CoordinateSystemAxis AxisY { get; } = new CoordinateSystemAxis();
        public CoordinateSystemAxis AxisZ { get; } = new CoordinateSystemAxis();

        public CoordinateSystem3 CoordSys
        {
            get => coordSys;
            set
            {
                coordSys = value;
                InvokeUpdateView();
            }
        }

        public double ReferenceLength
        {
            get => referenceLength;
            set
            {
                referenceLength = value;
                InvokeUpdateView();
            }
        }

        protected override void OnInitialize()
        {
            Origin = HandleInteractor.CreatePointHandle(coordSys.Origin, HandleLocationType.Any, HandleTargetType.General, HandleCursorType.Movement);
            Subscribe(Origin);
            foreach (var (axis, direction) in Axes())
            {
                axis.Handle = HandleInteractor.CreateSegmentHandle(AxisSegment(direction), HandleLocationType.Segment, HandleTargetType.General, false, HandleCursorType.Movement);
                Subscribe(axis.Handle);
            }
        }

        protected override void UpdateView()
        {
            GraphicsContext.Clear();
            Origin.Location = coordSys.Origin;
            foreach (var (axis, direction) in Axes())
            {
                axis.Handle.Segment = AxisSegment(direction);
                axis.Handle.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(coordSys.Origin, direction));
                GraphicsContext.DrawLine(axis.Handle.Segment, CurveType.Linear);
            }
        }

        private IEnumerable<(CoordinateSystemAxis Axis, UnitVector3 Direction)> Axes() =>
            new[] { (AxisX, coordSys.UnitX), (AxisY, coordSys.UnitY), (AxisZ, coordSys.UnitZ) };

        private Segment3 AxisSegment(UnitVector3 direction) => new Segment3(coordSys.Origin, coordSys.Origin + direction * referenceLength);

        private void Subscribe(ITranslationHandle handle)
        {
            handle.Events.DragStarted += (sender, args) =>
            {
                dragStartCoordSys = coordSys;
                ChangeStarted?.Invoke(this);
            };
            handle.Events.DragOngoing += (sender, args) =>
            {
                CoordSys = dragStartCoordSys.SetOrigin(dragStartCoordSys.Origin + args.Translation);
                ChangeOngoing?.Invoke(this);
            };
            handle.Events.DragEnded += (sender, args) =>
            {
                if (args.Interrupted)
                {
                    CoordSys = dragStartCoordSys;
                }

                ChangeEnded?.Invoke(this, args.Interrupted);
            };
        }
    }

    public enum DimensionInputDirection { None, Normal, Opposite }

    /// <summary>
    /// The host's dimension: a measured segment between two point handles. Dragging the end handle, or typing a
    /// value into it (the new length from the start point), changes the measure.
    /// </summary>
    public abstract partial class DimensionManipulatorBase : Manipulator
    {
        private Segment3 segment;
        private UnitVector3 normal;
        private int updateDepth;

        protected DimensionManipulatorBase(object parent, Segment3 segment, UnitVector3 normal)
            : base(parent)
        {
            this.segment = segment;
            this.normal = normal;
        }

        public event Action<DimensionManipulatorBase> MeasureChangeOngoing;

        /// <summary>The manager that the factory attached the dimension to; a disposed dimension leaves it.</summary>
        internal ManipulatorManager Owner { get; set; }

        public event Action<DimensionManipulatorBase> MeasureChanged;

        public Handle StartPoint { get; private set; }

        public Handle EndPoint { get; private set; }

        public IDragConfiguration DragConfiguration => EndPoint.DragConfiguration;

        public DimensionInputDirection InputDirection { get; set; }

        public DimensionInputDirection VisibleInputDirection { get; set; }

        public Segment3 Segment
        {
            get => segment;
            set
            {
                segment = value;
                Refresh();
            }
        }

        public UnitVector3 Normal
        {
            get => normal;
            set
            {
                normal = value;
                Refresh();
            }
        }

        public IDisposable BeginUpdate()
        {
            updateDepth++;
            return new UpdateBlock(() =>
            {
                if (--updateDepth == 0)
                {
                    InvokeUpdateView();
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
            Owner?.Detach(this);
        }

        protected override void OnInitialize()
        {
            StartPoint = (Handle)HandleInteractor.CreatePointHandle(segment.NegativeEnd, HandleLocationType.Any, HandleTargetType.General, HandleCursorType.Movement);
            EndPoint = (Handle)HandleInteractor.CreatePointHandle(segment.PositiveEnd, HandleLocationType.Any, HandleTargetType.General, HandleCursorType.Movement);
            foreach (var handle in new[] { StartPoint, EndPoint })
            {
                handle.DragOngoing += (sender, args) => OnHandleMoved(handle, MeasureChangeOngoing);
                handle.DragEnded += (sender, args) => OnHandleMoved(handle, args.Interrupted ? null : MeasureChanged);
                handle.LocationChanged += (sender, args) => OnHandleMoved(handle, MeasureChanged);
            }
        }

        protected override void UpdateView()
        {
            GraphicsContext.Clear();
            GraphicsContext.DrawLine(segment, CurveType.Linear);
            StartPoint.Location = segment.NegativeEnd;
            EndPoint.Location = segment.PositiveEnd;
            EndPoint.DragConfiguration.NumericInput.OffsetDirection = segment.Direction;
            EndPoint.DragConfiguration.NumericInput.OffsetAbsoluteReference = segment.NegativeEnd;
            StartPoint.DragConfiguration.NumericInput.OffsetDirection = -segment.Direction;
            StartPoint.DragConfiguration.NumericInput.OffsetAbsoluteReference = segment.PositiveEnd;
        }

        private void OnHandleMoved(Handle handle, Action<DimensionManipulatorBase> measureEvent)
        {
            if (!handle.Enabled)
            {
                InvokeUpdateView();
                return;
            }

            segment = handle == StartPoint ? new Segment3(handle.Location, segment.PositiveEnd) : new Segment3(segment.NegativeEnd, handle.Location);
            measureEvent?.Invoke(this);
        }

        private void Refresh()
        {
            if (updateDepth == 0)
            {
                InvokeUpdateView();
            }
        }
    }

    public partial class DimensionManipulator : DimensionManipulatorBase
    {
        public DimensionManipulator(object parent, Segment3 segment, UnitVector3 normal)
            : base(parent, segment, normal)
        {
        }
    }

    public static partial class ManipulatorFactory
    {
        /// <summary>Creates a dimension and attaches it to the manager.</summary>
        public static DimensionManipulator CreateDimensionManipulator(IManipulatorService manager, object parent, Segment3 segment, UnitVector3 normal)
        {
            var dimension = new DimensionManipulator(parent, segment, normal) { Owner = manager as ManipulatorManager };
            manager.Attach(dimension);
            return dimension;
        }
    }

    /// <summary>The host's message line: it keeps the messages shown, newest last.</summary>
    public static partial class UserNotifications
    {
        private static readonly List<string> messages = new List<string>();

        public static IReadOnlyList<string> Messages => messages;

        public static void DisplayMessage(string message) => messages.Add(message);
    }
}
