/*
 * Lets a user edit a rectangle in a plane, held as four corners in Vertices, in three ways: by
 * dragging corner handles, by dragging edge handles, or by editing edge dimensions. During a drag
 * only the handle locations move, as a preview, and MatchRectangleSegmentsToPoints makes the edges
 * follow the corners. When a drag or edit ends, the new positions are written into Vertices.
 * ValidateProfile then recomputes the two edge axes, every handle is refreshed, and OnModify
 * reports the change. Each change is given per vertex as signed distances along direction01 and
 * direction03, and moving away from the opposite edge counts as positive. Handles are created in
 * OnInitialize, which does nothing unless the profile validated.
 */
using System.Collections.Generic;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Manipulator = Tekla.BIM.DirectManipulation.Services.Manipulators.Manipulator;
using IHandle = Tekla.BIM.DirectManipulation.Services.Interaction.IHandle;
using IPointHandle = Tekla.BIM.DirectManipulation.Services.Interaction.IPointHandle;
namespace QuavoVan.Common.ProfileEditing;

public class RectangleManipulator : Manipulator
{
    #region Methods

    /// <summary>
    /// Puts one vertex index and its two changes into single-item lists, so segment and corner
    /// drags report in the same multi-vertex form as dimension edits.
    /// </summary>
    private static ModifiedEventArgs CreateModifiedEventArgsForOneVertex(
        int manipulatorTag, int movingVertex, double dimension01Change, double dimension03Change)
    {
        
        var movingVertices = new List<int> { movingVertex };
        var dimension01Changes =  new List<double> { dimension01Change };
        var dimension03Changes =  new List<double> { dimension03Change };
        return new ModifiedEventArgs(manipulatorTag, movingVertices, dimension01Changes, dimension03Changes);
    }
    
    /// <summary>
    /// Validation runs first because it recomputes direction01 and direction03 from the current
    /// Vertices, and the toleration lines below are built from them. Each edge slides along the
    /// other axis, so it moves perpendicular to itself: edge 0 (V0–V1) along direction03, edge 1
    /// (V1–V2) along -direction01, edge 2 (V3–V2) along -direction03, and edge 3 (V0–V3) along
    /// direction01. If validation fails, the handles keep their old positions.
    /// </summary>
    private void UpdatePointHandlesAndRectangleSegments(bool forceUpdate)
    {
        ValidateProfile();

        if (!ProfileValid)
            return;
        
        UpdatePointHandle(Vertices[0], 0);
        UpdatePointHandle(Vertices[1], 1);
        UpdatePointHandle(Vertices[2], 2);
        UpdatePointHandle(Vertices[3], 3);
        
        UpdateRectangleSegment(new Segment3(Vertices[0], Vertices[1]), new Line3(Vertices[0], direction03), 0, forceUpdate);
        UpdateRectangleSegment(new Segment3(Vertices[1], Vertices[2]), new Line3(Vertices[1], -direction01), 1, forceUpdate);
        UpdateRectangleSegment(new Segment3(Vertices[3], Vertices[2]), new Line3(Vertices[2], -direction03), 2, forceUpdate);
        UpdateRectangleSegment(new Segment3(Vertices[0], Vertices[3]), new Line3(Vertices[3], direction01), 3, forceUpdate);
    }

    private void InvokeOnModify(ModifiedEventArgs eventArgs) => OnModify?.Invoke(this, eventArgs);

    /// <summary>
    /// direction01 is the unit vector from V1 toward V0, and direction03 is the unit vector from V3
    /// toward V0. When one of those edges has zero length, its direction is rebuilt as the unit
    /// cross product of the other direction with Normal. ProfileValid stays false when both edges
    /// have zero length, or when the list is null or does not hold exactly four points.
    /// </summary>
    private void ValidateProfile()
    {
        ProfileValid = false;
        
        if (Vertices == null || Vertices.Count != 4)
            return;

        if ((Vertices[0] - Vertices[1]).TryGetNormalized(out direction01))
        {
            if ((Vertices[0] - Vertices[3]).TryGetNormalized(out direction03))
            {
                ProfileValid = true;
            }
            else if (direction01.TryGetUnitCross(Normal, out direction03))
            {
                ProfileValid = true;
            }
        }
        else if ((Vertices[0] - Vertices[3]).TryGetNormalized(out direction03) &&
                 direction03.TryGetUnitCross(Normal, out direction01))
        {
            ProfileValid = true;
        }
    }

