using System.Diagnostics.CodeAnalysis;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Session;
using Tekla.Structures.DirectManipulation.Model;
using QuavoVan.Common.PolygonManipulation.ContextualTools;
using QuavoVan.Common.Tools;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// A polygonal object with an open contour
    /// </summary>
    /// <typeparam name="TModelObject">Modelobject who the polygon belongs to i.e. panel, slab etc.</typeparam>
    /// <typeparam name="TPoint">Point type for the polygon nodes</typeparam>
    public abstract class OpenPolygonalObjectManipulator<TModelObject, TPoint> : PolygonalObjectManipulator<TModelObject, TPoint>
        where TModelObject : ModelObject
        where TPoint : Tekla.Structures.Geometry3d.Point, new()
    {
        private readonly PickEndVertexTool pickEndVertexTool;

        protected OpenPolygonalObjectManipulator(TModelObject target) : 
            base(target, false)
        {
            // Open outlines may have non-planar points, so the planarity requirement is turned
            // off.
            this.Polygon.Requirements.Planar = false;
            this.EndVertexTool = new SetEndVertexNodeTolerationBehaviorTool();
            this.VertexTool = new SetVertexNodeTolerationBehaviorTool();
            this.pickEndVertexTool = new PickEndVertexTool(target, this.Commit);
            // The vertex tool is registered for LoopVertex only; end vertices get their own tools,
            // because the configuration picks tool lists by the exact node type.
            this.Tools.Add<LoopVertex>(this.VertexTool);
            this.Tools.Add<OpenLoopEndVertex>(this.EndVertexTool);
            // End vertices get both the toleration tool and the pick tool, and their controls are
            // offered in this order.
            this.Tools.Add<OpenLoopEndVertex>(this.pickEndVertexTool);
            this.Tools.Add<LoopSegment>(new SetSegmentNodeTolerationBehaviorTool());
        }

        /// <summary>
        /// Gets the vertex tool.
        /// </summary>
        protected SetVertexNodeTolerationBehaviorTool VertexTool { get; }

        /// <summary>
        /// Gets the end-vertex tool.
        /// </summary>
        protected SetEndVertexNodeTolerationBehaviorTool EndVertexTool { get; }

        /// <summary>
        /// Gets the supported types, used for the point tolerations
        /// </summary>
        protected virtual PointTolerationTypes SupportedPointTolerationTypes => PointTolerationTypes.Line | PointTolerationTypes.DefaultPlane | PointTolerationTypes.CustomPlane | PointTolerationTypes.AlongLine | PointTolerationTypes.Unrestricted;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Tool types are set here rather than in the constructor so that overrides of
            // SupportedPointTolerationTypes are read once the derived instance is fully built.
            this.VertexTool.Types = this.SupportedPointTolerationTypes;
            this.EndVertexTool.Types = this.SupportedPointTolerationTypes;
            this.pickEndVertexTool.Parent = this.Parent;
            // Tools added in the constructor are attached to the manipulator manager once it is
            // available.
            this.Configuration.Attach(this.ManipulatorManager);
        }
    }
}
