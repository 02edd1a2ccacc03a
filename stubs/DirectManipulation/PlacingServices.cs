// Stand-in for the host program's direct-manipulation services (coordinate-system and dimension manipulators, their factory, meshes, measurement geometry, user notifications), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    public partial interface IGraphicsContext
    {
        void DrawMesh(IList<Vector3> points, FaceType faceType, bool doubleSided);
    }

    public partial class GraphicsContext
    {
        public void DrawMesh(IList<Vector3> points, FaceType faceType, bool doubleSided) => drawn.Add(new DrawnMesh(new Face3(points), faceType));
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

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public partial class ManipulatorManager
    {
        /// <summary>The attached manipulators and, in turn, those they attached.</summary>
        public IEnumerable<Manipulator> AllManipulators => manipulators.SelectMany(m => m.SelfAndDescendants);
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
    /// along its axis, and the user can turn it about its origin. An interrupted drag puts the system back where
    /// the drag started.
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

        /// <summary>The user turns the system about its origin by the angle around the axis, and releases it.</summary>
        public void Turn(Angle angle, UnitVector3 axis)
        {
            ChangeStarted?.Invoke(this);
            UnitVector3 Turned(Vector3 direction) => direction.Rotate(angle, axis).GetNormalized();
            CoordSys = new CoordinateSystem3(coordSys.Origin, Turned(coordSys.UnitX), Turned(coordSys.UnitY), Turned(coordSys.UnitZ));
            ChangeOngoing?.Invoke(this);
            ChangeEnded?.Invoke(this, false);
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

    public partial class DimensionPoint
    {
        /// <summary>A disabled end stays in place: the user cannot drag it, and a typed measure moves the other end.</summary>
        public bool Enabled { get; set; } = true;
    }

    public abstract partial class DimensionManipulatorBase
    {
        private DimensionPoint startPoint;

        public DimensionPoint StartPoint => startPoint ?? (startPoint = new DimensionPoint(() => Segment.NegativeEnd, start => Segment = new Segment3(start, Segment.PositiveEnd)));

        private bool StartFixed => startPoint != null && !startPoint.Enabled;

        /// <summary>The user moved an end handle to the location: the measure changes (unless that end is disabled).</summary>
        internal void OnEndDragged(bool start, Vector3 location, bool ended)
        {
            if (start && StartFixed)
            {
                InvokeUpdateView();
                return;
            }

            segment = start ? new Segment3(location, segment.PositiveEnd) : new Segment3(segment.NegativeEnd, location);
            (ended ? MeasureChanged : MeasureChangeOngoing)?.Invoke(this);
        }
    }

    /// <summary>
    /// The host's dimension created by the factory: a point handle at each end. Dragging one changes the measure;
    /// an interrupted drag leaves it.
    /// </summary>
    public partial class DimensionManipulator : DimensionManipulatorBase
    {
        private UnitVector3 normal;
        private Handle startHandle;
        private Handle endHandle;

        public DimensionManipulator(object parent, Segment3 segment, UnitVector3 normal)
            : base(parent, segment)
        {
            this.normal = normal;
        }

        public IDragConfiguration DragConfiguration => endHandle.DragConfiguration;

        public DimensionInputDirection VisibleInputDirection { get; set; }

        public UnitVector3 Normal
        {
            get => normal;
            set => SetValueAndUpdateView(ref normal, value);
        }

        protected override void OnInitialize()
        {
            startHandle = (Handle)HandleInteractor.CreatePointHandle(Segment.NegativeEnd, HandleLocationType.Any, HandleTargetType.General, HandleCursorType.Movement);
            endHandle = (Handle)HandleInteractor.CreatePointHandle(Segment.PositiveEnd, HandleLocationType.Any, HandleTargetType.General, HandleCursorType.Movement);
            MeasureChangeOngoing += sender => PlaceHandles();
            foreach (var handle in new[] { startHandle, endHandle })
            {
                handle.DragOngoing += (sender, args) => OnEndDragged(handle == startHandle, handle.Location, false);
                handle.DragEnded += (sender, args) =>
                {
                    if (args.Interrupted) InvokeUpdateView();
                    else OnEndDragged(handle == startHandle, handle.Location, true);
                };
            }
        }

        protected override void UpdateView()
        {
            GraphicsContext.Clear();
            GraphicsContext.DrawLine(Segment, CurveType.Linear);
            PlaceHandles();
        }

        private void PlaceHandles()
        {
            startHandle.Location = Segment.NegativeEnd;
            endHandle.Location = Segment.PositiveEnd;
        }
    }

    public static partial class ManipulatorFactory
    {
        /// <summary>Creates a dimension and attaches it to the manager.</summary>
        public static DimensionManipulator CreateDimensionManipulator(IManipulatorService manager, object parent, Segment3 segment, UnitVector3 normal)
        {
            var dimension = new DimensionManipulator(parent, segment, normal);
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