    /// <summary>
    /// Previews a dimension edit. For edges 0 and 2, which run along direction01, the start move
    /// shifts V0 and V3 and the end move shifts V1 and V2, so both parallel edges stretch together.
    /// For edges 1 and 3, the start move shifts V0 and V1 and the end move shifts V2 and V3. A
    /// rejected edit snaps the handles back to Vertices with a forced redraw.
    /// </summary>
    private void OnDimensionChangeOngoing(Tekla.BIM.DirectManipulation.Services.Manipulators.DimensionManipulatorBase dimension)
    {
        int handleTag = (int)dimension.Tag;

        if (TryGetStartAndEndPointMoves(dimension, out var startPointMove, out var endPointMove))
        {
            if (handleTag == 0 || handleTag == 2)
            {
                pointHandles[0].Location = Vertices[0] + startPointMove;
                pointHandles[1].Location = Vertices[1] + endPointMove;
                pointHandles[2].Location = Vertices[2] + endPointMove;
                pointHandles[3].Location = Vertices[3] + startPointMove;
            }
            else if (handleTag == 1 || handleTag == 3)
            {
                pointHandles[0].Location = Vertices[0] + startPointMove;
                pointHandles[1].Location = Vertices[1] + startPointMove;
                pointHandles[2].Location = Vertices[2] + endPointMove;
                pointHandles[3].Location = Vertices[3] + endPointMove;
            }

            MatchRectangleSegmentsToPoints();
        }
        else
        {
            UpdatePointHandlesAndRectangleSegments(true);
        }
    }

    /// <summary>
    /// The moves must be measured before Vertices is overwritten, because they compare the
    /// dimension with the edge rebuilt from Vertices; after the copy the two would match and both
    /// moves would be zero. On a rejected edit the moves are zero, so no event is raised.
    /// </summary>
    private void OnDimensionChanged(Tekla.BIM.DirectManipulation.Services.Manipulators.DimensionManipulatorBase dimension)
    {
        int handleTag = (int)dimension.Tag;

        TryGetStartAndEndPointMoves(dimension, out var startPointMove, out var endPointMove);

        Vertices[0] = pointHandles[0].Location;
        Vertices[1] = pointHandles[1].Location;
        Vertices[2] = pointHandles[2].Location;
        Vertices[3] = pointHandles[3].Location;
        UpdatePointHandlesAndRectangleSegments(true);

        if (handleTag == 0 || handleTag == 2)
        {
            OnDimension0Or2Changed(startPointMove, endPointMove);
        }
        else if (handleTag == 1 || handleTag == 3)
        {
            OnDimension1Or3Changed(startPointMove, endPointMove);
        }
    }

    /// <summary>
    /// A start move shifted V0 and V3 and is reported as vertex 3. An end move shifted V1 and V2
    /// and is reported as vertex 1. Moves shorter than the model distance tolerance are dropped.
    /// Example: take V0 (1000,0,0), V1 at the origin, V2 (0,500,0) and V3 (1000,500,0), so
    /// direction01 is (1,0,0). Editing edge 0 so that it starts at (1200,0,0) gives a start move of
    /// (200,0,0), and vertex 3 is reported with a direction01 change of 200.
    /// </summary>
    private void OnDimension0Or2Changed(Vector3 startPointMove, Vector3 endPointMove)
    {
        var movingVertices = new List<int>();
        var dimension01Changes = new List<double>();
        var dimension03Changes = new List<double>();

        if (startPointMove.Length >= GeometryTolerance.Model.Distance)
        {
            movingVertices.Add(3);
            dimension01Changes.Add(startPointMove.Dot(direction01));
            dimension03Changes.Add(0.0);
        }

        if (endPointMove.Length >= GeometryTolerance.Model.Distance)
        {
            movingVertices.Add(1);
            dimension01Changes.Add(endPointMove.Dot(-direction01));
            dimension03Changes.Add(0.0);
        }

        if (movingVertices.Count > 0)
        {
            InvokeOnModify(new ModifiedEventArgs(RectangleTag, movingVertices, dimension01Changes, dimension03Changes));
        }
    }

