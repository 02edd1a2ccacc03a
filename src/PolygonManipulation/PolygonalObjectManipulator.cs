using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Session;
using Tekla.Structures.DirectManipulation.Model;
using QuavoVan.Common.Navigation;
using QuavoVan.Common.PolygonManipulation.ContextualTools;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// Polygon handle manipulation for objects, have loop contours. Such as panels, rebars, etc. 
    /// </summary>
    /// <typeparam name="TModelObject">Modelobject who the polygon belongs to i.e. panel, slab etc.</typeparam>
    /// <typeparam name="TPoint">Point type for the polygon nodes</typeparam>
    [Localization("PolygonManipulation.ail", "DotNetDialogStrings.ail")]
    public abstract class PolygonalObjectManipulator<TModelObject, TPoint> : ModelObjectManipulator<TModelObject>
        where TModelObject : ModelObject
        where TPoint : Tekla.Structures.Geometry3d.Point, new()
    {
        private readonly PolygonManipulator<TPoint> polygonManipulator;
        private readonly ExpanderTool expander;
        private readonly AllowVertexInsertionTool vertexInsertionTool;

        /// <summary>
        /// Gets the vertices.
        /// </summary>
        protected abstract ArrayList Vertices { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonalObjectManipulator{TModelObject, TPoint}"/> class.
        /// </summary>
        protected PolygonalObjectManipulator(TModelObject target, bool closed) :
            base(target)
        {
            // Vertices are read through a delegate, so the current list of the target is fetched
            // each time it is needed.
            this.polygonManipulator = new PolygonManipulator<TPoint>(closed, target, () => this.Vertices) { EqualityComparer = ObjectIdentifierEqualityComparer.Instance };
            this.polygonManipulator.OnCommit += this.OnCommit;
            this.polygonManipulator.NodeDeleted += this.OnNodeDeletion;

            // Contextual tools:
            this.vertexInsertionTool = new AllowVertexInsertionTool();
            // The dimensions visibility and vertex insertion tools are grouped under a single
            // expander shown for every node type.
            this.expander = new ExpanderTool(new LocalizedString("lbl_Direct_Modification_settings"), new IContextualTool<LoopNode>[] { new SetDimensionsVisibilityTool(), this.vertexInsertionTool });
            this.Tools.Add<LoopNode>(this.expander);

            // Contour points support chamfer editing:
            if (typeof(TPoint) == typeof(ContourPoint))
            {
                // First() throws if the vertex tools hold no chamfer tool, so the configuration
                // must provide one for ContourPoint polygons.
                var chamferTool = this.Configuration.Vertex.OfType<ChamferPropertiesTool>().First();
                chamferTool.SupportDzValues = true;
            }
        }

        /// <summary>
        /// Handles the <see cref="NodeSelectionChanged"/> event.
        /// </summary>
        public event System.Action<LoopNode> NodeSelectionChanged
        {
            add
            {
                this.polygonManipulator.NodeSelectionChanged += value;
            }

            remove
            {
                this.polygonManipulator.NodeSelectionChanged -= value;
            }
        }

        /// <summary>
        /// Handles the completion of the node drag operation.
        /// </summary>
        public event LoopNodeDragEventHandler OnModifiedDragEnded
        {
            add
            {
                this.polygonManipulator.OnModifiedDragEnded += value;
            }

            remove
            {
                this.polygonManipulator.OnModifiedDragEnded -= value;
            }
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public PolygonalObjectManipulatorConfiguration Configuration => this.polygonManipulator.Configuration;

        /// <summary>
        /// Gets a value indicating whether this instance is currently dragging a ctrl-dragged copy.
        /// </summary>
        public bool CtrlDragging => this.polygonManipulator.CtrlDragging;

        /// <summary>
        /// Gets polygon nodes.
        /// </summary>
        public LoopNodeCollection Polygon => this.polygonManipulator.Polygon;

        public IContextualToolManager Tools => this.polygonManipulator.Configuration;

        protected ISession ContextualSession => this.polygonManipulator.ContextualSession;

        /// <summary>
        /// Commits the changes done to the polygon-obect.
        /// </summary>
        /// <returns>True if commit was successfull</returns>
        public bool Commit()
        {
            return this.polygonManipulator.Commit();
        }

        /// <summary>
        /// Cancels the changes done to the polygon-object
        /// </summary>
        public void Cancel()
        {
            this.polygonManipulator.Cancel();
        }

        /// <summary>
        /// Called when [committing changes].
        /// Override to modify or provide additional information for UndoCommand and CommitChanges.
        /// </summary>
        /// <returns><c>True</c> to commit the changes, <c>false</c> to cancel and restore</returns>
        protected virtual bool OnCommittingChanges()
        {
            return true;
        }

        protected virtual void OnNodeDeletion(LoopNode sender, LoopNodeEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Handles the <see cref="OnInitialize" /> event.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The parent is set before the manipulator is attached, so it has its parent when the
            // manager starts using it.
            this.polygonManipulator.SetParent(this.Parent);
            this.ManipulatorManager.Attach(this.polygonManipulator);
            // The contextual session exists only after initialization, so the tools get it here
            // rather than in the constructor.
            this.expander.ContextualSession = this.ContextualSession;
            this.vertexInsertionTool.ContextualSession = this.ContextualSession;
            this.Configuration.Attach(this.ManipulatorManager);
        }

        /// <summary>
        /// Notifies that the model object has been updated. The implementation MUST also update the handles.
        /// </summary>
        /// <param name="oldInstance">The old instance of the model object</param>
        protected override void OnTargetObjectUpdated(TModelObject oldInstance)
        {
            this.polygonManipulator.SetParent(this.Parent);
            // After the model object changes, the parent is set again before the polygon is
            // rebuilt from the new vertices.
            this.polygonManipulator.UpdatePolygon();
        }

        /// <summary>
        /// Handles the <see cref="UpdateView" /> event.
        /// </summary>
        protected override void UpdateView()
        {
            this.polygonManipulator.Refresh();
        }

        /// <summary>
        /// Resets the polygon. Can be used to update the polygon.
        /// </summary>
        protected void ResetPolygon()
        {
            this.polygonManipulator.ResetPolygon();
        }

        private void OnCommit()
        {
            // Ask for the commit approval
            if (!this.OnCommittingChanges())
            {
                return;
            }

            ModelObject target = this.Target;
            // Short-circuit order: the model is committed only after Modify succeeds, and the
            // handles are updated only after the commit succeeds.
            if (!target.Modify() || !new Tekla.Structures.Model.Model().CommitChanges("TsCommand:Common.DirectModification") || !this.Polygon.Update(this.Vertices))
            {
                // On any failure the target is selected again and the manipulator is initialized
                // again.
                target.Select();
                this.OnInitialize();
            }
        }
    }
}
