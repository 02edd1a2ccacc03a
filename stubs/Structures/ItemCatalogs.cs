// Stand-in for the host program's catalogs, custom-part definitions, part dialogs and applied-attribute properties, as plain in-memory lists, written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Tekla.Structures.Catalogs
{
    public partial class CatalogHandler
    {
        /// <summary>The shape catalog.</summary>
        public static List<ShapeItem> Shapes { get; } = new List<ShapeItem>();

        public ShapeItemEnumerator GetShapeItems() => new ShapeItemEnumerator(Shapes.ToList());
    }

    /// <summary>A shape of the catalog: a named faceted brep, in its own coordinates.</summary>
    public partial class ShapeItem
    {
        public string Name { get; set; } = string.Empty;

        public FacetedBrep ShapeFacetedBrep { get; set; }

        /// <summary>The box around the shape, known once the shape is selected.</summary>
        public AABB Extrema { get; private set; }

        /// <summary>Adds the shape to the catalog.</summary>
        public bool Insert()
        {
            if (string.IsNullOrEmpty(Name) || CatalogHandler.Shapes.Any(shape => shape.Name == Name)) return false;
            CatalogHandler.Shapes.Add(this);
            return true;
        }

        /// <summary>Reads the shape from the catalog by its name.</summary>
        public bool Select()
        {
            var stored = CatalogHandler.Shapes.FirstOrDefault(shape => shape.Name == Name);
            var vertices = stored?.ShapeFacetedBrep?.Faces.SelectMany(face => face.Vertices).ToList();
            if (vertices == null || vertices.Count == 0) return false;
            ShapeFacetedBrep = stored.ShapeFacetedBrep;
            Extrema = new AABB(
                new Point(vertices.Min(v => v.X), vertices.Min(v => v.Y), vertices.Min(v => v.Z)),
                new Point(vertices.Max(v => v.X), vertices.Max(v => v.Y), vertices.Max(v => v.Z)));
            return true;
        }
    }

    public partial class ShapeItemEnumerator
    {
        private readonly IList<ShapeItem> items;
        private int index = -1;

        internal ShapeItemEnumerator(IList<ShapeItem> items) { this.items = items; }

        public ShapeItem Current => items[index];

        public bool MoveNext() => ++index < items.Count;
    }

    /// <summary>
    /// The cross section of a parametric profile, in the plane of the profile: height along X, width along Y.
    /// "H*B" is a rectangle, "D" followed by the diameter a circle (as a 24-sided polygon).
    /// </summary>
    public partial class CrossSection
    {
        public CrossSection(string profile) { Profile = profile ?? string.Empty; }

        public string Profile { get; }

        public IList<Point> OuterSurfacePoints { get; private set; } = new List<Point>();

        /// <summary>Reads the outline of the profile; the positions along the member make no difference for a constant profile.</summary>
        public bool Select(double startPosition, double endPosition)
        {
            var sizes = Profile.TrimStart('D').Split('*');
            var numbers = new List<double>();
            foreach (var size in sizes)
            {
                if (!double.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) || number <= 0) return false;
                numbers.Add(number);
            }

            if (Profile.StartsWith("D") && numbers.Count == 1)
            {
                var radius = numbers[0] / 2;
                OuterSurfacePoints = Enumerable.Range(0, 24)
                    .Select(i => new Point(radius * Math.Cos(i * Math.PI / 12), radius * Math.Sin(i * Math.PI / 12), 0)).ToList();
                return true;
            }

            if (Profile.StartsWith("D") || numbers.Count != 2) return false;
            double h = numbers[0] / 2, b = numbers[1] / 2;
            OuterSurfacePoints = new List<Point> { new Point(-h, -b, 0), new Point(h, -b, 0), new Point(h, b, 0), new Point(-h, b, 0) };
            return true;
        }
    }
}

namespace Tekla.Structures.DirectManipulation.Model
{
    /// <summary>A custom-part definition: the box around the part and its edges, in the part's own coordinates.</summary>
    public partial class CustomPartDefinition
    {
        public CustomPartDefinition(string name, Vector3 extremaMin, Vector3 extremaMax, IEnumerable<Segment3> edges)
        {
            Name = name; ExtremaMin = extremaMin; ExtremaMax = extremaMax; Edges = edges.ToList();
        }

