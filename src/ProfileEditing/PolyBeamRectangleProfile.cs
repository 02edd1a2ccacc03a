/*
 * Lets a user reshape a rectangular-profile poly beam by dragging handles on its solid faces: the
 * start face, the end face and the four long sides. Update reads the beam's contour points, asks
 * the helper to place the start and end rectangle manipulators, and hands the solid faces to the
 * classifier with OnDragEnded as its drag callback. When a side drag ends, OnDragEnded works out
 * two directions from the dragged face and passes them with the handle tag to the base UpdatePart.
 * The Move overrides then change the contour. End faces shift the first or last point, and side
 * changes offset the contour along the normals the classifier grouped for that tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Rectangle profile editor for a PolyBeam, where the part's shape is set by its contour points
    /// rather than by two end points.
    /// </summary>
    public class PolyBeamRectangleProfile : RectangleProfile
    {
        /// <summary>
        /// Owns the start (tag 4) and end (tag 5) rectangle manipulators, and forwards their
        /// modifications to the base RectangleManipulatorOnModify.
        /// </summary>
        private readonly PolyBeamRectangleProfileHelper polyBeamRectangleProfileHelper;
        /// <summary>
        /// Groups the beam's solid faces by side, so that GetFaceNormals can look up faces by
        /// handle tag.
        /// </summary>
        private readonly SolidFaceClassifier solidFaceClassifier;
        /// <summary>
        /// Typed view of Target, refreshed at the start of each Update.
        /// </summary>
        private PolyBeam targetPolyBeam;

        public PolyBeamRectangleProfile(
            PolyBeam target,
            ProfileInformation profileInformation,
            Tekla.BIM.DirectManipulation.Services.Interaction.IHandleInteractorService handleInteractor,
            Tekla.BIM.DirectManipulation.Services.Graphics.IGraphicsContext graphicsContext,
            Tekla.BIM.DirectManipulation.Services.Manipulators.IManipulatorService manipulatorManager)
            : base(profileInformation, handleInteractor, graphicsContext, manipulatorManager)
        {
            this.targetPolyBeam = target;
            this.Target = this.targetPolyBeam;
            // The helper gets the base class's modify handler, so that manipulator edits flow back
            // into RectangleProfile.
            this.polyBeamRectangleProfileHelper = new PolyBeamRectangleProfileHelper(target, this.ProfileInformation, manipulatorManager, this.RectangleManipulatorOnModify);
            this.solidFaceClassifier = new SolidFaceClassifier(target);
            // The classifier is attached here once; later Update calls only re-run Classify on it.
            this.ManipulatorManager.Attach(this.solidFaceClassifier);
        }

        public override void Update()
        {
            this.targetPolyBeam = this.Target as PolyBeam;

            // Controls are built only for a PolyBeam with fewer than 100 contour points and an
            // empty profile prefix; otherwise Update leaves existing handles unchanged.
            if (this.targetPolyBeam != null && this.targetPolyBeam.Contour.ContourPoints.Count < 100 && string.IsNullOrEmpty(this.ProfileInformation.Prefix))
            {
                var controlPoints = this.targetPolyBeam.Contour.ContourPoints.Cast<Point>().Select(point => point.ToVector3()).ToList();
                this.polyBeamRectangleProfileHelper.Update(this.Target, this.ProfileInformation);

                var solidFaces = this.Target.GetSolid().GetFaces();
                // The last face may be null, and the helper then removes any end manipulator it
                // holds.
                this.polyBeamRectangleProfileHelper.CreateSimpleProfileControls(((Point)this.targetPolyBeam.Contour.ContourPoints[0]).ToVector3(), controlPoints, GetLastFace(controlPoints, solidFaces));

                // Classify gets the same control points and faces, so its side groups match the
                // contour that GetFaceNormals walks later.
                this.solidFaceClassifier.Classify(this.ProfileInformation.OriginalGlobalCorners, controlPoints, solidFaces.ToList(), this.OnDragEnded);
            }
        }

        protected override void MoveEndFace(Vector3 startPosition, Vector3 endPosition)
        {
            // Only the last contour point moves; inner points keep their places, so the final
            // segment stretches or tilts. For example, a drag from (0,0,0) to (0,0,50) raises that
            // point by 50.
            var points = this.targetPolyBeam.Contour.ContourPoints;
            if (points == null || points.Count < 1)
            {
                return;
            }

            var lastPoint = points[points.Count - 1] as ContourPoint;
            if (lastPoint == null)
            {
                return;
            }

            var dragVector = (endPosition - startPosition).ToPoint();
            lastPoint.SetPoint(new Point(lastPoint.X, lastPoint.Y, lastPoint.Z) + dragVector);

            points[points.Count - 1] = lastPoint;

            // The edited list is set through a new Contour object, so the beam's Contour property
            // is assigned rather than only its list changed in place.
            var newContour = new Contour { ContourPoints = points };
            this.targetPolyBeam.Contour = newContour;
        }

        protected override void MoveStartFace(Vector3 startPosition, Vector3 endPosition)
        {
            // Same as MoveEndFace, but applied to the first contour point.
            var points = this.targetPolyBeam.Contour.ContourPoints;
            if (points == null || points.Count < 1)
            {
                return;
            }

            var firstPoint = points[0] as ContourPoint;
            if (firstPoint == null)
            {
                return;
            }

            var dragVector = (endPosition - startPosition).ToPoint();
            firstPoint.SetPoint(new Point(firstPoint.X, firstPoint.Y, firstPoint.Z) + dragVector);

            points[0] = firstPoint;

            var newContour = new Contour { ContourPoints = points };
            this.targetPolyBeam.Contour = newContour;
        }

        protected override void MoveReferencePoints(double modifiedHeightChange, double modifiedWidthChange, int handleTag)
        {
            // These flags are true when the change is zero, so a dimension is
            // skipped when its flag is set.
            var heightUnchanged = modifiedHeightChange.ZeroLength();
            var widthUnchanged = modifiedWidthChange.ZeroLength();
            if (heightUnchanged && widthUnchanged)
            {
                return;
            }

            // oldPoints keeps the positions read before any move, so each inner step computes from
            // the starting geometry while newPoints is written.
            var oldPoints = new List<Vector3>();
            var newPoints = new List<ContourPoint>();
            foreach (ContourPoint point in this.targetPolyBeam.Contour.ContourPoints)
            {
                oldPoints.Add(point.ToVector3());
                newPoints.Add(point);
            }

            // One normal is needed per segment; when the classifier has no faces for the tag, the
            // count check below makes the call do nothing.
            var faceNormals = this.GetFaceNormals(handleTag, oldPoints);
            if (faceNormals.Count != oldPoints.Count - 1)
            {
                return;
            }

            // A two-point contour has no inner point, so both of its points move along its one
            // normal, with the signs used for inner points below.
            if (oldPoints.Count == 2)
            {
                // Tags 3 and 0 negate their change, which matches the negated face normal those
                // tags get in UpdatePartBasedOnHandleTag.
                var change = (handleTag == 3 ? -modifiedHeightChange : modifiedHeightChange) + (handleTag == 0 ? -modifiedWidthChange : modifiedWidthChange);
                newPoints[0].SetPoint((oldPoints[0] + change * faceNormals[0]).ToPoint());
                newPoints[1].SetPoint((oldPoints[1] + change * faceNormals[0]).ToPoint());
            }

            // Only inner points are visited. The overload also moves the first point when i is 1
            // and the last when i is Count - 2.
            for (var i = 1; i < oldPoints.Count - 1; i++)
            {
                var normal0 = faceNormals[i - 1];
                var normal1 = faceNormals[i];

                if (!heightUnchanged)
                {
                    MoveReferencePoints(handleTag == 3 ? -modifiedHeightChange : modifiedHeightChange, normal0, normal1, oldPoints, newPoints, i);
                }

                if (!widthUnchanged)
                {
                    MoveReferencePoints(handleTag == 0 ? -modifiedWidthChange : modifiedWidthChange, normal0, normal1, oldPoints, newPoints, i);
                }
            }

            // The contour gets a new ArrayList built from newPoints, so the updated points are
            // assigned back to the beam.
            this.targetPolyBeam.Contour.ContourPoints = new ArrayList(newPoints);
        }

        /// <summary>
        /// Offsets the two segments around an inner point by changeAmount along their own normals
        /// and puts the point where the offset lines meet, like a miter. For example, take points
        /// (0,0,0), (100,0,0) and (100,100,0), a change of 10, and normals (0,1,0) and (-1,0,0).
        /// The before line passes through (0,10,0) along X and the after line passes through
        /// (90,100,0) along -Y, so the corner moves to (90,10,0).
        /// </summary>
        private static void MoveReferencePoints(double changeAmount, UnitVector3 firstChangeDirection, UnitVector3 secondChangeDirection, IList<Vector3> oldPoints, IList<ContourPoint> newPoints, int index)
        {
            // Only inner indices are allowed, because both neighbouring segments are needed; a
            // zero change moves nothing.
            if (changeAmount.ZeroLength() || index <= 0 || index >= newPoints.Count - 1 || index >= oldPoints.Count - 1)
            {
                return;
            }

            var beforeSegment = new Segment3(oldPoints[index - 1], oldPoints[index]);
            var beforeVector = changeAmount * firstChangeDirection;
            var afterSegment = new Segment3(oldPoints[index], oldPoints[index + 1]);
            var afterVector = changeAmount * secondChangeDirection;

            // Change the "before" point by creating a line that extends the "before" segment with the change's direction.
            var startPointBeforeLine = new Line3(beforeSegment.NegativeEnd + beforeVector, beforeSegment.Direction);

            // Change the "after" point by creating a line that extends the "after" segment with the change's direction.
            // The direction is inverted here to project in the same direction as the starting before point.
            var startPointAfterLine = new Line3(afterSegment.PositiveEnd + afterVector, -afterSegment.Direction);

            // The closest point between the two lines is used; when the segments lie in one plane,
            // this is where the lines cross.
            var pointOfIntersection = DistanceLine3.ClosestPointTo(startPointBeforeLine, startPointAfterLine);

            // Move the "before" point
            if (index == 1)
            {
                newPoints[index - 1].SetPoint((oldPoints[index - 1] + beforeVector).ToPoint());
            }

            // Move the "middle" point
            newPoints[index].SetPoint(CollinearSegment3.Collinear(beforeSegment, afterSegment, new Tekla.BIM.Geometry.GeometryTolerance(0.01, 0.01)) ? (oldPoints[index] + beforeVector).ToPoint() : pointOfIntersection.ToPoint());

            // Move the "after" point
            if (index == oldPoints.Count - 2)
            {
                newPoints[index + 1].SetPoint((oldPoints[index + 1] + afterVector).ToPoint());
            }
        }

        /// <summary>
        /// Returns the solid face that caps the contour's last segment, or null if there are too
        /// few points or no face matches.
        /// </summary>
        private static Face3 GetLastFace(List<Vector3> controlPoints, IEnumerable<Face3> solidFaces)
        {
            if (controlPoints == null || controlPoints.Count < 2 || solidFaces == null)
            {
                return null;
            }

            var lastPointIndex = controlPoints.Count - 1;
            return solidFaces.FirstOrDefault(face => IsLastFace(face, controlPoints[0], controlPoints[lastPointIndex - 1], controlPoints[lastPointIndex]));
        }

        private static bool IsLastFace(Face3 face, Vector3 firstControlPoint, Vector3 secondLastControlPoint, Vector3 lastControlPoint)
        {
            var lastSegment = new Segment3(secondLastControlPoint, lastControlPoint);

            // The face must point along the last segment, lie in a plane through the last point,
            // and be nearer the last point than the first.
            return lastSegment.Direction.Equivalent(face.Normal) && face.Plane.Contains(lastControlPoint)
                   && face.DistanceTo(lastControlPoint).LessThan(face.DistanceTo(firstControlPoint));
        }

        /// <summary>
        /// Builds one normal per contour segment from the faces the classifier holds for the side
        /// selected by handleTag.
        /// </summary>
        private List<UnitVector3> GetFaceNormals(int handleTag, IList<Vector3> controlPoints)
        {
            var normals = new List<UnitVector3>();
            var faces = this.solidFaceClassifier.GetFaces((SolidFaceType)handleTag);
            if (faces.Count <= 0)
            {
                return normals;
            }

            var faceIndex = 0;
            for (var i = 0; i < controlPoints.Count - 1; i++)
            {
                var segment = new Segment3(controlPoints[i], controlPoints[i + 1]);
              
                // Faces are taken in order along the contour: the index moves on when the current
                // face is not parallel to the segment. It stops at the last face, so that face's
                // normal fills any remaining segments.
                if (!faces[faceIndex].ParallelTo(segment) && faceIndex < faces.Count - 1)
                {
                    faceIndex++;
                }

                normals.Add(faces[faceIndex].Normal);
            }

            return normals;
        }

        private void OnDragEnded(IHandle sender, HandleDragEndedEventArgs e)
        {
            // The classifier moved the other handles of the dragged side along with it, so an
            // interrupted drag rebuilds the handles from the unchanged part.
            if (e != null && e.Interrupted)
            {
                this.Update();
            }

            // Returns here, with no part update, when there is no sender, no arguments or no
            // translation; an interrupted drag has already rebuilt the handles above.
            if (sender == null || e == null || e.Translation.Equivalent(Vector3.Zero))
            {
                return;
            }

            var faceHandle = sender as IFaceHandle;

            // Points[0] and Points[3] are read below, so faces with fewer than four points are
            // skipped.
            if (faceHandle == null || faceHandle.Face.Points.Count < 4)
            {
                return;
            }

            var startPosition = e.StartLocation;
            var endPosition = sender.Location;
            var faceNormal = faceHandle.Face.Normal;

            var tag = (int)sender.Tag;

            // The edge from corner 0 to corner 3 is crossed with the face normal to give a
            // direction lying in the face and perpendicular to that edge.
            var side = (faceHandle.Face.Points[3] - faceHandle.Face.Points[0]).GetNormalized();
            var sideDirection = faceNormal.Cross(side).GetNormalized();

            this.UpdatePartBasedOnHandleTag(tag, startPosition, endPosition, sideDirection, faceNormal);
        }

        /// <summary>
        /// Picks which of sideDirection and faceNormal, and with what sign, is passed in each of
        /// UpdatePart's two direction slots. Tags 4 and 5 share tag 0's pair, and unknown tags
        /// change nothing.
        /// </summary>
        private void UpdatePartBasedOnHandleTag(int handleTag, Vector3 startPosition, Vector3 endPosition, UnitVector3 sideDirection, UnitVector3 faceNormal)
        {
            switch (handleTag)
            {
                case 0:
                    this.UpdatePart(startPosition, endPosition, handleTag, sideDirection, -faceNormal);
                    break;
                case 1:
                    this.UpdatePart(startPosition, endPosition, handleTag, faceNormal, sideDirection);
                    break;
                case 2:
                    this.UpdatePart(startPosition, endPosition, handleTag, sideDirection, faceNormal);
                    break;
                case 3:
                    this.UpdatePart(startPosition, endPosition, handleTag, -faceNormal, sideDirection);
                    break;
                case 4:
                case 5:
                    this.UpdatePart(startPosition, endPosition, handleTag, sideDirection, -faceNormal);
                    break;
                default:
                    return;
            }
        }
    }
}
