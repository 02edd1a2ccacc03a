/*
 * Lets the user pick a point that extends an open polygon from one of its end vertices. On
 * initialize it attaches a dimension starting at the end vertex, starts a single point pick tagged
 * with that vertex, and attaches a tolerator that uses the vertex as its reference point. While
 * the pointer moves, the dimension end follows the snapped point held on the polygon plane. When
 * the pick completes, the end vertex moves to the projected point and a new vertex is added at its
 * old location. Ending is then raised and the session disposes itself.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools;

using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Geometry3d.Extensions;

public class PickEndVertexSession : Manipulator
{
	private readonly OpenLoopEndVertex referenceVertex;
	private SegmentDimensionManipulator dimension;

	public PickEndVertexSession(OpenLoopEndVertex referenceVertex) : base(referenceVertex.Parent)
	{
		this.referenceVertex = referenceVertex;
	}

	public ITolerationAlgorithmRepository Algorithms { get; private set; }

	public event PickEndVertexSessionEndedHandler Ending;

	protected override void OnInitialize()
	{
		// Starts as a zero-length segment with both ends at the vertex; only the end point moves
		// later.
		dimension = new SegmentDimensionManipulator(Parent,
			new Segment3(referenceVertex.Location, referenceVertex.Location),
			referenceVertex.Polygon.Plane.Normal);
		ManipulatorManager.Attach(dimension);

		var picker = Picker.StartSinglePick(PickType.Point, "albl_PickLocationForNewPoint",
			OnNewVertexPicked, null, null, null);
		picker.Tag = referenceVertex;
		var tolerator = PickPointToleratorHelper.AttachTolerator(picker);
		tolerator.ReferencePoint = referenceVertex.Location;
		// Available only after OnInitialize, so callers can adjust snapping for this pick.
		Algorithms = tolerator.SnapConfiguration.Algorithms;
		picker.PickPointTolerated += OnNewVertexTolerated;
	}

	protected virtual void OnNewVertexTolerated(IPickerListener sender, PickPointResolveEventArgs args)
	{
		// A custom snapped point takes precedence; the location is null when neither point exists.
		var snappedLocation = (args.CustomSnappedPoint ?? args.SnappedPoint)?.BehavedPoint.Point;

		if (snappedLocation != null)
		{
			var vertex = (OpenLoopEndVertex)sender.Tag;
			// The preview point is kept on the polygon plane through the vertex's current
			// location, matching where the picked point will end up.
			snappedLocation = CheckAndProjectPoint(new Plane3(vertex.Polygon.Plane.Normal, vertex.Location), snappedLocation.Value);
		}

		if (snappedLocation != null)
		{
			using (dimension.BeginUpdate())
			{
				// The first face's normal is used when there is one; otherwise the previous normal
				// is kept.
				var validFace = args.Faces.FirstOrDefault();
				if (validFace != null)
				{
					dimension.Normal = validFace.Normal;
				}
				dimension.EndPoint.Location = snappedLocation.Value;
				dimension.VisibleAxes = DimensionOrientationTypes.XY | DimensionOrientationTypes.XZ | DimensionOrientationTypes.YZ;
			}
		}
		else
		{
			// With no snapped point the dimension shows no axes.
			dimension.VisibleAxes = DimensionOrientationTypes.None;
		}
	}

	protected override void UpdateView()
	{
	}

	private void OnNewVertexPicked(IPickerListener sender, SinglePickCompletedEventArgs e)
	{
		if (!e.Interrupted && e.Point != null)
		{
			var endVertex = (OpenLoopEndVertex)sender.Tag;
			var oldLocation = endVertex.Location;
			var polygon = endVertex.Polygon;
			endVertex.Location = e.Point.BehavedPoint.Point;
			// The plane passes through the vertex's location before the move, so the new point
			// stays in the polygon's plane.
			var clampedPoint = CheckAndProjectPoint(new Plane3(endVertex.Polygon.Plane.Normal, oldLocation),
				endVertex.Location);
			if (!clampedPoint.Equivalent(endVertex.Location))
			{
				endVertex.Location = clampedPoint;
			}
			// A null Next means the vertex is the last one. Inserting before it keeps the moved
			// vertex at the end, with the old location next to it. Otherwise the vertex is the
			// first one and the insert goes after it.
			if (endVertex.Next == null)
			{
				polygon.AddBefore(endVertex, oldLocation);
			}
			else
			{
				polygon.AddAfter(endVertex, oldLocation);
			}
		}

		// Raised for interrupted picks as well, and before Dispose.
		Ending?.Invoke(this, e.Interrupted);

		Dispose();
	}

	private Vector3 CheckAndProjectPoint(Plane3 cagePlane, Vector3 pickedPoint)
	{
		var newPoint = pickedPoint;

		// Move the new vertex to the cage plane if needed
		if (!cagePlane.Contains(pickedPoint))
		{
			// Projects along the plane normal; for the plane z = 0 with normal (0,0,1), the point
			// (1,2,5) becomes (1,2,0).
			newPoint = Projection.PointToPlane(pickedPoint.ToPoint(),
				new GeometricPlane(cagePlane.ClosestPointTo(pickedPoint).ToPoint(), cagePlane.Normal.ToVector())).ToVector3();
		}

		return newPoint;
	}

	/// <summary>
	/// interrupted is the pick's Interrupted flag.
	/// </summary>
	public delegate void PickEndVertexSessionEndedHandler(PickEndVertexSession sender, bool interrupted);
}
