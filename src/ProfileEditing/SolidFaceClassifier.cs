using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Classifies solid faces for direct modification.
    /// </summary>
    public class SolidFaceClassifier : Manipulator
    {
        /// <summary>
        /// Holds one list per face type; a face split into several facets gets one handle per facet
        /// under the same type.
        /// </summary>
        private readonly Dictionary<SolidFaceType, List<IFaceHandle>> faceHandles;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolidFaceClassifier" /> class.
        /// </summary>
        /// <param name="target">The target <see cref="PolyBeam" />.</param>
        public SolidFaceClassifier(PolyBeam target)
            : base(target)
        {
            // Capacity six matches the six face types filled in by Classify.
            faceHandles = new Dictionary<SolidFaceType, List<IFaceHandle>>(6);
        }

        /// <summary>
        /// Classifies solid faces
        /// Find Top, Left, Right, Bottom faces if there are parallel side faces otherwise Find face by one segment recursively.
        /// </summary>
        /// <param name="profileCorners">Profile corners of the PolyBeam.</param>
        /// <param name="controlPoints">Control points of the PolyBeam.</param>
        /// <param name="solidFaces">Solid faces.</param>
        /// <param name="dragEndedHandler">The event handler for drag action to the modify the solid.</param>
        public void Classify(Vector3[] profileCorners, List<Vector3> controlPoints, List<Face3> solidFaces, HandleTranslationEventHandler<HandleDragEndedEventArgs> dragEndedHandler)
        {
            // Old handles are disposed before the lists are replaced, so a repeated call leaves no
            // orphaned handles attached to events.
            DisposeAllHandles();

            // Proper initialization.
            faceHandles[SolidFaceType.Left] = new List<IFaceHandle>();
            faceHandles[SolidFaceType.Top] = new List<IFaceHandle>();
            faceHandles[SolidFaceType.Right] = new List<IFaceHandle>();
            faceHandles[SolidFaceType.Bottom] = new List<IFaceHandle>();
            faceHandles[SolidFaceType.Start] = new List<IFaceHandle>();
            faceHandles[SolidFaceType.End] = new List<IFaceHandle>();

            // Make sure there is solid and conrrol points
            if (solidFaces.Count > 0 && controlPoints.Count > 1)
            {
                // Classify start and end faces. Only in profiles with four corners.
                List<Vector3> startFaceCorners = ClassifyStartAndEndFaces(solidFaces, profileCorners, controlPoints[controlPoints.Count - 2], controlPoints[controlPoints.Count - 1], dragEndedHandler);

                // Prevent early clasiffication so user can select start and end faces.
                if (startFaceCorners.Count == 4)
                {
                    // Start the chain of Face Classification by the start face;
                    Segment3 startLeftEdge = new Segment3(startFaceCorners[0], startFaceCorners[1]);
                    // The four side chains start from consecutive edges of the start face, corners
                    // 0-1, 1-2, 2-3 and 3-0, so which side gets which tag depends on the order of
                    // the matched corners.
                    ClassifyWithTag(solidFaces, startLeftEdge, SolidFaceType.Left, dragEndedHandler);

                    Segment3 startTopEdge = new Segment3(startFaceCorners[1], startFaceCorners[2]);
                    ClassifyWithTag(solidFaces, startTopEdge, SolidFaceType.Top, dragEndedHandler);

                    Segment3 startRightEdge = new Segment3(startFaceCorners[2], startFaceCorners[3]);
                    ClassifyWithTag(solidFaces, startRightEdge, SolidFaceType.Right, dragEndedHandler);

                    Segment3 startBottomEdge = new Segment3(startFaceCorners[3], startFaceCorners[0]);
                    ClassifyWithTag(solidFaces, startBottomEdge, SolidFaceType.Bottom, dragEndedHandler);
                }
            }
        }

        /// <summary>
        /// Retrieves the specific types of faces from solid.
        /// </summary>
        /// <param name="faceType">Face type to retrive</param>
        /// <returns>List of Faces</returns>
        public List<Face3> GetFaces(SolidFaceType faceType)
        {
            List<Face3> allFaces = new List<Face3>();
            allFaces.AddRange(faceHandles[faceType].Select(faceHandle => faceHandle.Face));
            return allFaces;
        }

        /// <summary>
        /// Executes initialization of the manipulator.
        /// </summary>
        protected override void OnInitialize()
        {
        }

        /// <summary>
        /// Executes update of presentation (view).
        /// </summary>
        protected override void UpdateView()
        {
        }

        /// <summary>
        /// Check if list of points contain same points with tolerance.
        /// </summary>
        /// <param name="firstPoints">First Points.</param>
        /// <param name="secondPoints">Second points.</param>
        /// <returns>Returns whether two point lists are the same.</returns>
        private static bool ContainSamePoints(IList<Vector3> firstPoints, IList<Vector3> secondPoints)
        {
             // Lists of different lengths never match, so a face with extra vertices is not taken
             // as the start face.
             if (firstPoints.Count != secondPoints.Count)
            {
                return false;
            }
            else
            {
                // Only checks that each first point has an equivalent in the second list;
                // duplicates are not paired one to one.
                bool same = true; // Set to false as soon as a point has no match.
                foreach (Vector3 firstPoint in firstPoints)
                {
                    if (!same)
                    {
                        break;
                    }

                    // Uses a tolerance of 1.0, so points within that distance count as the same
                    // corner.
                    same = secondPoints.Any(secondPoint => firstPoint.Equivalent(secondPoint, new GeometryTolerance(1.0, 1.0)));
                }

                return same;
            }
        }

        /// <summary>
        /// Retrieves the new face edge with the index to next edge.
        /// </summary>
        /// <param name="knownFace">Known Face.</param>
        /// <param name="edgeIndex">Index of the edge of the known Face.</param>
        /// <returns>The next Face for classification.</returns>
        private static Segment3 GetNextFaceEdge(Face3 knownFace, int edgeIndex)
        {
            // Walks outwards from the matched edge in both directions until the two indices are
            // neighbours, wrapping around the face.
            int prevEdgeIndex = edgeIndex;
            int nextEdgeIndex = edgeIndex + 1;
            int pointCount = knownFace.Points.Count;
            do
            {
                // Adding pointCount before the modulo keeps the index non-negative, for example (0
                // - 1 + 4) % 4 = 3.
                prevEdgeIndex = ((prevEdgeIndex - 1) + pointCount) % pointCount;
                nextEdgeIndex = (nextEdgeIndex + 1) % pointCount;
            }
            while (Math.Abs(prevEdgeIndex - nextEdgeIndex) != 1 && Math.Abs(prevEdgeIndex - nextEdgeIndex) != pointCount - 1);

            // The returned segment is the edge on the far side of the face, where the next facet
            // of the same side joins.
            return new Segment3(knownFace.Points[prevEdgeIndex], knownFace.Points[nextEdgeIndex]);
        }

        /// <summary>
        /// Gets all the corners in the list of face points.
        /// </summary>
        /// <param name="facePoints">Points of the face.</param>
        /// <returns>Returns list of matching corners.</returns>
        private static List<Vector3> GetMatchingCornersFromFacePoints(IList<Vector3> facePoints, IEnumerable<Vector3> corners)
        {
            List<Vector3> matchedCorners = new List<Vector3>();

            foreach (Vector3 corner in corners)
            {
                // Stays null when no face point is within tolerance, and then that corner is left
                // out, so the result can hold fewer than four points.
                Vector3? toAppend = null;
                double minDistance = double.MaxValue;

                foreach (Vector3 point in facePoints)
                {
                    if (corner.Equivalent(point, new GeometryTolerance(1.0, 1.0)))
                    {
                        // Among points within tolerance, the closest one is kept.
                        double distanceToCorner = corner.DistanceTo(point);
                        if (distanceToCorner < minDistance)
                        {
                            toAppend = point;
                            minDistance = distanceToCorner;
                        }
                    }
                }

                if (toAppend.HasValue)
                {
                    matchedCorners.Add(toAppend.Value);
                }
            }

            return matchedCorners;
        }

        /// <summary>
        /// Creates <see cref="IFaceHandle"/> for a given <see cref="Face3"/> and <see cref="SolidFaceType"/> and handles its necessary events.
        /// </summary>
        /// <param name="face">The <see cref="Face3"/> to create the face handle for</param>
        /// <param name="tag">The <see cref="SolidFaceType"/> to create the face handle for</param>
        /// <param name="dragEndedHandler">Drag ended event handler</param>
        private void ConstructFaceHandle(Face3 face, SolidFaceType tag, HandleTranslationEventHandler<HandleDragEndedEventArgs> dragEndedHandler)
        {
            // The drag line runs through the first face point along the face normal, so dragging
            // moves the face perpendicular to itself.
            IFaceHandle faceHandle = HandleInteractor.CreateFaceHandle(face, HandleLocationType.FaceCenter, HandleTargetType.ScenePosition, new Line3(face.Points[0], face.Normal), HandleCursorType.Hand);

            // The tag stores the face type so event handlers can find all handles of the same
            // face.
            faceHandle.Tag = (int)tag;
            // Handles start hidden and are shown only by highlight, selection or drag.
            faceHandle.Visible = false;

            faceHandle.DragConfiguration.DrawTolerationBehavior = false;

            faceHandle.Events.HighlightChanged += FaceHandleHighlightChanged;
            faceHandle.Events.SelectedChanged += FaceHandleSelectionChanged;
            faceHandle.Events.DragStarted += FaceHandleDragStarted;
            faceHandle.Events.DragOngoing += FaceHandleDragOngoing;
            // Drag end goes to the caller's handler; the other events stay inside this class.
            faceHandle.Events.DragEnded += dragEndedHandler;

            faceHandles[tag].Add(faceHandle);
        }

        private void FaceHandleHighlightChanged(IHandle sender, HandleStateEventArgs<bool> eventArgs)
        {
            SolidFaceType tag = (SolidFaceType)sender.Tag;
            // A selected face stays visible after the highlight is removed.
            bool isVisible = eventArgs.State || sender.Selected;

            foreach (IFaceHandle faceHandle in faceHandles[tag])
            {
                faceHandle.Visible = isVisible;
            }
        }

        private void FaceHandleSelectionChanged(IHandle sender, HandleStateEventArgs<bool> eventArgs)
        {
            SolidFaceType tag = (SolidFaceType)sender.Tag;

            foreach (IFaceHandle faceHandle in faceHandles[tag])
            {
                faceHandle.Visible = eventArgs.State;
            }
        }

        private void FaceHandleDragStarted(ITranslationHandle sender, HandleDragEventArgs eventArgs)
        {
            SolidFaceType tag = (SolidFaceType)sender.Tag;

            foreach (IFaceHandle faceHandle in faceHandles[tag])
            {
                faceHandle.Visible = true;
            }
        }

        private void FaceHandleDragOngoing(ITranslationHandle sender, HandleDragEventArgs eventArgs)
        {
            SolidFaceType tag = (SolidFaceType)sender.Tag;

            if (sender is IFaceHandle senderFaceHandle)
            {
                // Only the movement along the dragged facet's normal is passed on, so sibling
                // facets follow in their own normal directions.
                double normalMovement = senderFaceHandle.Face.Normal.Dot(eventArgs.DeltaTranslation);

                // The dragged handle is skipped because the interaction already moves it.
                foreach (IFaceHandle fHandle in faceHandles[tag].Where(fHandle => fHandle != sender))
                {
                    fHandle.Visible = true;

                    fHandle.Location = fHandle.Location + (normalMovement * fHandle.Face.Normal);
                }
            }
        }

        /// <summary>
        /// Find faces by tag from a list and by the start edge hierarchically.
        /// One face might be represented by more than one handle. Classify(Tag) that face and call the method again the matching the next face with one end connecting edge.
        /// </summary>
        /// <param name="faceList">The list of faces to be classified.</param>
        /// <param name="startEdge">Clssifies the next face which is othogonal to the first.</param>
        /// <param name="tag">The <see cref="SolidFaceType"/> to create the face hanlde for.</param>
        /// <param name="dragEndedHandler">The event handler for drag action to the modify the solid.</param>
        private void ClassifyWithTag(List<Face3> faceList, Segment3 startEdge, SolidFaceType tag, HandleTranslationEventHandler<HandleDragEndedEventArgs> dragEndedHandler)
        {
            // Find the face surounding the start edge.
            Face3 currentFace = null;
            // Stays null when no remaining face has the edge, and that ends the recursion.
            Segment3? nextFacesEdgeWithSameDirection = null;

            foreach (Face3 face in faceList)
            {
                int edgeIndex = 0;
                foreach (Segment3 faceEdge in face.GetEdgeSegments())
                {
                    // Requires the same origin as well as collinearity, so the match depends on
                    // the edge direction.
                    if (faceEdge.Collinear(startEdge) && faceEdge.Origin.Equivalent(startEdge.Origin))
                    {
                        currentFace = face;
                        break;
                    }

                    edgeIndex++;
                }

                // If there is a face with the start edge, classify this face and start query for next face.
                if (currentFace != null)
                {
                    ConstructFaceHandle(face, tag, dragEndedHandler);
                    // Removing the face lets later searches skip it and keeps the recursion
                    // finite, since every call either removes a face or stops.
                    faceList.Remove(face);

                    nextFacesEdgeWithSameDirection = GetNextFaceEdge(currentFace, edgeIndex);
                    break;
                }
            }

            // Find the next face with this face's edge and classify.
            if (nextFacesEdgeWithSameDirection != null)
            {
                // Recursion depth grows with the number of facets on one side.
                ClassifyWithTag(faceList, nextFacesEdgeWithSameDirection.Value, tag, dragEndedHandler);
            }
        }

        /// <summary>
        /// Classify start and end faces with control points.
        /// Check if start faces have the same start coordinates of the profiles and end faces have the same surface by the normals.
        /// </summary>
        /// <param name="faceList">The list of faces to be classified.</param>
        /// <param name="profileCorners">Profile corners of the PolyBeam.</param>
        /// <param name="secondLastControlPoint">Second last control point of the PolyBeam.</param>
        /// <param name="lastControlPoint">Last control point of the PolyBeam.</param>
        /// <param name="dragEndedHandler">The event handler for drag action to the modify the solid.</param>
        /// <returns>Returns matching corners of the start edge.</returns>
        private List<Vector3> ClassifyStartAndEndFaces(List<Face3> faceList, Vector3[] profileCorners, Vector3 secondLastControlPoint, Vector3 lastControlPoint, HandleTranslationEventHandler<HandleDragEndedEventArgs> dragEndedHandler)
        {
            List<Vector3> startFaceCorners = new List<Vector3>();

            // Only four-corner profiles are classified; otherwise an empty list is returned and
            // Classify adds no side handles.
            if (profileCorners.Count() == 4)
            {
                // Classify start face which contains all profile corners.
                foreach (Face3 face in faceList.Where(face => ContainSamePoints(face.Points, profileCorners)))
                {
                    // Only the first matching face is used because of the break. Removing while
                    // enumerating is safe here only because the loop breaks at once.
                    ConstructFaceHandle(face, SolidFaceType.Start, dragEndedHandler);
                    faceList.Remove(face);
                    startFaceCorners = GetMatchingCornersFromFacePoints(face.Points, profileCorners);

                    break;
                }

                // Classify end face which has the same normals with the part direction.
                Segment3 lastSegment = new Segment3(secondLastControlPoint, lastControlPoint);

                // Find the end face with the same normal as part's direction and contains the end control point.
                foreach (Face3 face in faceList.Where(face => lastSegment.Direction.Equivalent(face.Normal) && face.Plane.Contains(lastControlPoint)))
                {
                    ConstructFaceHandle(face, SolidFaceType.End, dragEndedHandler);
                    faceList.Remove(face);

                    break;
                }
            }

            return startFaceCorners;
        }

        private void DisposeAllHandles()
        {
            // Null lists and null handles are skipped, so the first call before any classification
            // does nothing.
            foreach (IFaceHandle faceHandle in faceHandles.Values.Where(faceHandleList => faceHandleList != null).SelectMany(faceHandleList => faceHandleList.Where(fHandle => fHandle != null)))
            {
                faceHandle.Dispose();
            }
        }
    }
}
