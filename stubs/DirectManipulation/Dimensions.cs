// Stand-in for the host program's direct-manipulation services (dimension manipulators), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    /// <summary>Which end of a dimension a typed measure moves.</summary>
    public enum DimensionInputDirection { None, Normal, Positive }

    /// <summary>
    /// A dimension that measures a segment. The user's action reaches the library only through TypeMeasure, which
    /// raises MeasureChangeOngoing and then MeasureChanged with the new segment, as the host does.
    /// </summary>
    public abstract partial class DimensionManipulatorBase : Manipulator
    {
        private Segment3 segment;

        protected DimensionManipulatorBase(object parent, Segment3 segment)
            : base(parent)
        {
            this.segment = segment;
        }

        public event Action<DimensionManipulatorBase> MeasureChangeOngoing;

        public event Action<DimensionManipulatorBase> MeasureChanged;

        public object Tag { get; set; }

        public DimensionInputDirection InputDirection { get; set; }

        public Segment3 Segment
        {
            get => segment;
            set => SetValueAndUpdateView(ref segment, value);
        }

        public bool Disposed { get; private set; }

        public override void Dispose()
        {
            Disposed = true;
            base.Dispose();
        }

        /// <summary>The user types a new measure: the positive end moves along the segment (with Positive input, or when the start point is fixed), else both ends move by half.</summary>
        public void TypeMeasure(double measure)
        {
            var change = measure - segment.Length();
            var direction = segment.Direction;
            segment = InputDirection == DimensionInputDirection.Positive || StartFixed
                ? new Segment3(segment.NegativeEnd, segment.PositiveEnd + direction * change)
                : new Segment3(segment.NegativeEnd - direction * (change / 2), segment.PositiveEnd + direction * (change / 2));
            Changing = true;
            MeasureChangeOngoing?.Invoke(this);
            Changing = false;
            MeasureChanged?.Invoke(this);
        }
    }

    /// <summary>A dimension along its segment, drawn offset along the projection direction.</summary>
    public partial class LinearDimensionManipulator : DimensionManipulatorBase
    {
        public LinearDimensionManipulator(object parent, Segment3 segment, Vector3 projectionDirection)
            : base(parent, segment)
        {
            ProjectionDirection = projectionDirection;
        }

        public Vector3 ProjectionDirection { get; set; }
    }

    public partial class ManipulatorManager
    {
        /// <summary>The dimensions that the attached manipulators (and theirs, in turn) show now.</summary>
        public IEnumerable<DimensionManipulatorBase> Dimensions =>
            manipulators.SelectMany(m => m.SelfAndDescendants).OfType<DimensionManipulatorBase>().Where(d => !d.Disposed);
    }

    public abstract partial class Manipulator
    {
        internal IEnumerable<Manipulator> SelfAndDescendants =>
            new[] { this }.Concat(manipulatorManager.Manipulators.SelectMany(m => m.SelfAndDescendants));
    }

    public static partial class ManipulatorFactory
    {
        /// <summary>Creates the dimension and attaches it to the manager.</summary>
        public static LinearDimensionManipulator CreateLinearDimensionManipulator(IManipulatorService manipulatorManager, object parent, Vector3 start, Vector3 end, Vector3 projectionDirection)
        {
            var dimension = new LinearDimensionManipulator(parent, new Segment3(start, end), projectionDirection);
            manipulatorManager.Attach(dimension);
            return dimension;
        }
    }
}