        public string Name { get; }
        public Vector3 ExtremaMin { get; }
        public Vector3 ExtremaMax { get; }
        public IList<Segment3> Edges { get; }
    }

    /// <summary>Reads custom-part definitions by name from the host's list.</summary>
    public static partial class CustomPartPropertySelector
    {
        public static List<CustomPartDefinition> Definitions { get; } = new List<CustomPartDefinition>();

        public static bool GetCustomPartExtrema(string name, ref Vector3 extremaMin, ref Vector3 extremaMax)
        {
            var definition = Definitions.FirstOrDefault(d => d.Name == name);
            if (definition == null) return false;
            extremaMin = definition.ExtremaMin;
            extremaMax = definition.ExtremaMax;
            return true;
        }

        public static bool GetCustomPartEdges(string name, ref IList<Segment3> edges)
        {
            var definition = Definitions.FirstOrDefault(d => d.Name == name);
            if (definition == null) return false;
            edges = definition.Edges.ToList();
            return true;
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.State
{
    public enum CommandType { WarehouseItemPlacing, WarehouseItemModification }
}

namespace Tekla.Structures.Dialog.Data
{
    /// <summary>The current values of the custom-part dialogs, by custom-part name, as the user last applied them.</summary>
    public static partial class DialogData
    {
        private static readonly Dictionary<string, (Position Position, Dictionary<string, object> Attributes)> Current =
            new Dictionary<string, (Position, Dictionary<string, object>)>();

        /// <summary>The user applies the dialog of the custom part.</summary>
        public static void Apply(string customPartName, Position position, Dictionary<string, object> attributes = null) =>
            Current[customPartName] = (ModelStore.DeepCopy(position), new Dictionary<string, object>(attributes ?? new Dictionary<string, object>()));

        /// <summary>Gives the custom part the dialog's current position and attributes.</summary>
        public static bool SetCurrentValues(CustomPart item)
        {
            if (!Current.TryGetValue(item.Name, out var values)) return false;
            item.Position = ModelStore.DeepCopy(values.Position);
            foreach (var attribute in values.Attributes)
            {
                if (attribute.Value is int number) item.SetUserProperty(attribute.Key, number);
                else if (attribute.Value is double real) item.SetUserProperty(attribute.Key, real);
            }
            return true;
        }

        /// <summary>Gives the custom part the dialog's current position.</summary>
        public static bool ApplyCurrentPositionValues(CustomPart item)
        {
            if (!Current.TryGetValue(item.Name, out var values)) return false;
            item.Position = ModelStore.DeepCopy(values.Position);
            return true;
        }
    }
}

namespace Tekla.Structures.ObjectProperties.Contracts
{
    public partial interface IObjectPropertiesProxy
    {
        object GetProperty(string name);
    }

    public partial interface IAppliedAttributesObjectPropertiesFactory
    {
        IObjectPropertiesProxy CreateAppliedAttributesObject(string typeName);
    }

    /// <summary>The applied attributes of an object type, as the user last applied them in its properties dialog.</summary>
    public partial class AppliedAttributesObjectPropertiesFactory : IAppliedAttributesObjectPropertiesFactory
    {
        private readonly Dictionary<string, Dictionary<string, object>> applied = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>The user applies the properties dialog of the type.</summary>
        public void Apply(string typeName, IDictionary<string, object> values) => applied[typeName] = new Dictionary<string, object>(values);

        /// <summary>The type's applied attributes; null for a type that has none.</summary>
        public IObjectPropertiesProxy CreateAppliedAttributesObject(string typeName) =>
            applied.TryGetValue(typeName, out var values) ? new ObjectPropertiesProxy(values) : null;
    }

    public partial class ObjectPropertiesProxy : IObjectPropertiesProxy
    {
        private readonly Dictionary<string, object> values;

        internal ObjectPropertiesProxy(Dictionary<string, object> values) { this.values = new Dictionary<string, object>(values); }

        /// <summary>The attribute's value; null when it is not set.</summary>
        public object GetProperty(string name) => values.TryGetValue(name, out var value) ? value : null;
    }
}
