using Tekla.BIM.DirectManipulation.Geometry;
using Tekla.BIM.DirectManipulation.Geometry.Builder;
using Tekla.BIM.DirectManipulation.Services;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Session;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.Common.Geometry;
using QuavoVan.Common.PolygonManipulation.ContextualTools;
using Tekla.Structures.Geometry3d;
using Geometry3d = Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static System.Math;
using Tekla.BIM;
using Tekla.BIM.Toolkit;

namespace QuavoVan.Common.PolygonManipulation;

/// <summary>
/// Provides manipulation access to a polygon.
/// </summary>
[LocalizationAttribute("PolygonManipulation.ail", "DotNetDialogStrings.ail")]
public abstract class PolygonManipulatorBase : Manipulator, ILoopNodeFactory
{
    /// <summary>
    /// Session name to load global session properties.
    /// </summary>
    public const string SessionName = @"ContextualTools\PolygonManipulator";

    /// <summary>
    /// Fixed key under which the visible dimension axes are stored in the contextual session;
    /// changing it loses settings saved under the old key.
    /// </summary>
    private static readonly Guid DimensionVisibilityId = new Guid("63d6b606-10b7-0507-4494-64fd9beb4602");

    /// <summary>
    /// Contains the currently edited polygon.
    /// </summary>
    public LoopNodeCollection Polygon { get; private set; }

    /// <summary>
    /// The IEqualityComparer object to use for comparison of Polygon and vertices.
    /// </summary>
    public IEqualityComparer EqualityComparer { get; set; }

    /// <summary>
    /// Defines the way interfaces handles are displayed.
    /// </summary>
    public HandleAppearanceType HandleAppearance
    {
        get => this.Configuration.HandleAppearance;
        set => this.Configuration.HandleAppearance = value;
    }

    /// <summary>
    /// Gets the configuration of the polygon object manipulator.
    /// </summary>
    public PolygonalObjectManipulatorConfiguration Configuration { get; private set; }
    
    /// <summary>
    /// Gets the contextual tool manager.
    /// </summary>
    public IContextualToolManager Tools => this.Configuration;

    /// <summary>
    /// Gets or sets the opened contextual session.
    /// </summary>
    public ISession ContextualSession { get; set; }

    /// <summary>
    /// Gets a list of supported profile collection.
    /// </summary>
    public abstract ArrayList Vertices { get; }

    /// <summary>
    /// Gets or sets whether the alt drag edit active.
    /// </summary>
    public bool AltDragging { get; private set; }

    /// <summary>
    /// Gets or sets whether the ctrl drag copy activated.
    /// </summary>
    public bool CtrlDragging { get; private set; }
    #region Events

    /// <summary>
    /// Represents a change of a segment.
    /// </summary>
    public delegate void SegmentChangedEventHandler(Segment3 originalSegment, Segment3 newSegment);
    
    /// <summary>
    /// Called before graphically committing a change.
    /// </summary>
    public event Action OnCommit;

    /// <summary>
    /// Called when an alt/ctrl drag edit starts.
    /// </summary>
    public event EventHandler OnModifiedDragStarting;

    /// <summary>
    /// Called after an alt/ctrl drag edit.
    /// </summary>
    public event LoopNodeDragEventHandler OnModifiedDragEnded;

    /// <summary>
    /// Notifies the drag status of an end vertex
    /// </summary>
    public event VertexHandleDragEventHandler EndVertexDragStarting;
        
    /// <summary>
    /// Notifies the highlight status of an end vertex
    /// </summary>
    public event VertexHandleDragEventHandler EndVertexHighlightChanged;

    /// <summary>
    /// Called after a LoopNode selection change.
    /// </summary>
    public event Action<LoopNode> NodeSelectionChanged;

    /// <summary>
    /// Should be called to request view updating on the manipulated object.
    /// </summary>
    public event Action UpdateViewRequired;

