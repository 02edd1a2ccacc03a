/*
 * Lets the user reposition a placed warehouse item by dragging a coordinate-system manipulator or
 * dimension manipulators, then writes the result to the model. The item's position lives in the
 * PlacingItemPreview, and CoordinateSystem reads and writes it there. Every real change redraws
 * through UpdateView. When the item has exactly two reference edges, UpdateView measures from each
 * edge to the item on the offset plane and adds one measurement along the plane normal, then
 * reuses or rebuilds the dimension manipulators. Drag handlers hide the model object while
 * dragging and move the origin. On release they unhide it and call ModifyItemInModel.
 */
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Segment3 = Tekla.Common.Geometry.Segment3;

namespace QuavoVan.Common.WarehouseItem
{
    [Localization("PlacingTool.ail")]
    public class WarehouseItemManipulator : Manipulator
    {
        public WarehouseItemManipulator(PlacingItemPreview placingItemPreview) : base(placingItemPreview.ItemProperties.ModelObject)
        {
            itemPreview = placingItemPreview;
        }

        public CoordinateSystem3 CoordinateSystem
        {
            get => itemPreview.CoordinateSystem;
            set
            {
                // An equivalent value returns early, so assigning the same system again causes no
                // redraw.
                if (itemPreview.CoordinateSystem.Equivalent(value))
                    return;

                itemPreview.CoordinateSystem = value;
                UpdateView();
            }
        }

        /// <summary>
        /// A new array is built from the preview's snapped reference edges on every access, each
        /// with an empty set of geometric references.
        /// </summary>
        public SegmentReference[] DimensionReferences => itemPreview.SnappedGeometry.ReferenceEdges
            .Select(segment => new SegmentReference(segment, new GeometricReference[] { })).ToArray();

        public string AdjustPositionString { get; set; }

        /// <summary>
        /// Existing dimensions are kept, and UpdateView matches them against the new preview's
        /// measurements.
        /// </summary>
        public void Update(PlacingItemPreview preview)
        {
            itemPreview = preview;
            UpdateView();
        }

        protected override void OnInitialize()
        {
            // UpdateScaleFactor and UpdateView both dereference this field, so they can only run
            // after this assignment.
            coordSysManipulator = new CoordinateSystemManipulator(itemPreview.ItemProperties.ModelObject, CoordinateSystem, 100.0);
            coordSysManipulator.ChangeStarted += OnCoordSysChangeStarted;
            coordSysManipulator.ChangeOngoing += OnCoordSysChangeOngoing;
            coordSysManipulator.ChangeEnded += OnCoordSysChangeEnded;
            UpdateScaleFactor();
            ManipulatorManager.Attach(coordSysManipulator);
            // Distance labels on all three axes are switched off once the manipulator is attached.
            coordSysManipulator.AxisX.Configuration.DrawDistanceEnabled = false;
            coordSysManipulator.AxisY.Configuration.DrawDistanceEnabled = false;
            coordSysManipulator.AxisZ.Configuration.DrawDistanceEnabled = false;
        }

        /// <summary>
        /// Existing dimensions are matched to the new measurements by direction. If any direction
        /// has no match, all dimensions are disposed of and built again.
        /// </summary>
        protected override void UpdateView()
        {
            UserNotifications.DisplayMessage(AdjustPositionString);
            coordSysManipulator.CoordSys = CoordinateSystem;
            UpdateScaleFactor();
            var measurementsOnPlane = GetMeasurementsOnthePlane();
            var measurementsZ = GetMeasurementsZ();
            // The list is empty on first use or after a rotation disposed it. With any reference
            // edge count other than two, both measurement lists are empty, so nothing is created
            // and the next update tries again.
            if (!dimensions.Any())
            {
                InitializeDimensions(measurementsOnPlane, measurementsZ);
                return;
            }
            foreach (var measurement in measurementsOnPlane.Union(measurementsZ))
            {
                var dimension =
                    dimensions.FirstOrDefault(d => d.Segment.Direction.ParallelTo(measurement.Segment.Direction));
                if (dimension == null)
                {
                    Trace.TraceError("DM Placing tool: Could not update dimensions");
                    foreach (var staleDimension in dimensions)
                    {
                        staleDimension.Dispose();
                    }
                    dimensions.Clear();
                    InitializeDimensions(measurementsOnPlane, measurementsZ);
                    return;
                }
                using (dimension.BeginUpdate())
                {
                    dimension.Segment = measurement.Segment;
                    dimension.Normal = measurement.Normal;
                }
            }
        }

