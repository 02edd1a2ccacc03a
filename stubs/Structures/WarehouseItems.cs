// Stand-in for the host program's model API: custom parts, breps, children, hidden state, connected faces, bounding-box queries and work-plane coordinates, written from the calls in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model.Internal;

namespace Tekla.Structures.Model
{
    /// <summary>An offset of a part's end, in the part's own axes.</summary>
    public partial class Offset
    {
        public double Dx { get; set; }
        public double Dy { get; set; }
        public double Dz { get; set; }
    }

    /// <summary>
    /// A part or component placed by one or two input points keeps the axes of the work plane that it was last
    /// written in (inserting or modifying it takes a new one): a two-point item has X from its start to its end
    /// point and Y towards that plane's Z axis; a one-point item has that plane's X axis, its Y axis against the
    /// plane's Z axis and its Z axis along the plane's Y axis.
    /// </summary>
    internal sealed class PlacedAxes
    {
        private Vector planeAxisX = new Vector(1, 0, 0);
        private Vector planeAxisY = new Vector(0, 1, 0);

        internal CoordinateSystem Get(Point start, Point end, bool onePoint)
        {
            var planeX = planeAxisX.ToVector3();
            var planeY = planeAxisY.ToVector3();
            if (onePoint)
            {
                return new CoordinateSystem(new Point(start), planeX.ToVector(), (-planeX.Cross(planeY)).ToVector());
            }

            if (!(end.ToVector3() - start.ToVector3()).TryGetNormalized(out var axisX))
            {
                axisX = planeX.GetNormalized();
            }

            var up = planeX.Cross(planeY);
            if (!(up - axisX * axisX.Dot(up)).TryGetNormalized(out var axisY))
            {
                axisY = axisX.GetLocalX();
            }

            return new CoordinateSystem(new Point(start), ((Vector3)axisX).ToVector(), ((Vector3)axisY).ToVector());
        }
    }

    /// <summary>A custom part: a component that the host builds from a definition, placed by its input positions.</summary>
    public partial class CustomPart : ModelObject
    {
        private Point startPosition = new Point();
        private Point endPosition = new Point();
        private PlacedAxes placedAxes;

        public CustomPart() { }

        public string Name { get; set; } = string.Empty;
        public Position Position { get; set; } = new Position();

        public bool GetStartAndEndPositions(ref Point startPoint, ref Point endPoint)
        {
            startPoint = new Point(startPosition);
            endPoint = new Point(endPosition);
            return true;
        }

        public bool SetInputPositions(Point startPoint, Point endPoint)
        {
            startPosition = new Point(startPoint ?? new Point());
            endPosition = new Point(endPoint ?? new Point());
            return true;
        }

        /// <summary>The extrema of an inserted custom part, in its own axes: those of its definition.</summary>
        public bool GetExtrema(ref Vector3 minPoint, ref Vector3 maxPoint) =>
            Identifier.IsValid() && Tekla.Structures.DirectManipulation.Model.CustomPartPropertySelector.GetCustomPartExtrema(Name, ref minPoint, ref maxPoint);

        /// <summary>One input point when its input-point attribute says 1, else two.</summary>
        public override CoordinateSystem GetCoordinateSystem()
        {
            var inputPoints = 0;
            GetUserProperty("usermacroinputlabel", ref inputPoints);
            return (placedAxes ?? new PlacedAxes()).Get(startPosition, endPosition, inputPoints == 1);
        }

        internal override void OnWriting() => placedAxes = new PlacedAxes();
    }

    /// <summary>A brep: a part whose shape comes from the shape catalog, placed between two points.</summary>
    public partial class Brep : Part
    {
        private PlacedAxes placedAxes;

        public Point StartPoint { get; set; } = new Point();
        public Point EndPoint { get; set; } = new Point();
        public Offset StartPointOffset { get; set; } = new Offset();
        public Offset EndPointOffset { get; set; } = new Offset();

        public override CoordinateSystem GetCoordinateSystem() => (placedAxes ?? new PlacedAxes()).Get(StartPoint, EndPoint, false);

        internal override void OnWriting() => placedAxes = new PlacedAxes();
    }

    public partial class ModelObjectEnumerator : IEnumerator
    {
        private readonly IList<ModelObject> objects;
        private int index = -1;

        internal ModelObjectEnumerator(IEnumerable<ModelObject> objects) { this.objects = objects.ToList(); }

        public ModelObject Current => objects[index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++index < objects.Count;

        public void Reset() => index = -1;
    }

    public abstract partial class ModelObject
    {
        /// <summary>The objects that this one is made of; the stand-in's objects are not made of others.</summary>
        public ModelObjectEnumerator GetChildren() => new ModelObjectEnumerator(new ModelObject[0]);
    }

    public partial class Model
    {
        /// <summary>The shown objects whose solids reach into the box (given in the current work plane), in the order they were inserted.</summary>
        public ModelObjectEnumerator GetObjectsByBoundingBoxFromView(Point minPoint, Point maxPoint)
        {
            var corner1 = CoordinateSystem3.WorkPlane.ToGlobal(minPoint.ToVector3());
            var corner2 = CoordinateSystem3.WorkPlane.ToGlobal(maxPoint.ToVector3());
            var box = new AxisAlignedBox3(corner1, corner2);
            var found = ModelStore.Objects.OrderBy(pair => pair.Key).Select(pair => pair.Value)
                .Where(modelObject => !modelObject.IsHidden())
                .Where(modelObject => modelObject.GetObjectSolid() is Solid solid &&
                    new AxisAlignedBox3(solid.MinimumPoint.ToVector3(), solid.MaximumPoint.ToVector3()).Overlaps(box))
                .Select(modelObject => WorkPlaneCoordinates.ToLocal(ModelStore.DeepCopy(modelObject)));
            return new ModelObjectEnumerator(found);
        }
    }

