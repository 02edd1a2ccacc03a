// Stand-in for the host program's direct-manipulation services (segment dimensions in a plane, their visible axes and configuration), written from the calls in src/.
using System;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    /// <summary>Which measures a dimension shows: the distance itself, its projections on the planes, or the total.</summary>
    [Flags]
    public enum DimensionOrientationTypes
    {
        None = 0,
        Distance = 1 << 0,
        XY = 1 << 1,
        XZ = 1 << 2,
        YZ = 1 << 3,
        Total = 1 << 4,
        All = XY | XZ | YZ,
    }

    public partial class DimensionConfiguration
    {
        public SnapStepType SnapStep { get; set; }
    }

    /// <summary>An end of a dimension; moving it changes the dimension's segment.</summary>
    public partial class DimensionPoint
    {
        private readonly Func<Vector3> get;
        private readonly Action<Vector3> set;

        internal DimensionPoint(Func<Vector3> get, Action<Vector3> set)
        {
            this.get = get;
            this.set = set;
        }

        public Vector3 Location
        {
            get => get();
            set => set(value);
        }
    }

    public abstract partial class DimensionManipulatorBase
    {
        public DimensionConfiguration Configuration { get; } = new DimensionConfiguration();

        /// <summary>True while the user is changing the measure.</summary>
        public bool Changing { get; private set; }

        public DimensionPoint EndPoint => new DimensionPoint(() => Segment.PositiveEnd, end => Segment = new Segment3(Segment.NegativeEnd, end));
    }

    /// <summary>The dimension of a segment, drawn in the plane with the given normal.</summary>
    public partial class SegmentDimensionManipulator : DimensionManipulatorBase
    {
        private UnitVector3 normal;
        private DimensionOrientationTypes visibleAxes;

        public SegmentDimensionManipulator(object parent, Segment3 segment, UnitVector3 normal, DimensionOrientationTypes visibleAxes = DimensionOrientationTypes.Distance)
            : base(parent, segment)
        {
            this.normal = normal;
            this.visibleAxes = visibleAxes;
        }

        public UnitVector3 Normal
        {
            get => normal;
            set => SetValueAndUpdateView(ref normal, value);
        }

        public DimensionOrientationTypes VisibleAxes
        {
            get => visibleAxes;
            set => SetValueAndUpdateView(ref visibleAxes, value);
        }

        public override string ToString() => $"dimension {Segment} = {Segment.Length():0.###} ({VisibleAxes})";

        protected override void UpdateView()
        {
            GraphicsContext.Clear();
            if (VisibleAxes != DimensionOrientationTypes.None)
            {
                GraphicsContext.DrawLine(Segment, CurveType.Normal);
            }
        }
    }
}