        private void InitializeDimensions(IEnumerable<MeasurementGraphicGeometry> measurementsOnPlane, IEnumerable<MeasurementGraphicGeometry> measurementsZ)
        {
            foreach (var measurement in measurementsOnPlane)
            {
                // On-plane dimensions get handlers that keep the item's height above the plane,
                // while the Z loop below wires handlers that set the origin directly.
                var dim = ManipulatorFactory.CreateDimensionManipulator(ManipulatorManager, Parent, measurement.Segment, measurement.Normal);
                // Snapping is held to the measured line, and the start point is disabled so only
                // the end point can be dragged.
                dim.DragConfiguration.Snapping.SetTolerationBehavior(measurement.Segment.AsLine3());
                dim.StartPoint.Enabled = false;
                dim.MeasureChangeOngoing += OnMeasureChangeOngoing;
                dim.MeasureChanged += OnMeasureChangeEnded;
                dim.InputDirection = DimensionInputDirection.Normal;
                dim.VisibleInputDirection = DimensionInputDirection.None;
                dimensions.Add(dim);
            }

            foreach (var measurement in measurementsZ)
            {
                var dim = ManipulatorFactory.CreateDimensionManipulator(ManipulatorManager, Parent, measurement.Segment, measurement.Normal);
                dim.DragConfiguration.Snapping.SetTolerationBehavior(measurement.Segment.AsLine3());
                dim.StartPoint.Enabled = false;
                dim.MeasureChangeOngoing += OnMeasureZChangeOngoing;
                dim.MeasureChanged += OnMeasureZChangeEnded;
                dim.InputDirection = DimensionInputDirection.Normal;
                dim.VisibleInputDirection = DimensionInputDirection.None;
                dimensions.Add(dim);
            }
        }

        private void UpdateScaleFactor()
        {
            double extent0 = itemPreview.ExtremaBox.Extent0;
            double extent1 = itemPreview.ExtremaBox.Extent1;
            double extent2 = itemPreview.ExtremaBox.Extent2;
            // The length is a third of the diagonal of the three extents. For example, extents 3,
            // 4 and 12 give sqrt(9 + 16 + 144) = 13, and 13 / 3 ≈ 4.33.
            double length = Math.Sqrt(Math.Pow(extent0, 2.0) + Math.Pow(extent1, 2.0) + Math.Pow(extent2, 2.0)) / 3.0;
            coordSysManipulator.ReferenceLength = length;
        }

        private IList<MeasurementGraphicGeometry> GetMeasurementsOnthePlane()
        {
            // Exactly two reference edges are needed; any other count yields no on-plane
            // measurements.
            if (DimensionReferences.Length != 2)
            {
                return new List<MeasurementGraphicGeometry>(0);
            }

            Vector3 origin = itemPreview.ExtremaBox.Center;
            // The box center is projected onto the offset plane, and every on-plane measurement
            // ends at this point.
            origin = DistancePlane3.ClosestPointTo(itemPreview.OffsetPlane, origin);

            var references = new List<EdgeReferencePoint>();
            foreach (var reference in DimensionReferences)
            {
                Segment3 edge = reference.Segment;
                // This is the foot of the perpendicular from origin to the edge's infinite line,
                // not to the bounded segment.
                Vector3 closestPoint = DistanceLine3.ClosestPointTo(edge.AsLine3(), origin);
                references.Add(new EdgeReferencePoint(closestPoint, edge, closestPoint.DistanceTo(origin)));
            }

            // This sets the faceNormal field, which GetMeasurementsZ reads. It must therefore run
            // before GetMeasurementsZ, as UpdateView does. It points away from the plane the item
            // stands on, whichever reference edges were found.
            faceNormal = itemPreview.OffsetPlane.Normal;

            var measurements = new List<MeasurementGraphicGeometry>();
            foreach (var referencePoint in references)
            {
                Segment3 measurementSegment;
                // When origin already lies on the edge line, the segment would have zero length. A
                // unit segment along the edge direction crossed with faceNormal is used instead.
                if (referencePoint.PointOnEdge.Equivalent(origin))
                {
                    referencePoint.Edge.Direction.TryGetUnitCross(faceNormal, out var cross);
                    measurementSegment = new Segment3(origin, origin + cross);
                }
                else
                {
                    measurementSegment = new Segment3(referencePoint.PointOnEdge, origin);
                }
                // The dimension is drawn in faceNormal unless the segment runs along it; in that
                // case GetLocalX of the segment's direction gives the normal.
                UnitVector3 normal = measurementSegment.ParallelTo(faceNormal) ? measurementSegment.Direction.GetLocalX() : faceNormal;

                measurements.Add(new MeasurementGraphicGeometry(measurementSegment, normal));
            }
            return measurements;
        }