    /// <summary>
    /// The model keeps global coordinates; objects are written and read in the current work plane. Points are
    /// positions, vectors are directions.
    /// </summary>
    internal static class WorkPlaneCoordinates
    {
        internal static T ToGlobal<T>(T modelObject) => Convert(modelObject, CoordinateSystem3.WorkPlane.ToGlobal, v => CoordinateSystem3.WorkPlane.ToGlobal(v) - CoordinateSystem3.WorkPlane.Origin);

        internal static T ToLocal<T>(T modelObject) => Convert(modelObject, CoordinateSystem3.WorkPlane.ToLocal, v => CoordinateSystem3.WorkPlane.ToLocal(v + CoordinateSystem3.WorkPlane.Origin));

        private static T Convert<T>(T modelObject, Func<Vector3, Vector3> position, Func<Vector3, Vector3> direction)
        {
            var plane = CoordinateSystem3.WorkPlane;
            var global = plane.Origin.ZeroVector() && plane.UnitX.Equivalent(UnitVector3.UnitX, GeometryTolerance.Exact) &&
                plane.UnitY.Equivalent(UnitVector3.UnitY, GeometryTolerance.Exact);
            if (!global)
            {
                Walk(modelObject, position, direction, new HashSet<object>());
            }

            return modelObject;
        }

        private static void Walk(object value, Func<Vector3, Vector3> position, Func<Vector3, Vector3> direction, HashSet<object> visited)
        {
            if (value == null || value is string || value.GetType().IsValueType || !visited.Add(value))
            {
                return;
            }

            if (value is Point point)
            {
                var converted = point is Vector ? direction(point.ToVector3()) : position(point.ToVector3());
                point.X = converted.X; point.Y = converted.Y; point.Z = converted.Z;
                return;
            }

            if (value is IList list)
            {
                foreach (var item in list) Walk(item, position, direction, visited);
                return;
            }

            if (value.GetType().Assembly != typeof(WorkPlaneCoordinates).Assembly)
            {
                return;
            }

            for (var type = value.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Walk(field.GetValue(value), position, direction, visited);
                }
            }
        }
    }
}

namespace Tekla.Structures.Model.Internal
{
    /// <summary>The host's view state and object links that are not part of an object's own attributes.</summary>
    public static partial class ModelObjectInternalExtensions
    {
        private static readonly HashSet<int> Hidden = new HashSet<int>();
        private static readonly Dictionary<int, KeyValuePair<int, List<Face3>>> ConnectedFaces = new Dictionary<int, KeyValuePair<int, List<Face3>>>();

        public static bool SetHiddenState(this ModelObject modelObject, bool hidden)
        {
            if (!modelObject.Identifier.IsValid()) return false;
            if (hidden) Hidden.Add(modelObject.Identifier.ID);
            else Hidden.Remove(modelObject.Identifier.ID);
            return true;
        }

        public static bool IsHidden(this ModelObject modelObject) => Hidden.Contains(modelObject.Identifier.ID);

        /// <summary>The solid of a part or a pour; null for other objects.</summary>
        public static Solid GetObjectSolid(this ModelObject modelObject) =>
            modelObject is Part part ? part.GetSolid() : modelObject is PourObject pour ? pour.GetSolid() : null;

        /// <summary>Links the object in the model to faces (global coordinates) of another object.</summary>
        public static bool SetConnectedFaces(this ModelObject modelObject, ModelObject connectedObject, IList<Face3> faces)
        {
            if (!modelObject.Identifier.IsValid() || !connectedObject.Identifier.IsValid() || faces == null) return false;
            ConnectedFaces[modelObject.Identifier.ID] = new KeyValuePair<int, List<Face3>>(connectedObject.Identifier.ID, faces.ToList());
            return true;
        }

        /// <summary>The identifier of the connected object and the faces, or null when the object has no link.</summary>
        public static KeyValuePair<int, List<Face3>>? GetConnectedFaces(this ModelObject modelObject) =>
            ConnectedFaces.TryGetValue(modelObject.Identifier.ID, out var connected)
                ? new KeyValuePair<int, List<Face3>>(connected.Key, connected.Value.ToList())
                : (KeyValuePair<int, List<Face3>>?)null;
    }
}

namespace Tekla.Structures.DirectManipulation
{
    using Tekla.Structures.Model;

    /// <summary>Makes the plane the current work plane until disposed, then restores the previous one.</summary>
    public sealed partial class WorkPlaneChanger : IDisposable
    {
        private readonly WorkPlaneHandler handler = new Tekla.Structures.Model.Model().GetWorkPlaneHandler();
        private readonly TransformationPlane previous;

        public WorkPlaneChanger(TransformationPlane plane)
        {
            previous = handler.GetCurrentTransformationPlane();
            handler.SetCurrentTransformationPlane(plane);
        }

        public void Dispose() => handler.SetCurrentTransformationPlane(previous);
    }
}
