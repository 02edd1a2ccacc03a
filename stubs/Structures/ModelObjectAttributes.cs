// Stand-in for the host program's model API: user properties, applied attributes, deforming data, advanced
// options, work planes and bounding-box selection, written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public abstract partial class ModelObject
    {
        private Dictionary<string, object> userProperties = new Dictionary<string, object>();

        public bool GetUserProperty(string name, ref double value)
        {
            if (!(userProperties.TryGetValue(name, out var stored) && stored is double number)) return false;
            value = number;
            return true;
        }

        public bool GetUserProperty(string name, ref int value)
        {
            if (!(userProperties.TryGetValue(name, out var stored) && stored is int number)) return false;
            value = number;
            return true;
        }

        public bool SetUserProperty(string name, double value) { userProperties[name] = value; return true; }

        public bool SetUserProperty(string name, int value) { userProperties[name] = value; return true; }

        /// <summary>Stores this object's attributes as the applied attributes of its type, as the dialog's Apply does.</summary>
        public void ApplyAttributes()
        {
            var applied = ModelStore.DeepCopy(this);
            applied.userProperties = new Dictionary<string, object>(userProperties);
            AppliedAttributes.Objects[GetType()] = applied;
        }

        /// <summary>Takes the applied attributes of this object's type; the object keeps its identifier and user properties.</summary>
        public bool GetAppliedAttributes()
        {
            if (!AppliedAttributes.Objects.TryGetValue(GetType(), out var applied)) return false;
            var identifier = Identifier;
            var ownProperties = userProperties;
            ModelStore.CopyFields(ModelStore.DeepCopy(applied), this);
            Identifier = identifier;
            userProperties = ownProperties;
            return true;
        }

        /// <summary>The user properties of the applied attributes of this object's type.</summary>
        public Dictionary<string, object> GetAppliedUDAs() =>
            AppliedAttributes.Objects.TryGetValue(GetType(), out var applied)
                ? new Dictionary<string, object>(applied.userProperties)
                : new Dictionary<string, object>();

        public bool SetUDAsOn(Dictionary<string, object> properties)
        {
            foreach (var property in properties) userProperties[property.Key] = property.Value;
            return true;
        }

        /// <summary>The boolean parts in the model that cut this object.</summary>
        public List<BooleanPart> GetBooleans() => ModelStore.Objects.Values.OfType<BooleanPart>()
            .Where(b => b.Father != null && b.Father.Identifier.ID == Identifier.ID)
            .Select(ModelStore.DeepCopy).ToList();

        private static class AppliedAttributes
        {
            internal static readonly Dictionary<Type, ModelObject> Objects = new Dictionary<Type, ModelObject>();
        }
    }

    public partial class DeformingData
    {
        public double Angle { get; set; }
        public double Angle2 { get; set; }
        public double Cambering { get; set; }
        public double Shortening { get; set; }
    }

    public abstract partial class Part
    {
        public DeformingData DeformingData { get; set; } = new DeformingData();
    }

    /// <summary>The advanced options of the host, as the text that the settings hold.</summary>
    public static partial class TeklaStructuresSettings
    {
        public static Dictionary<string, string> AdvancedOptions { get; } = new Dictionary<string, string>();

        public static bool GetAdvancedOption(string name, ref double value)
        {
            if (!AdvancedOptions.TryGetValue(name, out var text) ||
                !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return false;
            value = number;
            return true;
        }
    }

    public partial class Model
    {
        public WorkPlaneHandler GetWorkPlaneHandler() => new WorkPlaneHandler();

        /// <summary>The parts whose solids overlap the box (global coordinates) and that pass the validator.</summary>
        public List<Part> GetObjectsByBoundingBoxInGlobalPlane(AxisAlignedBox3 box, Func<Part, bool> validator) =>
            ModelStore.Objects.OrderBy(pair => pair.Key).Select(pair => pair.Value).OfType<Part>()
                .Select(ModelStore.DeepCopy)
                .Where(part => part.GetSolid()?.GetBoundingBox() is AxisAlignedBox3 bounds && bounds.Overlaps(box))
                .Where(part => validator == null || validator(part))
                .ToList();
    }

    /// <summary>The current work plane, which is the geometry library's <see cref="CoordinateSystem3.WorkPlane"/>.</summary>
    public partial class WorkPlaneHandler
    {
        public TransformationPlane GetCurrentTransformationPlane()
        {
            var plane = CoordinateSystem3.WorkPlane;
            return new TransformationPlane(plane.Origin.ToPoint(), ((Vector3)plane.UnitX).ToVector(), ((Vector3)plane.UnitY).ToVector());
        }

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            var toGlobal = plane.TransformationMatrixToGlobal;
            var origin = toGlobal.Transform(new Point()).ToVector3();
            UnitVector3 Axis(double x, double y, double z) => (toGlobal.Transform(new Point(x, y, z)).ToVector3() - origin).GetNormalized();
            CoordinateSystem3.WorkPlane = new CoordinateSystem3(origin, Axis(1, 0, 0), Axis(0, 1, 0), Axis(0, 0, 1));
            return true;
        }
    }
}
