// Stand-in for the host program's direct-manipulation services (complex geometries and their handles, handle states, cone graphics, drawing meshes, session values by identifier, contextual tools and picking of manipulators), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Geometry;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Geometry
{
    /// <summary>A geometry made of segments, moved as one.</summary>
    public partial class ComplexGeometry
    {
        private readonly List<Segment3> segments = new List<Segment3>();

        /// <summary>The centre of the segments' midpoints; setting it moves every segment.</summary>
        public Vector3 Location
        {
            get => segments.Count == 0 ? Vector3.Zero : segments.Aggregate(Vector3.Zero, (sum, s) => sum + s.Origin) / segments.Count;
            set
            {
                var translation = value - Location;
                for (var i = 0; i < segments.Count; i++)
                {
                    segments[i] = segments[i].Translate(translation);
                }
            }
        }

        public void Add(Segment3 segment) => segments.Add(segment);
    }
}

namespace Tekla.BIM.DirectManipulation.Geometry.Builder
{
    /// <summary>A cone (or a cylinder, with equal radii) around a segment: radius1 at its start, radius2 at its end.</summary>
    public partial class ConeSegmentGraphic : AdvancedGraphic
    {
        public ConeSegmentGraphic(Segment3 axis, double radius1, double radius2, FaceType faceType)
        {
            Axis = axis;
            Radius1 = radius1;
            Radius2 = radius2;
            FaceType = faceType;
        }

        public Segment3 Axis { get; }
        public double Radius1 { get; }
        public double Radius2 { get; }
        public FaceType FaceType { get; }

        public override string ToString() => $"cone on {Axis}, radius {Radius1:0.###} to {Radius2:0.###}";
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Interaction
{
    /// <summary>The step that a drag snaps to; zero for none.</summary>
    public partial struct SnapStepType
    {
        private readonly double step;

        private SnapStepType(double step) { this.step = step; }

        public static implicit operator double(SnapStepType snapStep) => snapStep.step;

        public static implicit operator SnapStepType(double step) => new SnapStepType(step);
    }

    public partial interface IHandle
    {
        /// <summary>Whether the handle is shown as invalid.</summary>
        bool Invalid { get; set; }
    }

    public partial interface ISegmentHandle
    {
        int Priority { get; set; }

        bool Snappable { get; set; }
    }

    public partial interface IComplexHandle : ITranslationHandle
    {
        ComplexGeometry Geometries { get; set; }
    }

    public partial class Handle
    {
        public bool Invalid { get; set; }

        public int Priority { get; set; }

        public bool Snappable { get; set; } = true;

        /// <summary>The contextual tools that the handle shows, while it is selected.</summary>
        public IControlsGroup ContextualTools { get; private set; }
    }

    /// <summary>A handle that stands for a complex geometry; it starts at the geometry's location.</summary>
    public partial class ComplexHandle : Handle, IComplexHandle
    {
        internal ComplexHandle(HandleInteractor owner, ComplexGeometry geometry, HandleType type)
            : base(owner, geometry.Location, type)
        {
            Geometries = geometry;
        }

        public ComplexGeometry Geometries { get; set; }
    }

    public partial interface IHandleInteractorService
    {
        ISegmentHandle CreateSegmentHandle(Segment3 segment, HandleLocationType locationType);

        IComplexHandle CreateComplexHandle(ComplexGeometry geometry, HandleLocationType locationType, HandleTargetType targetType, bool snappable, HandleCursorType cursorType);

        void SetContextualTools(IHandle handle, bool show);
    }

    public partial class HandleInteractor
    {
        public ISegmentHandle CreateSegmentHandle(Segment3 segment, HandleLocationType locationType) =>
            CreateSegmentHandle(segment, locationType, HandleTargetType.None, true, HandleCursorType.Arrow);

        public IComplexHandle CreateComplexHandle(ComplexGeometry geometry, HandleLocationType locationType, HandleTargetType targetType, bool snappable, HandleCursorType cursorType) =>
            (ComplexHandle)Add(new ComplexHandle(this, geometry, new HandleType { Location = locationType, Target = targetType, Cursor = cursorType }));

        public void SetContextualTools(IHandle handle, bool show) => ((Handle)handle).ShowContextualTools(show);
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    public partial class SnappingConfiguration
    {
        /// <summary>Keeps the drag along the nearest of the references (segments or lines).</summary>
        public void SetTolerationBehavior(IEnumerable<object> references) =>
            SetTolerationBehavior(references.Select(reference => reference is Segment3 segment ? segment.AsLine3() : (Line3)reference));
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    /// <summary>One face drawn as a mesh by a graphics context.</summary>
    public partial class DrawnMesh
    {
        public DrawnMesh(Face3 face, FaceType faceType) { Face = face; FaceType = faceType; }

        public Face3 Face { get; }
        public FaceType FaceType { get; }

        public override string ToString() => $"mesh of {Face.Points.Count} points, normal {Face.Normal} ({FaceType})";
    }

    public partial interface IGraphicsContext
    {
        void DrawMesh(Face3 face, FaceType faceType, bool selected);
    }

    public partial class GraphicsContext
    {
        public void DrawMesh(Face3 face, FaceType faceType, bool selected) => drawn.Add(new DrawnMesh(face, faceType));
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Session
{
    public partial interface ISession
    {
        bool Load<T>(Guid key, out T value);

        void Save(Guid key, object value);

        void Start<T>(Guid key, Action<T> setter, Func<T> getter);
    }

    public partial class Session
    {
        public bool Load<T>(Guid key, out T value) => Load(key.ToString(), out value);

        public void Save(Guid key, object value) => Save(key.ToString(), value);

        public void Start<T>(Guid key, Action<T> setter, Func<T> getter) => Start(key.ToString(), setter, getter);
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public abstract partial class Manipulator
    {
        /// <summary>The host's contextual toolbars.</summary>
        protected IControlsService ControlsManager { get; } = new ControlsService();

        /// <summary>The host's picker.</summary>
        protected IPickerService Picker => PickerService.Host;

    }
}

namespace Tekla.BIM.DirectManipulation.Services.Drags
{
    /// <summary>Not part of the host's API: only makes the namespace exist for the toleration tools, which import it but call no member of it.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Manipulators.Translation
{
    /// <summary>Not part of the host's API: only makes the namespace exist for NodeDragConfigurationExtensions.cs, which imports it but calls no member of it.</summary>
    internal static class NamespaceMarker
    {
    }
}