    /// <summary>
    /// Notifies that loop nodes haves been deleted from the manipulator.
    /// </summary>
    public event Action<LoopNode, LoopNodeEventArgs> NodeDeleted;

    /// <summary>
    /// Notifies the first or last vertex drag status.
    /// </summary>
    /// <param name="index">Determines whether first the end vertex or whether the last vertex handle was started dragging.</param>
    /// <param name="vertex">The end vertex.</param>
    public delegate void VertexHandleDragEventHandler(int index, LoopVertex vertex);
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes an instance of the <see cref="PolygonManipulatorBase"/> class with the closed value and parent object parameters.
    /// </summary>
    /// <param name="closed">Determines whether the polygon will be closed or not.</param>
    /// <param name="parent">The parent of the manipulator.</param>
    protected PolygonManipulatorBase(bool closed, object parent) : base(parent)
    { 
        // The closed flag is set once here and decides later whether end vertices are converted
        // and trailing segments removed.
        this.Polygon = new LoopNodeCollection(this) { Requirements = { Closed = closed } };
        this.Configuration = new PolygonalObjectManipulatorConfiguration();
    }
    #endregion

    #region Outer methods
    /// <summary>
    /// Sets the polygon manipulator enabled or disabled.
    /// </summary>
    /// <param name="value">True to enable, False otherwise.</param>
    public void SetEnabled(bool value)
    {
        // Disabling clears every handle type, which also makes UpdateView draw the plain outline
        // from the vertex list instead of handles.
        this.Configuration.EnabledHandleTypes = value
                                                ? LoopNodeTypes.Point
                                                  | LoopNodeTypes.Segment
                                                  | LoopNodeTypes.EndPoint
                                                  | LoopNodeTypes.InsertionPoint
                                                : LoopNodeTypes.None;
        
        this.InvokeUpdateView();
    }

    /// <summary>
    /// Cancels pending polygon changes.
    /// </summary>
    public void Cancel()
    {
        // Rebuilds the polygon from the stored vertex list, so any unsaved on-screen edits are
        // discarded.
        this.UpdatePolygon();
        this.UpdateView();
    }

    /// <summary>
    /// Commits currently supported polygon property changes.
    /// </summary>
    public bool Commit()
    {
        // Order matters: the polygon must be valid before writing, the write must succeed, and the
        // polygon is validated again after the write.
        if
        (
            this.Polygon.Valid
            && PolygonalObjectNodeLoopHelper.CommitVertexPointsTo(this.Polygon, this.Vertices)
            && this.Polygon.Validate()
        )
        {
            // Notify listeners
            this.OnCommit.Raise();
            return true;
        }

        //If the commit fails we cancel the last modification
        this.Cancel();
        return false;
    }
    #endregion

    #region ILoopNodeFactory members
    LoopComplexSegment ILoopNodeFactory.ConstructComplexSegment()
    {
        var graphicalSegment = new ComplexGeometry();

        var graphicalPolygon = new Polygon();
        var contour = new Contour();
        
        foreach (var loopVertex in this.Polygon.Vertices)
        {
            // A copy at the current location, with the vertex's chamfer, leaves the vertex's own
            // point (its original location) untouched.
            contour.ContourPoints.Add(new ContourPoint(loopVertex.Location.ToPoint(), (loopVertex.Point.Point as ContourPoint)?.Chamfer));
        }

        // A calculated polygon can include chamfer geometry; only when that fails is a straight
        // polyline built from the vertex locations.
        if(contour.CalculatePolygon(out graphicalPolygon))
        {
            foreach (var segment in graphicalPolygon.ToPolySegment3())
            {
                graphicalSegment.Add(segment);
            }
        }
        else if(contour.ContourPoints.Count > 1)
        {
            //fallback, if the profile is not polygonal
            var vertices = this.Polygon.Vertices;
            Vector3 previousPoint = new (vertices[0].Location.X, vertices[0].Location.Y, vertices[0].Location.Z);
            // Connects consecutive vertices only; no closing edge is added, so with 3 vertices
            // this gives 2 segments.
            for (int i = 1; i < vertices.Count; i++)
            {
                Vector3 point = new (vertices[i].Location.X, vertices[i].Location.Y, vertices[i].Location.Z);
                var segment = new Segment3(previousPoint, point);
                graphicalSegment.Add(segment);
                previousPoint = point;
            }
        }

        // The geometry is created above and never set to null, so a segment object is always
        // returned, possibly with empty geometry.
        if (graphicalSegment is not null)
        {
            return new LoopComplexSegment(this.Polygon, graphicalSegment, this.Configuration);
        }
        else
        {
            return null;
        }
    }

