/*
 * A polygon vertex node that wraps a PolygonPoint and, while point handles are enabled, a point
 * handle shown to the user. Location is read and written through the point, which keeps both the
 * original and the current location. Selected and Invalid come from the handle and are false while
 * there is none. UpdateView creates, moves or disposes the handle according to the configuration
 * and refreshes neighbouring nodes that are not vertices. CreateFromHandle builds a vertex around
 * a handle that already exists.
 */
using System;
using System.Diagnostics;

using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Structures.Internal;
using Tekla.Structures.Model;

namespace QuavoVan.Common.PolygonManipulation
{
    [DebuggerDisplay("Vertex = {Location}")]
    public class LoopVertex : LoopNode
    {
        private readonly PolygonPoint point;
        private IPointHandle handle;

        public LoopVertex(
            LoopNodeCollection owningPolygon,
            ILoopNodeConfiguration configuration,
            PolygonPoint polygonPoint)
            : base(owningPolygon, configuration)
        {
            point = polygonPoint;
            // Both constructors set this flag, so every vertex has it on.
            this.VisibleDimensionsSwitcher.SwitchByHighlightDisabled = true;
        }

        public LoopVertex(LoopVertex loopVertex)
            : base(loopVertex)
        {
            point = loopVertex.point;
            this.VisibleDimensionsSwitcher.SwitchByHighlightDisabled = true;
        }

        /// <summary>
        /// Computed on every access by searching the polygon's vertex collection for this instance.
        /// </summary>
        public virtual int Index => Polygon.Vertices.IndexOf(this);

        public PolygonPoint Point => point;

        public Tekla.Common.Geometry.Vector3 Location
        {
            get => point.CurrentLocation;
            set
            {
                // Values equivalent to the current location return here and are never passed to
                // Modify.
                if (point.Equivalent(value))
                {
                    return;
                }

                point.Modify(value);
            }
        }
        public Tekla.Common.Geometry.Vector3 OriginalLocation => point.OriginalLocation;
        public override bool IsModified => point.Modified;
        /// <summary>
        /// False while no handle exists, for example while point handles are disabled.
        /// </summary>
        public override bool Selected => handle != null && handle.Selected;
        public override bool Invalid
        {
            get => handle != null && handle.Invalid;
            // Setting this without a handle is ignored, so the getter keeps returning false.
            set
            {
                if (handle != null)
                {
                    handle.Invalid = value;
                }
            }
        }

        /// <summary>
        /// Visibility depends only on whether the configuration enables point handles.
        /// </summary>
        public override bool Visible => Configuration.EnabledHandleTypes.HasFlag(LoopNodeTypes.Point);
        public override object Parent
        {
            get
            {
                // When the parent is a model object, the result pairs the object's ID with the
                // 1-based vertex index; for example, Index 2 gives ID2 = 3.
                ModelObject parent = base.Parent as ModelObject;
                if ((object)parent != null) {
                    return new dotIdentifier_t {ID = parent.Identifier.ID, ID2 = Index + 1};
                }
                return base.Parent;
            }
            set => base.Parent = value;
        }

        public IPointHandle Handle => handle;

        public static LoopVertex CreateFromHandle(
           object parent,
            LoopNodeCollection owningPolygon,
            ILoopNodeConfiguration configuration,
            PolygonPoint polygonPoint,
            Action<LoopVertex> doInitializeVertex,
            IPointHandle pointHandle)
        {
            // Parent is set before the initializer runs, so the callback already sees it.
            var vertex = new LoopVertex(owningPolygon, configuration, polygonPoint) { Parent = parent };

            doInitializeVertex.Invoke(vertex);

            // If the initializer left a handle on the vertex, that handle is detached and disposed
            // so that only the supplied handle stays attached.
            if (vertex.handle != null)
            {
                vertex.DetachHandle(vertex.handle);
                vertex.handle.Dispose();
            }

            vertex.handle = pointHandle;

            // These handle types are fixed here, whatever the configuration's appearance setting
            // is.
            vertex.handle.Type.Appearance = HandleAppearanceType.Normal;
            vertex.handle.Type.Location = HandleLocationType.Floating;
            vertex.handle.Type.Target = HandleTargetType.None;
            vertex.AttachHandle(vertex.handle);

            vertex.UpdateTolerationBehavior();

            // If the supplied handle is already being dragged, the drag is started at once with no
            // event arguments so that it carries on with this vertex.
            if (vertex.handle.Dragged)
            {
                vertex.OnDragStarted(vertex.handle, null);
            }

            return vertex;
        }

        /// <summary>
        /// Applies the configured snap step and toleration behavior to the current handle, with the
        /// owning polygon.
        /// </summary>
        public override void UpdateTolerationBehavior()
        {
            Configuration.DragConfiguration.ApplyOn(handle, Polygon);
        }

        /// <summary>
        /// Same as UpdateTolerationBehavior, but uses the toleration behavior's type-change path.
        /// </summary>
        public void UpdateTolerationBehaviorApplyTypeChange()
        {
            Configuration.DragConfiguration.ApplyTypeChange(handle, Polygon);
        }

        protected override void UpdateView()
        {
            if (Visible)
            {
                if (handle == null)
                {
                    // A new handle is placed at the current location with the default cursor, and
                    // the configured appearance is applied after it is attached.
                    handle = this.HandleInteractor.CreatePointHandle(
                        point.CurrentLocation,
                        HandleLocationType.Floating,
                        HandleTargetType.None,
                        default(HandleCursorType));

                    AttachHandle(handle);
                    handle.Type.Appearance = Configuration.HandleAppearance;
                }
                else
                {
                    handle.Location = point.CurrentLocation;
                }

                UpdateTolerationBehavior();
            }
            else
            {
                // A hidden vertex disposes its handle and clears the field, so Selected and
                // Invalid read false afterwards.
                if (handle != null)
                {
                    handle.Dispose();
                    handle = null;
                }
            }

            // Neighbouring nodes that are not vertices, such as segments, are refreshed so they
            // follow this vertex's new state.
            if (Next != null && Next is not LoopVertex)
            {
                Next.RefreshView();
            }

            if (Previous != null && Previous is not LoopVertex)
            {
                Previous.RefreshView();
            }
        }
    }
}