    /// <summary>
    /// Works like the edge 0 or 2 case, but along direction03. A start move (V0 and V1) is reported
    /// as vertex 0, and an end move (V2 and V3) as vertex 2.
    /// </summary>
    private void OnDimension1Or3Changed(Vector3 startPointMove, Vector3 endPointMove)
    {
        var movingVertices = new List<int>();
        var dimension01Changes = new List<double>();
        var dimension03Changes = new List<double>();

        if (startPointMove.Length >= GeometryTolerance.Model.Distance)
        {
            movingVertices.Add(0);
            dimension01Changes.Add(0.0);
            dimension03Changes.Add(startPointMove.Dot(direction03));
        }

        if (endPointMove.Length >= GeometryTolerance.Model.Distance)
        {
            movingVertices.Add(2);
            dimension01Changes.Add(0.0);
            dimension03Changes.Add(endPointMove.Dot(-direction03));
        }

        if (movingVertices.Count > 0)
        {
            InvokeOnModify(new ModifiedEventArgs(RectangleTag, movingVertices, dimension01Changes, dimension03Changes));
        }
    }

    /// <summary>
    /// For tags 0 to 3, the committed edge is rebuilt from Vertices with the same point order the
    /// edge handles use. Each end's move is that end's offset from the edited dimension segment.
    /// For any other tag the dimension is compared with itself, which gives zero moves. The edit is
    /// rejected with zero moves if the dimension now points against the edge or is shorter than 1.
    /// </summary>
    private bool TryGetStartAndEndPointMoves(Tekla.BIM.DirectManipulation.Services.Manipulators.DimensionManipulatorBase dimension,
        out Vector3 startPointMove,
        out Vector3 endPointMove)
    {
        int handleTag = (int)dimension.Tag;

        Segment3 fullSegment = dimension.Segment;

        switch (handleTag)
        {
            case 0:
                fullSegment = new Segment3(Vertices[0], Vertices[1]);
                break;
            case 1:
                fullSegment = new Segment3(Vertices[1], Vertices[2]);
                break;
            case 2:
                fullSegment = new Segment3(Vertices[3], Vertices[2]);
                break;
            case 3:
                fullSegment = new Segment3(Vertices[0], Vertices[3]);
                break;
        }

        var fullDir = fullSegment.Direction;

        if (fullDir.Dot(dimension.Segment.Direction) < 0 || dimension.Segment.Length() < 1)
        {
            startPointMove = Vector3.Zero;
            endPointMove = Vector3.Zero;
            return false;
        }

        startPointMove = dimension.Segment.NegativeEnd - fullSegment.NegativeEnd;
        endPointMove = dimension.Segment.PositiveEnd - fullSegment.PositiveEnd;

        return true;
    }

    /// <summary>
    /// Redraws the four edges from the current corner handle locations without touching Vertices,
    /// so previews show the edges following the corners.
    /// </summary>
    private void MatchRectangleSegmentsToPoints()
    {
        using (rectangleSegments[0].BeginUpdate())
        {
            rectangleSegments[0].StartPoint = pointHandles[0].Location;
            rectangleSegments[0].EndPoint = pointHandles[1].Location;
        }

        using (rectangleSegments[1].BeginUpdate())
        {
            rectangleSegments[1].StartPoint = pointHandles[1].Location;
            rectangleSegments[1].EndPoint = pointHandles[2].Location;
        }

        using (rectangleSegments[2].BeginUpdate())
        {
            rectangleSegments[2].StartPoint = pointHandles[3].Location;
            rectangleSegments[2].EndPoint = pointHandles[2].Location;
        }

        using (rectangleSegments[3].BeginUpdate())
        {
            rectangleSegments[3].StartPoint = pointHandles[0].Location;
            rectangleSegments[3].EndPoint = pointHandles[3].Location;
        }
    }

    /// <summary>
    /// Typed offsets move along the toleration line and are measured from Vertices[(handleNumber +
    /// 2) % 4], a corner that is not on this edge: edge 0 uses V2, edge 1 uses V3, edge 2 uses V0
    /// and edge 3 uses V1. The handle is attached and then stored at handleNumber, the index that
    /// later refreshes use.
    /// </summary>
    private void ConfigureRectangleSegment(Segment3 segment, Line3 tolerationLine, int handleNumber)
    {
        var segHandle = new RectangleSegment(Parent, segment, tolerationLine, handleNumber)
        {
            DragConfiguration =
            {
                DrawTolerationBehavior = false,
                NumericInput =
                {
                    OffsetDirection = tolerationLine.Direction,
                    OffsetAbsoluteReference = Vertices[(handleNumber + 2) % 4],
                    Enabled = true
                },
                Snapping =
                {
                    Limiter = new RectangleLimiter(Vertices, handleNumber)
                }
            }
        };

        // DragOngoing and DimensionChangeOngoing only preview a change; the other three events
        // commit it.
        segHandle.DragOngoing += OnSegmentHandleDragOngoing;
        segHandle.DragEnded += OnSegmentHandleDragEnded;
        segHandle.LocationChanged += OnSegmentHandleLocationChanged;
        segHandle.DimensionChangeOngoing += OnDimensionChangeOngoing;
        segHandle.DimensionChanged += OnDimensionChanged;
        ManipulatorManager.Attach(segHandle);

        rectangleSegments[handleNumber] = segHandle;
    }