        private List<MeasurementGraphicGeometry> GetMeasurementsZ()
        {
            if (DimensionReferences.Length != 2)
            {
                return new List<MeasurementGraphicGeometry>(0);
            }

            Vector3 originalOrigin = itemPreview.ExtremaBox.Center;
            Vector3 projectedOrigin = DistancePlane3.ClosestPointTo(itemPreview.OffsetPlane, originalOrigin);
            UnitVector3 normal = faceNormal;
            // The segment runs from the projected point to the box center. For example, center
            // (0,0,5) over plane z = 0 gives (0,0,0) to (0,0,5), length 5. If the center already
            // lies on the plane, a unit segment along the normal is used so the length is never
            // zero.
            Segment3 zAxis = !originalOrigin.Equivalent(projectedOrigin) ? new Segment3(projectedOrigin, originalOrigin) : new Segment3(originalOrigin, originalOrigin + normal);

            var segments = new List<Segment3> { zAxis };
            // The Z segment usually runs along faceNormal, so GetLocalX of its direction usually
            // supplies its normal.
            Func<Segment3, UnitVector3> doGetNormal = (Segment3 segment) => segment.ParallelTo(faceNormal) ? segment.Direction.GetLocalX() : faceNormal;
            return new List<MeasurementGraphicGeometry>(segments.Select(segment => new MeasurementGraphicGeometry(segment, doGetNormal(segment))));
        }

        private void OnCoordSysChangeStarted(CoordinateSystemManipulator sender)
        {
            itemPreview.HideModelObject();
            itemPreview.OnModifyModelObject();
        }

        private void OnCoordSysChangeOngoing(CoordinateSystemManipulator sender)
        {
            CoordinateSystem3 systemBeforeEdit = CoordinateSystem;
            // Only a change in the X or Y axis disposes dimensions, because the measured
            // directions then no longer match. A pure translation keeps the axes, and UpdateView
            // updates the existing dimensions in place.
            if (!systemBeforeEdit.UnitX.Equivalent(sender.CoordSys.UnitX) ||
                !systemBeforeEdit.UnitY.Equivalent(sender.CoordSys.UnitY))
            {
                foreach (var dimension in dimensions)
                {
                    dimension.Dispose();
                }
                dimensions.Clear();
            }
            // Assigning this property calls UpdateView, which rebuilds any dimensions disposed
            // above for the new axes.
            CoordinateSystem = sender.CoordSys;
        }

        private void OnCoordSysChangeEnded(CoordinateSystemManipulator sender, bool interrupted)
        {
            CoordinateSystem = sender.CoordSys;
            itemPreview.UnhideModelObject();
            // An interrupted drag still leaves the last coordinate system in the preview, but
            // nothing is written to the model.
            if (!interrupted)
            {
                ModifyItemInModel();
            }
        }

        private void OnMeasureChangeOngoing(DimensionManipulatorBase sender)
        {
            itemPreview.HideModelObject();
            itemPreview.OnModifyModelObject();
            // The dragged end point becomes the item's new position on the offset plane.
            SetMeasureChangedOrigin(sender.EndPoint.Location);
        }

        private void OnMeasureChangeEnded(DimensionManipulatorBase sender)
        {
            SetMeasureChangedOrigin(sender.EndPoint.Location);
            itemPreview.UnhideModelObject();
            ModifyItemInModel();
        }

        private void OnMeasureZChangeOngoing(DimensionManipulatorBase sender)
        {
            itemPreview.HideModelObject();
            itemPreview.OnModifyModelObject();
            SetMeasureZChangedOrigin(sender.EndPoint.Location);
        }

        private void OnMeasureZChangeEnded(DimensionManipulatorBase sender)
        {
            SetMeasureZChangedOrigin(sender.EndPoint.Location);
            itemPreview.UnhideModelObject();
            ModifyItemInModel();
        }

        private void SetMeasureChangedOrigin(Vector3 originOnPlane)
        {
            // The origin's offset from the plane is carried over to the new point. For example,
            // origin (0,0,5) over plane z = 0 gives offset (0,0,5), so end point (2,3,0) moves the
            // origin to (2,3,5).
            Vector3 zeroReferenceOnPlane = DistancePlane3.ClosestPointTo(itemPreview.OffsetPlane, CoordinateSystem.Origin);
            Vector3 offsetVector = CoordinateSystem.Origin - zeroReferenceOnPlane;
            Vector3 newOrigin = originOnPlane + offsetVector;
            CoordinateSystem = CoordinateSystem.SetOrigin(newOrigin);
        }

        private void SetMeasureZChangedOrigin(Vector3 origin)
        {
            // The end point location becomes the origin as is, with no projection.
            CoordinateSystem = CoordinateSystem.SetOrigin(origin);
        }

        /// <summary>
        /// Holds both on-plane and Z manipulators in creation order, and is cleared whenever they
        /// are disposed.
        /// </summary>
        private readonly IList<DimensionManipulator> dimensions = new List<DimensionManipulator>();
        /// <summary>
        /// Assigned only in GetMeasurementsOnthePlane and read by GetMeasurementsZ and its normal
        /// choice.
        /// </summary>
        private UnitVector3 faceNormal;
        private CoordinateSystemManipulator coordSysManipulator;
        private PlacingItemPreview itemPreview;

        void ModifyItemInModel()
        {
            // The system is saved before the model write and assigned again after it. The setter
            // does nothing if the preview still holds an equivalent system, and redraws otherwise.
            var coordsys = CoordinateSystem;
            itemPreview.ModifyItemInModel();
            CoordinateSystem = coordsys;
        }
    }
}
