/*
 * Tracks one polygon vertex as an underlying point plus a staged current location, so edits can be
 * applied or discarded. Modify stages a location, Commit writes it into the point and clears the
 * new and forced flags, and Reset drops the staged edit.
 */
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace QuavoVan.Common.PolygonManipulation
{
	public sealed class PolygonPoint
	{
		private bool forcedModified;

		public PolygonPoint(Point point)
		{
			Point = point;
			Reset();
		}

		public Point Point { get; private set; }

		/// <summary>
		/// Recomputed from Point on every read rather than stored, so it follows whatever Point
		/// currently holds.
		/// </summary>
		public Vector3 OriginalLocation => VectorConversions.ToVector3(Point);

		public Vector3 CurrentLocation { get; private set; }

		public bool Modified
		{
			get
			{
				// True for new points, when forced through the setter, or when the staged location
				// differs at all from the point under exact tolerance.
				return IsNew || forcedModified || !OriginalLocation.Equivalent(CurrentLocation, GeometryTolerance.Exact);
			}
			set
			{
				forcedModified = value;
			}
		}

		public bool IsNew { get; private set; }

		/// <summary>
		/// Points made here stay flagged new until Commit, so they count as modified even before
		/// they move.
		/// </summary>
		public static PolygonPoint CreateNew<TPoint>(Vector3 pointLocation)
			where TPoint : Point, new()
		{
			var point = new TPoint();
			point.CopyCoordinates(pointLocation);
			return new PolygonPoint(point) { IsNew = true };
		}

		public void Commit()
		{
			forcedModified = false;
			IsNew = false;
			Point.CopyCoordinates(CurrentLocation);
		}

		public bool Equivalent(Vector3 otherPoint)
		{
			return CurrentLocation.Equivalent(otherPoint);
		}

		public void Modify(Vector3 newPointLocation)
		{
			forcedModified = false;
			CurrentLocation = newPointLocation;
		}

		public void Reset()
		{
			forcedModified = false;
			CurrentLocation = Point.ToVector3();
		}

		public void Reset(Point point)
		{
			Point = point;
			forcedModified = Modified;
			Reset();
		}

		public override string ToString()
		{
			return (IsNew ? "[New] " : Modified ? "[Modified] " : string.Empty) + Point;
		}
	}
}