    /// <summary>
    /// The limiter and offset reference are rebuilt from the current Vertices on every refresh, so
    /// snapping and typed offsets follow the new shape. forceUpdate is false only when this is
    /// called from UpdateView.
    /// </summary>
    private void UpdateRectangleSegment(Segment3 segment, Line3 tolerationLine, int handleNumber, bool forceUpdate)
    {
        RectangleSegment segHandle = rectangleSegments[handleNumber];

        using (segHandle.BeginUpdate())
        {
            segHandle.StartPoint = segment.NegativeEnd;
            segHandle.EndPoint = segment.PositiveEnd;

            segHandle.DragConfiguration.Snapping.SetTolerationBehavior(tolerationLine);
            segHandle.DragConfiguration.NumericInput.OffsetDirection = tolerationLine.Direction;
            segHandle.DragConfiguration.NumericInput.OffsetAbsoluteReference = Vertices[(handleNumber + 2) % 4];
            segHandle.DragConfiguration.Snapping.Limiter = new RectangleLimiter(Vertices, handleNumber);

            segHandle.TolerationLine = tolerationLine;
        }

        if (forceUpdate)
            segHandle.ForceUpdate();
    }

    void OnSegmentHandleLocationChanged(IHandle sender, Tekla.BIM.DirectManipulation.Services.Interaction.HandleLocationChangedEventArgs eventArgs) => OnSegmentHandleMoved((int)sender.Tag, eventArgs.Translation);
    void OnSegmentHandleDragEnded(IHandle sender, Tekla.BIM.DirectManipulation.Services.Interaction.HandleDragEndedEventArgs eventArgs) => OnSegmentHandleMoved((int)sender.Tag, eventArgs.Translation);

    /// <summary>
    /// Edge n owns vertices n and n+1, with edge 3 wrapping around to vertex 0. Both corners shift
    /// by the same translation, so the edge stays parallel to itself. Handles and axes are
    /// refreshed before the event is raised.
    /// </summary>
    private void OnSegmentHandleMoved(int handleTag, Vector3 translation)
    {
        int nextHandleTag = handleTag == 3 ? 0 : handleTag + 1;
        Vertices[handleTag] += translation;
        Vertices[nextHandleTag] += translation;
        UpdatePointHandlesAndRectangleSegments(true);

        var eventArgs = GetModifiedEventArgsWhenSegmentHandleMoved(handleTag, translation);
        if (eventArgs != null)
            InvokeOnModify(eventArgs);
    }