    LoopSegment ILoopNodeFactory.ConstructSegment() => new LoopSegment(this.Polygon, this.Configuration);

    LoopVertex ILoopNodeFactory.ConstructVertex(PolygonPoint polygonPoint) => new LoopVertex(this.Polygon, this.Configuration, polygonPoint);
    
    LoopVertex ILoopNodeFactory.ConstructVertex(Vector3 vertexLocation)
    {
        PolygonPoint polygonPoint = this.GetPolygonPoint(vertexLocation);
        return ((ILoopNodeFactory) this).ConstructVertex(polygonPoint);
    }

    LoopVertex ILoopNodeFactory.ConstructVertex(IPointHandle vertexHandle, Action<LoopNode> doInsert)
    {
        // Wraps the insert callback so that a vertex created from a handle is attached and wired
        // with event handlers right after insertion.
        Action<LoopVertex> newInsert = node =>
                                         {
                                             doInsert(node);
                                             ((ILoopNodeFactory) this).InitializeNode(node);
                                         };

        return LoopVertex.CreateFromHandle(this.Parent, this.Polygon, this.Configuration, GetPolygonPoint(vertexHandle.Location), newInsert, vertexHandle);
    }

    /// <summary>
    /// Nodes are attached through the manipulator manager rather than added directly, then receive
    /// the same event handlers as every other node.
    /// </summary>
    void ILoopNodeFactory.InitializeNode(LoopNode loopNode)
    {
        // Don't add/remove nodes directly. Let the manipulator manager handle it.
        this.ManipulatorManager.Attach(loopNode);
        // Attach node level event handlers
        this.AttachEventHandlers(loopNode);
    }
    #endregion

    #region Manipulator methods

    /// <summary>
    /// The visible polygon is updated according to the manipulated polygon.
    /// </summary>
    internal void Refresh() { this.UpdateView(); }

    /// <summary>
    /// The manipulated polygon is updated according to the displayed polygon.
    /// </summary>
    internal void UpdatePolygon()
    {
        // A full rebuild is needed when the parent object was replaced or the vertex count
        // differs; otherwise the existing vertices are reset in place, which keeps their handles.
        if (!(this.EqualityComparer ?? EqualityComparer<object>.Default).Equals(this.Polygon.Parent, this.Parent) || this.Polygon.Vertices.Count != this.Vertices.Count)
        {
            this.ResetPolygon();
        }
        else
        {
            // Walks the loop vertex by vertex in parallel with the stored points; stops early if
            // the loop runs out before the points do.
            var vertex = (LoopVertex) this.Polygon.FirstOrDefault();
            foreach (Geometry3d.Point point in this.GetPoints())
            {
                vertex.Point.Reset(point);
                vertex = vertex.NextVertex();

                if (vertex == null) break;
            }
        }
    }

    /// <summary>
    /// Reinitializes the polygon manipulator after it had been reallocated.
    /// </summary>
    internal void ResetPolygon()
    {
        // Regenerate handles
        this.Polygon.Reset(this.GetPolygonPoints());
        
        // An open polygon gets a closing node from Reset, so the last node is removed and both
        // ends are turned into end vertices.
        if (!this.Polygon.Requirements.Closed && this.Polygon.Any())
        {
            this.Polygon.Remove(this.Polygon.Last(), false);
            this.ConvertFirstVertex();
            this.ConvertLastVertex();
        }
    }

    /// <summary>
    /// Initializes the polygon manipulator instance.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
            
        // The session must be open before the dimension handler and the insertion setting below
        // are read from it.
        this.ContextualSession = this.Session.OpenContext(SessionName);

        // Install event handlers for changes
        this.ContextualSession.Start<DimensionOrientationTypes>(DimensionVisibilityId,
                                                                dimensionOrientations => this.Configuration.DimensionsConfiguration.VisibleAxes = dimensionOrientations,
                                                                () => this.Configuration.DimensionsConfiguration.VisibleAxes);

        // Loads the saved insertion setting before the polygon is built, so the insertion handles
        // match the saved choice from the start.
        this.LoadInsertionPointFromSession();
        
        // Setting the parent before ResetPolygon makes the next UpdatePolygon see matching parents
        // and avoid a needless rebuild.
        this.Polygon.Parent = this.Parent;
    
        // Initialize the polygon and the profile.
        this.ResetPolygon();        

        // Make sure to show the profile curve for reference.
        this.GraphicsContext.DrawLine(this.Polygon.Segments.Select(h => h.Segment), CurveType.Dotted, null, true);
    }

    /// <summary>
    /// Loads the insertion point creation configuration from the session.
    /// </summary>
    protected void LoadInsertionPointFromSession()
    {
        // When no value is stored, the current insertion setting is kept.
        if (this.ContextualSession.Load(ContextualTools.AllowVertexInsertionTool.Identifier, out bool insertionEnabled))
        {
            // The flag is toggled only when the stored value differs, so the other enabled handle
            // types stay untouched.
            if (insertionEnabled != this.Configuration.EnabledHandleTypes.HasFlag(LoopNodeTypes.InsertionPoint))
            {
                //Invert the insertion enabled flag
                this.Configuration.EnabledHandleTypes ^= LoopNodeTypes.InsertionPoint;
            }
        }
    }
    
    /// <summary>
    /// Creates an arrow graphics.
    /// </summary>
    /// <param name="arrowLocation">The location of the arrow.</param>
    /// <param name="arrowDirection">The direction of the arrow.</param>
    /// <param name="maxSize">The maximum size.</param>
    /// <returns>The arrow graphics object.</returns>
    protected static AdvancedGraphic CreateArrowGraphic(Vector3 arrowLocation, UnitVector3 arrowDirection, double maxSize = double.MaxValue)
    {
        // Arrow length is capped at 60 units; the cone base radius is a quarter of that, e.g. a
        // 40-unit segment gives a 20-unit arrow with radius 5.
        double graphicSize = Min(60d, maxSize);
        return new ConeSegmentGraphic(new Segment3(arrowLocation, arrowDirection, graphicSize), 0.25 * graphicSize, 0d, FaceType.Front);
    }

    /// <summary>
    /// Does anything that is needed to perform updating the graphical output.
    /// </summary>
    protected override void UpdateView()
    {
        this.Polygon.UpdateView();
        this.GraphicsContext.Clear();

        // With no handles enabled nothing else shows the outline, so it is drawn from the stored
        // vertices; for a closed polygon the first point is repeated to draw the closing edge.
        if (this.Configuration.EnabledHandleTypes == LoopNodeTypes.None)
        {
            var points = this.Vertices.Cast<Geometry3d.Point>().Select(point => point.ToVector3()).ToList();
            if (this.Polygon.Requirements.Closed && points.Count > 0)
            {
                points.Add(points.First());
            }

            this.GraphicsContext.DrawLine(points, CurveType.Solid, null, false);
        }

        if (this.Configuration.ShowDirectionGraphic)
        {
            foreach (Segment3 segment in this.Polygon.Segments.Select(h => h.Segment))
            {
                // Limiting the arrow to half the segment length keeps it inside short segments.
                var directionGraphic = CreateArrowGraphic(segment.Origin, segment.Direction, 0.5 * segment.Extent);
                this.GraphicsContext.Draw(directionGraphic);
            }
        }
    }

    /// <summary>
    /// Updates the polygon according to the vertices of the polygon.
    /// </summary>
    protected void UpdatePolygonVertices()
    {
        this.UpdatePolygon();

        // For an open polygon a trailing segment after the last vertex would link the ends, so it
        // is removed.
        if (!this.Polygon.Requirements.Closed && this.Polygon.Last() is LoopSegment)
        {
            this.Polygon.Remove(this.Polygon.Last(), false);
        }
    }

    /// <summary>
    /// Attaches event handlers to a <see cref="LoopNode"/> instance.
    /// </summary>
    /// <param name="node"></param>
    protected void AttachEventHandlers(LoopNode node)
    {
        // All node events are wired here; a segment also reports dimension edits so that typed
        // lengths get applied.
        if (node == null)
            throw new ArgumentNullException(nameof(node));

        node.ContextualToolsRequested += OnContextualToolsRequested;
        node.HighlightChanged += OnNodeHighlightChanged;
        node.DeleteRequested += OnNodeDeletion;
        node.DragStarted += OnNodeDragSessionStarting;
        node.KeyPressed += OnNodeKeyPressed;
        node.SelectionChanged += OnNodeSelectionChanged;
        node.UpdateViewRequired += OnUpdateViewRequired;

        if (node is LoopSegment segment)
        {
            segment.DimensionChanged += OnSegmentDimensionChanged;
        }
    }

    /// <summary>
    /// Returns an array which contains all polygon points.
    /// </summary>
    protected IEnumerable<PolygonPoint> GetPolygonPoints()
    {
        // Initialize the polygon according to the profile (includes polygonal handles)
        return this.GetPoints().Select(point => new PolygonPoint(point));
    }
    #endregion

    #region Utility methods

    /// <summary>
    /// Gets a list of control points of the resulting polygon.
    /// </summary>
    protected abstract IEnumerable<Geometry3d.Point> GetPoints();

    /// <summary>
    /// Gets the polygon point from the vertex location vector.
    /// </summary>
    /// <param name="vertexLocation">The vertex location vector.</param>
    /// <returns>The polygon point.</returns>
    protected abstract PolygonPoint GetPolygonPoint(Vector3 vertexLocation);

    /// <summary>
    /// Applies the changes to the profile.
    /// </summary>
    // ReSharper disable once UnusedParameter.Global
    protected virtual void ApplyChanges(LoopNode loopNode) => this.Commit();

    /// <summary>
    /// Supports the graphical editing of the updated polygon.
    /// </summary>
    /// <param name="sender">Sender <see cref="ILoopNodeDragSession"/> object.</param>
    /// <param name="e">Input arguments.</param>
    // ReSharper disable once ParameterHidesMember
    protected virtual void OnNodeDragSessionOngoing(ILoopNodeDragSession sender, LoopNodeDragEventArgs e) { this.UpdateView(); }
    #endregion

    #region LoopNode events

    private void OnNodeHighlightChanged(LoopNode sender)
    {
        if(sender is OpenLoopEndVertex && this.EndVertexHighlightChanged is not null)
        {
            OpenLoopEndVertex endVertex = (OpenLoopEndVertex)sender;
            int index = -1;
            // Index 0 marks the first end vertex and 1 the last; -1 means the node matches neither
            // end.
            if (sender == this.Polygon.Vertices.First())
            {
                index = 0;
            }
            else if (sender == this.Polygon.Vertices.Last())
            {
                index = 1;
            }

            this.EndVertexHighlightChanged(index, endVertex);
        }
    }

    private IControlsGroup OnContextualToolsRequested(LoopNode sender)
    {
        // Returns an invisible parameterized contextual tool manager.
        var tools = this.Configuration.GetContextualToolsFor(sender).ToList();
        // No control group is opened when the node has no tools, and the caller gets null.
        if (tools.Any())
        {
            var contextualService = this.ControlsManager.OpenContext();
            // Only for model objects is the tool group limited to the parent's runtime type.
            if (this.Parent is ModelObject modelObject)
            {
                contextualService.SupportedTargetTypes = this.Parent.GetType().AsArray();
            }        
            foreach (ControlBase tool in tools)
            {
                contextualService.Add(tool);
            }

            return contextualService;
        }

        return null;
    }

    private bool OnNodeKeyPressed(LoopNode sender, Keys pressedKey)
    {
        List<IContextualTool> tools = new List<IContextualTool>();

        // Order of checks matters: OpenLoopEndVertex is tested before LoopVertex so end vertices
        // get their own tool set rather than the general vertex tools.
        if (sender is OpenLoopEndVertex)
            tools.AddRange(this.Tools.EndVertex.Where(tool => tool.Accelerator == pressedKey));
        else if (sender is LoopVertex)
            tools.AddRange(this.Tools.Vertex.Where(tool => tool.Accelerator == pressedKey));
        else if (sender is LoopSegment)
            tools.AddRange(this.Tools.Segment.Where(tool => tool.Accelerator == pressedKey));
        else if (sender is LoopComplexSegment)
            tools.AddRange(this.Tools.ComplexSegment.Where(tool => tool.Accelerator == pressedKey));

        tools.AddRange(this.Tools.Common.Where(tool => tool.Accelerator == pressedKey));

        // A shortcut runs only when exactly one tool matches it; zero or several matches leave the
        // key unhandled.
        return tools.Count == 1 && tools[0].InvokeByAccelerator(sender, pressedKey);
    }

    private void OnNodeSelectionChanged(LoopNode loopNode)
    {
        // Notify listeners
        this.NodeSelectionChanged.Raise(loopNode);
    }

    private void OnUpdateViewRequired()
    {
        this.UpdateViewRequired.Raise();
    }
    #endregion

    #region LoopNodeDragSession events

    private void OnNodeDragSessionStarting(LoopNode sender, ILoopNodeDragSession dragSession, InputModifiers inputModifiers)
    {
        // Install event handlers for editing and finalizing the graphical loops.
        dragSession.Ongoing += this.OnNodeDragSessionOngoing;
        dragSession.Ended += this.OnNodeDragSessionEnded;
        // Removes a location-change handler from an earlier drag so edits are not applied twice
        // while dragging; it is added back when the drag ends.
        dragSession.LocationChanged -= this.OnNodeLocationChanged;

        this.AltDragging = inputModifiers.HasFlag(InputModifiers.Alt);
        // Copy-dragging with Ctrl only takes effect when the polygon allows it; Alt needs no such
        // permission.
        this.CtrlDragging = inputModifiers.HasFlag(InputModifiers.Ctrl) && this.Configuration.AllowCtrlDragCopy;

        if(sender is LoopSegment or LoopComplexSegment && (this.CtrlDragging || this.AltDragging))
        {
            this.OnModifiedDragStarting?.Invoke(sender, EventArgs.Empty);
        }

        // Stores the start position of a complex segment so a copy drag can refer back to where
        // the geometry was.
        if(sender is LoopComplexSegment && this.CtrlDragging)
        {
            (sender as LoopComplexSegment).OriginalLocation = (sender as LoopComplexSegment).ComplexGeometry.Location;
        }

        if (sender is OpenLoopEndVertex endVertex && this.EndVertexDragStarting is not null)
        {
            int index = -1;
            if (sender == this.Polygon.Vertices.First())
            {
                index = 0;
            }
            else if (sender == this.Polygon.Vertices.Last())
            {
                index = 1;
            }

            this.EndVertexDragStarting(index, endVertex);
        }
    }

    private void OnNodeDragSessionEnded(ILoopNodeDragSession sender, LoopNodeDragEventArgs e)
    {
        this.UpdateView();
        // An interrupted drag drops its changes by reloading the stored vertices instead of
        // committing.
        if (e.Interrupted)
        {
            this.Cancel();
        }
        else
        {
            if (sender is LoopSegmentDragSession or LoopComplexSegmentDragSession && (this.CtrlDragging || this.AltDragging))
            {
                this.OnModifiedDragEnded?.Invoke(sender, e);
            }

            // This check always passes here because the interrupted case is handled above.
            if (!e.Interrupted)
            {
                this.ApplyChanges(e.Node);

                //Adding back for dimension editing later on
                sender.LocationChanged += this.OnNodeLocationChanged;
            }
        }

        // Committing or cancelling can rebuild nodes, so both ends of an open polygon are
        // converted again to keep them as end vertices.
        this.ConvertFirstAndEndVertices();

        // Modifier flags apply to one drag only and are cleared whatever way it ended.
        this.CtrlDragging = false;
        this.AltDragging = false;
    }

    private void OnSegmentDimensionChanged(object sender, LoopSegment loopSegment)
    {
        this.UpdateView();
        this.ApplyChanges(loopSegment);
        this.ConvertFirstAndEndVertices();
    }

    private void ConvertFirstAndEndVertices()
    {
        if(!this.Polygon.Requirements.Closed)
        {
            this.ConvertFirstVertex();
            this.ConvertLastVertex();
        }
    }

    private void OnNodeLocationChanged(LoopNode node)
    {
        this.ApplyChanges(node);
        this.ConvertFirstAndEndVertices();
    }
    #endregion

    #region Vertex deletion specific methods
        
    private void OnNodeDeletion(LoopNode sender, LoopNodeEventArgs eventArgs)
    {
        // Removal is allowed only if enough vertices remain; e.g. with 4 vertices, a minimum of 3
        // and 1 deleted, 3 remain and the removal goes ahead.
        if ((this.Polygon.Vertices.Count - eventArgs.Vertices.Count) >= this.Polygon.Requirements.MinimumVertexCount)
        {
            eventArgs.Vertices.ForEach(vertex => this.Polygon.Remove(vertex, true));

            // Update the profile
            if (this.Commit())
            {
                // After a commit the manipulator may have been taken down, so no event is raised
                // and no rebuild is done in that case.
                if (!this.Initialized) return;

                // Notify main instance about the deletion
                this.NodeDeleted.Raise(sender, eventArgs);

                // The LoopNode instance will no longer be useful!
                this.ResetPolygon();
            }
            else
            {
                // Restore object
                eventArgs.Cancel = true;
            }
        }
        else if (this.Configuration.AllowPolygonDelete)
        {
            // Remove all
            foreach (var vertex in this.Polygon.Vertices)
                this.Polygon.Remove(vertex, true);

            // Update the profile; a failed commit restores the object
            if (!this.Commit())
            {
                eventArgs.Cancel = true;
                return;
            }

            if (!this.Initialized) return;

            // Notify main instance about the deletion
            this.NodeDeleted.Raise(sender, eventArgs);
        }
        else
        {
            // Restore object
            eventArgs.Cancel = true;
        }
    }
    #endregion
    private OpenLoopEndVertex ConvertToEndVertex(LoopVertex vertex)
    {
        // Calling this on a vertex that is already an end vertex returns it unchanged, so repeated
        // conversion is harmless.
        if (vertex is OpenLoopEndVertex openLoopEndVertex)
            return openLoopEndVertex;
            
        if (!vertex.Initialized)
            throw new ArgumentException("Only initialized LoopVertex instances can be converted.");

        // The replacement gets handlers and is attached before the old vertex is disposed, so the
        // node is never left without a live handle.
        var newVertex = new OpenLoopEndVertex(vertex);
        this.AttachEventHandlers(newVertex);
        this.ManipulatorManager.Attach(newVertex);

        //The old vertex is disposed and removed from the related manipulator managed.
        vertex.Dispose();

        return newVertex;
    }

    private void ConvertFirstVertex()
    {
        var node = this.Polygon.First();
        // Skips nodes that are not initialized yet, because ConvertToEndVertex would throw for
        // them.
        if (node.Initialized)
        {
            // Writing through the link swaps the converted vertex into the same place in the loop.
            node.Link.Value = ConvertToEndVertex(node as LoopVertex);
        }
    }

    private void ConvertLastVertex()
    {
        // Assumes the last node is a vertex; a trailing segment would reach ConvertToEndVertex as
        // null.
        var node = this.Polygon.Last();
        if (node.Initialized)
        {
            node.Link.Value = ConvertToEndVertex(node as LoopVertex);
        }
    }

}