    /// <summary>
    /// Each case keeps only the part of the translation along the axis perpendicular to the edge.
    /// Example: with V3 at y = 500, dragging edge 0 (at y = 0) by (0,−50,0) gives direction03
    /// (0,−1,0), so vertex 0 is reported with a direction03 change of 50. Tags outside 0 to 3 give
    /// null, and then no event is raised.
    /// </summary>
    private ModifiedEventArgs GetModifiedEventArgsWhenSegmentHandleMoved(int handleTag, Vector3 translation)
    {
        ModifiedEventArgs eventArgs = null;
        switch (handleTag)
        {
            case 0:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag, 0.0, translation.Dot(direction03));
                break;
            case 1:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag, translation.Dot(-direction01), 0.0);
                break;
            case 2:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag, 0.0, translation.Dot(-direction03));
                break;
            case 3:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag, translation.Dot(direction01), 0.0);
                break;
        }

        return eventArgs;
    }

    /// <summary>
    /// Moves only the two corner handles of the dragged edge; Vertices is left unchanged until the
    /// drag ends.
    /// </summary>
    private void OnSegmentHandleDragOngoing(IHandle sender, Tekla.BIM.DirectManipulation.Services.Interaction.HandleDragEventArgs eventArgs)
    {
        int handleTag = (int)sender.Tag;
        int nextHandleTag = handleTag == 3 ? 0 : handleTag + 1;
        pointHandles[handleTag].Location = Vertices[handleTag] + eventArgs.Translation;
        pointHandles[nextHandleTag].Location = Vertices[nextHandleTag] + eventArgs.Translation;
        MatchRectangleSegmentsToPoints();
    }

    /// <summary>
    /// The handle moves in the rectangle's plane through its own location. Its Tag holds the vertex
    /// index, which the drag handlers use to find its neighbours.
    /// </summary>
    private void ConfigurePointHandle(Vector3 location, int handleNumber)
    {
        var plane = new Plane3(Normal, location);
        var pointHandle = HandleInteractor.CreatePointHandle(
            location,
            default(Tekla.BIM.DirectManipulation.Services.Interaction.HandleLocationType),
            default(Tekla.BIM.DirectManipulation.Services.Interaction.HandleTargetType),
            plane,
            default(Tekla.BIM.DirectManipulation.Services.Interaction.HandleCursorType));

        pointHandle.DragConfiguration.Snapping.Limiter = new RectangleLimiter(Vertices, handleNumber);

        pointHandle.Tag = handleNumber;
        pointHandle.Events.DragOngoing += OnPointHandleDragOngoing;
        pointHandle.Events.DragEnded += OnPointHandleDragEnded;

        pointHandles[handleNumber] = pointHandle;
    }

    private void UpdatePointHandle(Vector3 location, int handleNumber)
    {
        var handle = pointHandles[handleNumber];
        handle.Location = location;
        
        handle.DragConfiguration.Snapping.SetTolerationBehavior(new Plane3(Normal, location));
        handle.DragConfiguration.Snapping.Limiter = new RectangleLimiter(Vertices, handleNumber);
    }

    /// <summary>
    /// When point is dropped, it is snapped or aligned to neighbour point's direction.
    /// Ensure original perpendicular direction.
    /// </summary>
    private void OnPointHandleDragEnded(IHandle sender, Tekla.BIM.DirectManipulation.Services.Interaction.HandleDragEndedEventArgs eventArgs)
    {
        int handleTag = (int)sender.Tag;
        int previousHandleTag = handleTag == 0 ? 3 : handleTag - 1;
        int nextHandleTag = handleTag == 3 ? 0 : handleTag + 1;

        Vertices[handleTag] += eventArgs.Translation;
        // The dragged corner takes the full move. The neighbour it shares an edge with along
        // direction03 takes only the direction01 part. The neighbour it shares an edge with along
        // direction01 takes only the direction03 part. This keeps the opposite corner fixed.
        // Example: moving V0 (1000,0,0) by (100,−50,0), with direction01 (1,0,0) and direction03
        // (0,−1,0), moves V3 by (100,0,0) and V1 by (0,−50,0), while V2 stays where it is.
        if (handleTag == 0 || handleTag == 2)
        {
            Vertices[previousHandleTag] +=
                direction01 * eventArgs.Translation.Dot(direction01);
            Vertices[nextHandleTag] +=
                direction03 * eventArgs.Translation.Dot(direction03);
        }
        else
        {
            Vertices[previousHandleTag] +=
                direction03 * eventArgs.Translation.Dot(direction03);
            Vertices[nextHandleTag] +=
                direction01 * eventArgs.Translation.Dot(direction01);
        }

        UpdatePointHandlesAndRectangleSegments(true);

        var eventArgsOut =
            GetModifiedEventArgsWhenPointHandleDragEnded(handleTag, eventArgs.Translation);
        if (eventArgsOut != null)
            InvokeOnModify(eventArgsOut);
    }

    /// <summary>
    /// Signs are chosen so that moving away from the opposite corner is positive on both axes. In
    /// the example above, vertex 0 reports a direction01 change of 100 and a direction03 change of
    /// 50.
    /// </summary>
    private ModifiedEventArgs GetModifiedEventArgsWhenPointHandleDragEnded(int handleTag, Vector3 translation)
    {
        ModifiedEventArgs eventArgs = null;
        switch (handleTag)
        {
            case 0:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag,
                    translation.Dot(direction01), translation.Dot(direction03));
                break;
            case 1:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag,
                    translation.Dot(-direction01), translation.Dot(direction03));
                break;
            case 2:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag,
                    translation.Dot(-direction01), translation.Dot(-direction03));
                break;
            case 3:
                eventArgs = CreateModifiedEventArgsForOneVertex(RectangleTag, handleTag,
                    translation.Dot(direction01), translation.Dot(-direction03));
                break;
        }

        return eventArgs;
    }
    
    /// <summary>
    /// Applies the same neighbour rule as OnPointHandleDragEnded, but to handle locations only.
    /// </summary>
    private void OnPointHandleDragOngoing(IHandle sender, Tekla.BIM.DirectManipulation.Services.Interaction.HandleDragEventArgs eventArgs)
    {
        int handleTag = (int)sender.Tag;
        int previousHandleTag = handleTag == 0 ? 3 : handleTag - 1;
        int nextHandleTag = handleTag == 3 ? 0 : handleTag + 1;

        pointHandles[handleTag].Location = Vertices[handleTag] + eventArgs.Translation;
        if (handleTag == 0 || handleTag == 2)
        {
            pointHandles[previousHandleTag].Location = Vertices[previousHandleTag] +
                                                       direction01 * eventArgs.Translation.Dot(direction01);
            pointHandles[nextHandleTag].Location = Vertices[nextHandleTag] +
                                                   direction03 * eventArgs.Translation.Dot(direction03);
        }
        else
        {
            pointHandles[previousHandleTag].Location = Vertices[previousHandleTag] +
                                                       direction03 * eventArgs.Translation.Dot(direction03);
            pointHandles[nextHandleTag].Location = Vertices[nextHandleTag] +
                                                   direction01 * eventArgs.Translation.Dot(direction01);
        }

        MatchRectangleSegmentsToPoints();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Set by ValidateProfile and recomputed after each committed change. The drag previews and
    /// event builders read them.
    /// </summary>
    private UnitVector3 direction01;
    private UnitVector3 direction03;
    private UnitVector3 rectangleNormal;
    private List<Vector3> rectangleVertices;
    private readonly IPointHandle[] pointHandles = new IPointHandle[4];
    /// <summary>
    /// Indexed by edge: 0 is V0–V1, 1 is V1–V2, 2 is V3–V2 and 3 is V0–V3.
    /// </summary>
    private readonly RectangleSegment[] rectangleSegments = new RectangleSegment[4];
    /// <summary>
    /// Passed as the first argument of every ModifiedEventArgs raised here.
    /// </summary>
    public int RectangleTag { get; private set; }
    /// <summary>
    /// Assigning null, or a list without exactly four points, is ignored and keeps the previous
    /// list.
    /// </summary>
    public List<Vector3> Vertices
    {
        get => rectangleVertices;
        set
        {
            if (value != null && value.Count == 4)
            {
                SetValueAndUpdateView(ref rectangleVertices, value);
            }
        }
    }

    public UnitVector3 Normal
    {
        get => rectangleNormal;
        set
        {
            SetValueAndUpdateView(ref rectangleNormal, value);
        }
    }

    public event ModifiedEvent OnModify;

    public bool ProfileValid { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// If the vertex list is missing or the wrong size, the constructor returns early. Vertices
    /// then stays null and ProfileValid stays false, so OnInitialize creates no handles. A valid
    /// caller list is copied into a new list.
    /// </summary>
    public RectangleManipulator(object parent, IList<Vector3> vertices, UnitVector3 normal, int tag)
        : base(parent)
    {
        if (vertices == null || vertices.Count != 4)
            return;
        
        Vertices = new List<Vector3>(vertices);
        Normal = normal;
        RectangleTag = tag;
        ValidateProfile();
    }

    /// <summary>
    /// Builds the handles with the same edge layout and toleration lines that
    /// UpdatePointHandlesAndRectangleSegments later refreshes.
    /// </summary>
    protected override void OnInitialize()
    {
        if (!ProfileValid)
            return;

        ConfigurePointHandle(Vertices[0], 0);
        ConfigurePointHandle(Vertices[1], 1);
        ConfigurePointHandle(Vertices[2], 2);
        ConfigurePointHandle(Vertices[3], 3);

        ConfigureRectangleSegment(new Segment3(Vertices[0], Vertices[1]), new Line3(Vertices[0], direction03), 0);
        ConfigureRectangleSegment(new Segment3(Vertices[1], Vertices[2]), new Line3(Vertices[1], -direction01), 1);
        ConfigureRectangleSegment(new Segment3(Vertices[3], Vertices[2]), new Line3(Vertices[2], -direction03), 2);
        ConfigureRectangleSegment(new Segment3(Vertices[0], Vertices[3]), new Line3(Vertices[3], direction01), 3);
    }

    /// <summary>
    /// Runs when Vertices or Normal is set. No forced redraw happens here, unlike the updates
    /// after a drag or typed change and the rollback after a rejected dimension edit.
    /// </summary>
    protected override void UpdateView() => UpdatePointHandlesAndRectangleSegments(false);

    #endregion
}