/// <summary>
/// Encapsulates a polygon manipulator that supports profiles.
/// </summary>
/// <typeparam name="TPoint">The profile point type.</typeparam>
public abstract class PolygonManipulatorBase<TPoint> : PolygonManipulatorBase
    where TPoint : Geometry3d.Point, new()
{
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="PolygonManipulatorBase{TPoint}"/> class.
    /// </summary>
    /// <param name="closed">Determines whether the polygon will be closed or not.</param>
    /// <param name="parent">The object which the manipulator will manipulate.</param>
    protected PolygonManipulatorBase(bool closed, object parent) : base(closed, parent)
    {
        // Install event handlers for changes
        NodeDeleted += OnNodeDeleted;

        // Enable support for non-polygonal contour points.
        if (typeof(TPoint) == typeof(ContourPoint))
            Configuration.Vertex.Add(new ChamferPropertiesTool(Commit));
    }
    #endregion

    #region Utility methods

    /// <inheritdoc/>
    protected override IEnumerable<Geometry3d.Point> GetPoints()
    {
        // Initialize the polygon according to the profile (includes polygonal handles)
        return this.Vertices.Cast<TPoint>();
    }

    /// <inheritdoc/>
    protected override PolygonPoint GetPolygonPoint(Vector3 vertexLocation) => PolygonPoint.CreateNew<TPoint>(vertexLocation);

    /// <summary>
    /// Runs through NodeDeleted, which is raised after a successful commit of the deletion.
    /// </summary>
    private void OnNodeDeleted(LoopNode loopNode, LoopNodeEventArgs loopNodeEventArgs)
    {
        // Avoid changes during polygon reset
        if (this.Polygon.Vertices.Count < this.Polygon.Requirements.MinimumVertexCount)
            return;

        // Only open polygons of contour points are affected.
        if (!this.Polygon.Requirements.Closed && typeof(TPoint) == typeof(ContourPoint))
        {
            // Only contour points carry chamfers; any other point type makes these null and the
            // reset is skipped.
            var first = this.Polygon.Vertices.First().Point.Point as ContourPoint;
            var last = this.Polygon.Vertices.Last().Point.Point as ContourPoint;
            if (first != null && last != null)
            {
                // Reset the end points to linear, after an item deletion.
                if (first.Chamfer.Type != Chamfer.ChamferTypeEnum.CHAMFER_NONE || last.Chamfer.Type != Chamfer.ChamferTypeEnum.CHAMFER_NONE)
                {
                    // Chamfers on open ends cannot attach to a neighbour, so after a deletion both
                    // ends become plain corners and are committed again.
                    first.Chamfer.Type = last.Chamfer.Type = Chamfer.ChamferTypeEnum.CHAMFER_NONE;
                    this.Polygon.Vertices.First().Point.Modified = this.Polygon.Vertices.Last().Point.Modified = true;
                    this.Commit();
                }

            }
        }
    }
    #endregion
}
