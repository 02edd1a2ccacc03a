/*
 * Maps the faces of a rectangular-profile part to face tags 0–5, and turns handle and vertex tags
 * into face indices and size multipliers for direct manipulation. GetFaceTag gives tags 4 and 5 to
 * faces whose normal lies along the part's negative or positive x axis. It gives tags 0–3 to side
 * faces by which adjacent pair of the four profile corners lies on them, and the other static
 * methods use those tags as indices into a six-face array. GetMovingFaces and the height and width
 * modifier lookups are table functions built from the small Value0Or1, Value0Or3 and
 * GetTrueOrFalseValue helpers. The only instance path that keeps state is CreateControlsForFace,
 * which keeps one RectangleManipulator attached to the injected service and forwards its modify
 * events to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using QuavoVan.Common.Extensions;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    public class RectangleProfileHelper
    {
        #region Constants

        /// <summary>
        /// Multipliers returned by GetHeightModifier and GetWidthModifier; every lookup below
        /// yields one of these five values.
        /// </summary>
        private const double NegativeFullModifier = -1.0;
        private const double NegativeHalfModifier = -0.5;
        private const double ZeroModifier = 0.0;
        private const double PositiveHalfModifier = 0.5;
        private const double PositiveFullModifier = 1.0;

        #endregion

        #region Member fields

        /// <summary>
        /// Service the rectangle manipulator is attached to; CreateControlsForFace clears it before
        /// attaching a new manipulator.
        /// </summary>
        private readonly IManipulatorService manipulatorManager;
        /// <summary>
        /// Callback invoked with the manipulator's sender and args each time the current rectangle
        /// manipulator raises OnModify.
        /// </summary>
        private readonly Action<object, ModifiedEventArgs> rectangleManipulatorOnModifyMethod;
        /// <summary>
        /// The manipulator currently attached, or null before the first CreateControlsForFace call;
        /// it is reused when the same face tag is shown again.
        /// </summary>
        private RectangleManipulator rectangleManipulator;

        #endregion

        public RectangleProfileHelper(IManipulatorService manipulatorManager, Action<object, ModifiedEventArgs> rectangleManipulatorOnModifyMethod)
        {
            this.manipulatorManager = manipulatorManager;
            this.rectangleManipulatorOnModifyMethod = rectangleManipulatorOnModifyMethod;
            rectangleManipulator = null;
        }

        #region Public methods

        /// <summary>
        /// Returns 4 or 5 for a face whose normal has a dot product beyond 0.98 with the part's
        /// negative or positive x axis, and 0 to 3 for a side face holding corners (0,1), (1,2),
        /// (2,3) or (3,0). It returns -1 for a null face or corner array, a corner array not of
        /// length 4, or a face matching none of these.
        /// </summary>
        public static int GetFaceTag(Face3 face, UnitVector3 partAxisX, Vector3[] originalGlobalCorners)
        {
            int tag = -1;
            if (face != null && originalGlobalCorners != null && originalGlobalCorners.Length == 4)
            {
                double distanceToPoint0 = face.DistanceTo(originalGlobalCorners[0]);
                double distanceToPoint1 = face.DistanceTo(originalGlobalCorners[1]);
                double distanceToPoint2 = face.DistanceTo(originalGlobalCorners[2]);
                double distanceToPoint3 = face.DistanceTo(originalGlobalCorners[3]);
                double minDistance = Math.Min(distanceToPoint0, distanceToPoint1);
                minDistance = Math.Min(minDistance, distanceToPoint2);
                minDistance = Math.Min(minDistance, distanceToPoint3);
                // Distances are made relative to the nearest corner, so the 0.1 test below finds
                // the corners lying as close as the closest one. For example, distances 12, 12,
                // 212, 212 become 0, 0, 200, 200 and give tag 0.
                distanceToPoint0 = distanceToPoint0 - minDistance;
                distanceToPoint1 = distanceToPoint1 - minDistance;
                distanceToPoint2 = distanceToPoint2 - minDistance;
                distanceToPoint3 = distanceToPoint3 - minDistance;
                // The end-face checks run before any corner test, so a face with a normal along
                // plus or minus x is tagged 4 or 5 even if corners lie on it.
                double normalDotAxisX = face.Normal.Dot(partAxisX);
                if (normalDotAxisX > 0.98) //facing x
                {
                    tag = 5;
                }
                else if (normalDotAxisX < -0.98) //facing -x
                {
                    tag = 4;
                }
                else if (BothDistancesSmallEnough(distanceToPoint0, distanceToPoint1))
                {
                    tag = 0;
                }
                else if (BothDistancesSmallEnough(distanceToPoint1, distanceToPoint2))
                {
                    tag = 1;
                }
                else if (BothDistancesSmallEnough(distanceToPoint2, distanceToPoint3))
                {
                    tag = 2;
                }
                else if (BothDistancesSmallEnough(distanceToPoint3, distanceToPoint0))
                {
                    tag = 3;
                }
            }
            return tag;
        }

        /// <summary>
        /// Sets up numeric entry for dragging a face handle. The offset is measured along the face
        /// normal from a point on the opposite face, and a CubeLimiter built from the same normal
        /// and point becomes the snapping limiter. faces must hold six faces indexed by tag; if it
        /// does not, or the handle is null, nothing changes.
        /// </summary>
        public static void ConfigureFaceHandleForNumericInput(IFaceHandle faceHandle, Face3[] faces)
        {
            if (faceHandle == null || faces.Length != 6)
            {
                return;
            }
            int faceTag = (int)faceHandle.Tag;
            faceHandle.DragConfiguration.NumericInput.OffsetDirection = faceHandle.Face.Normal;
            Vector3 opposedFacePoint;
            // Side faces pair with the face two tags away, for example tag 1 with 3 and tag 3 with
            // (3+2)%4 = 1; end faces 4 and 5 pair with each other.
            if (faceTag < 4)
            {
                opposedFacePoint = faces[(faceTag + 2) % 4].Points[0];
            }
            else if (faceTag == 4)
            {
                opposedFacePoint = faces[5].Points[0];
            }
            else
            {
                opposedFacePoint = faces[4].Points[0];
            }
            faceHandle.DragConfiguration.NumericInput.OffsetAbsoluteReference = opposedFacePoint;
            faceHandle.DragConfiguration.Snapping.Limiter = new CubeLimiter(faceHandle.Face.Normal, opposedFacePoint);
            faceHandle.DragConfiguration.NumericInput.Enabled = true;
        }

        /// <summary>
        /// For each entry of eventArgs.MovingVertices in order, gives the two face indices that
        /// vertex moves on rectangle tag eventArgs.Tag; the two lists always have one entry per
        /// vertex at the same index.
        /// </summary>
        public static void GetMovingFaces(ModifiedEventArgs eventArgs, out IList<int> firstMovingFaces, out IList<int> secondMovingFaces)
        {
            firstMovingFaces = new List<int>();
            secondMovingFaces = new List<int>();
            foreach (int movingVertex in eventArgs.MovingVertices)
            {
                int firstMovingFace;
                int secondMovingFace;
                GetMovingFaces(eventArgs.Tag, movingVertex, out firstMovingFace, out secondMovingFace);
                firstMovingFaces.Add(firstMovingFace);
                secondMovingFaces.Add(secondMovingFace);
            }
        }

        /// <summary>
        /// Picks a table by the position's plane, then looks it up by rotation and handle tag; a
        /// plane other than MIDDLE, LEFT or RIGHT gives 0. MIDDLE yields plus or minus 0.5, while
        /// LEFT and RIGHT yield -1, 0 or 1.
        /// </summary>
        public static double GetHeightModifier(Position position, int handleTag)
        {
            double heightModifier = ZeroModifier;
            switch (position.Plane)
            {
                case Position.PlaneEnum.MIDDLE:
                    heightModifier = GetHeightModifierForMiddlePlane(position.Rotation, handleTag);
                    break;
                case Position.PlaneEnum.LEFT:
                    heightModifier = GetHeightModifierForLeftPlane(position.Rotation, handleTag);
                    break;
                case Position.PlaneEnum.RIGHT:
                    heightModifier = GetHeightModifierForRightPlane(position.Rotation, handleTag);
                    break;
            }
            return heightModifier;
        }

        /// <summary>
        /// Same scheme as GetHeightModifier but keyed by the position's depth; MIDDLE depth gives
        /// plus or minus 0.5, and FRONT or BEHIND give -1, 0 or 1.
        /// </summary>
        public static double GetWidthModifier(Position position, int handleTag)
        {
            double widthModifier = ZeroModifier;
            switch (position.Depth)
            {
                case Position.DepthEnum.MIDDLE:
                    widthModifier = GetWidthModifierForMiddleDepth(position.Rotation, handleTag);
                    break;
                case Position.DepthEnum.FRONT:
                    widthModifier = GetWidthModifierForFrontDepth(position.Rotation, handleTag);
                    break;
                case Position.DepthEnum.BEHIND:
                    widthModifier = GetWidthModifierForBehindDepth(position.Rotation, handleTag);
                    break;
            }
            return widthModifier;
        }

        /// <summary>
        /// Draws the closed outline point0→point1→point2→point3→point0 as four straight lines; a
        /// null context draws nothing.
        /// </summary>
        public static void DrawPreviewLinesForCorner(IGraphicsContext graphicsContext, Vector3 point0, Vector3 point1, Vector3 point2, Vector3 point3)
        {
            if (graphicsContext != null)
            {
                graphicsContext.DrawLine(point0, point1, CurveType.Linear, null, false);
                graphicsContext.DrawLine(point1, point2, CurveType.Linear, null, false);
                graphicsContext.DrawLine(point2, point3, CurveType.Linear, null, false);
                graphicsContext.DrawLine(point3, point0, CurveType.Linear, null, false);
            }
        }

        /// <summary>
        /// If the current manipulator is valid and already shows faceTag, only its vertices (copied
        /// into a new list) and its normal are replaced inside one BeginUpdate scope. Otherwise the
        /// service is cleared, and a new manipulator for this face is created, subscribed and
        /// attached.
        /// </summary>
        public void CreateControlsForFace(object parent, int faceTag, IList<Vector3> faceVertices, UnitVector3 faceNormal)
        {
            if (rectangleManipulator != null && rectangleManipulator.ProfileValid && rectangleManipulator.RectangleTag == faceTag)
            {
                //creates new rectangle info but keeps same manipulator
                using (rectangleManipulator.BeginUpdate())
                {
                    rectangleManipulator.Vertices = new List<Vector3>(faceVertices);
                    rectangleManipulator.Normal = faceNormal;
                }
            }
            else
            {
                manipulatorManager.Clear();
                rectangleManipulator = new RectangleManipulator(parent, faceVertices, faceNormal, faceTag);
                rectangleManipulator.OnModify += RectangleManipulatorOnModify;
                manipulatorManager.Attach(rectangleManipulator);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Example: tag 1 and vertex 3 give first face 0, because the vertex is 0 or 3, and second
        /// face 4, because the vertex is not 0 or 1.
        /// </summary>
        private static void GetMovingFaces(int tag, int movingVertex, out int firstMovingFace, out int secondMovingFace)
        {
            firstMovingFace = GetFirstMovingFace(tag, movingVertex);

            secondMovingFace = GetSecondMovingFace(tag, movingVertex);
        }

        /// <summary>
        /// Vertices 0 and 3 map to one side face and vertices 1 and 2 to the other, chosen per tag.
        /// Tags 0 and 4 give 3/1, tags 2 and 5 give 1/3, tag 1 gives 0/2, and tag 3 or any other
        /// value gives 2/0.
        /// </summary>
        private static int GetFirstMovingFace(int tag, int movingVertex)
        {
            switch (tag)
            {
                case 0:
                case 4:
                    return GetTrueOrFalseValue(Value0Or3(movingVertex), 3, 1);
                case 2:
                case 5:
                    return GetTrueOrFalseValue(Value0Or3(movingVertex), 1, 3);
                case 1:
                    return GetTrueOrFalseValue(Value0Or3(movingVertex), 0, 2);
                default:
                    return GetTrueOrFalseValue(Value0Or3(movingVertex), 2, 0);
            }
        }

        /// <summary>
        /// For an end face (tag 4 or 5) the second face is side 0 for vertices 0 and 1 and side 2
        /// otherwise; for any other tag it is end face 5 for vertices 0 and 1 and end face 4
        /// otherwise.
        /// </summary>
        private static int GetSecondMovingFace(int tag, int movingVertex)
        {
            if (tag >= 4)
            {
                return GetTrueOrFalseValue(Value0Or1(movingVertex), 0, 2);
            }
            return GetTrueOrFalseValue(Value0Or1(movingVertex), 5, 4);
        }

        /// <summary>
        /// Both distances are already relative to the nearest corner, so 0.1 is a tolerance above
        /// that minimum, in the units of the corner coordinates.
        /// </summary>
        private static bool BothDistancesSmallEnough(double firstDistance, double secondDistance)
        {
            return firstDistance < 0.1 && secondDistance < 0.1;
        }

        /// <summary>
        /// FRONT rotation gives 0.5 for handles 0 and 1, and TOP, BACK and BELOW give -0.5 for
        /// handles 0 and 3; the remaining handles get the opposite sign.
        /// </summary>
        private static double GetHeightModifierForMiddlePlane(Position.RotationEnum rotation, int handleTag)
        {
            double modifier = ZeroModifier;
            switch (rotation)
            {
                case Position.RotationEnum.FRONT:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), PositiveHalfModifier, NegativeHalfModifier);
                    break;
                case Position.RotationEnum.TOP:
                case Position.RotationEnum.BACK:
                case Position.RotationEnum.BELOW:
                    modifier = GetTrueOrFalseValue(Value0Or3(handleTag), NegativeHalfModifier, PositiveHalfModifier);
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// In TOP and BACK rotations only the handles named by the helper get a non-zero value. For
        /// example, LEFT plane, TOP rotation, handle 2 gives 1, while handle 0 gives 0.
        /// </summary>
        private static double GetHeightModifierForLeftPlane(Position.RotationEnum rotation, int handleTag)
        {
            double modifier = ZeroModifier;
            switch (rotation)
            {
                case Position.RotationEnum.FRONT:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), ZeroModifier, NegativeFullModifier);
                    break;
                case Position.RotationEnum.TOP:
                    modifier = GetHandle1Or2DirectionModifier(handleTag);
                    break;
                case Position.RotationEnum.BACK:
                    modifier = GetHandle0Or1DirectionModifier(handleTag);
                    break;
                case Position.RotationEnum.BELOW:
                    modifier = GetTrueOrFalseValue(Value0Or3(handleTag), NegativeFullModifier, ZeroModifier);
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// Equals the LEFT-plane table with the rotation turned by two steps: RIGHT at FRONT
        /// matches LEFT at BACK, and RIGHT at TOP matches LEFT at BELOW, and so on.
        /// </summary>
        private static double GetHeightModifierForRightPlane(Position.RotationEnum rotation, int handleTag)
        {
            double modifier = ZeroModifier;
            switch (rotation)
            {
                case Position.RotationEnum.FRONT:
                    modifier = GetHandle0Or1DirectionModifier(handleTag);
                    break;
                case Position.RotationEnum.TOP:
                    modifier = GetTrueOrFalseValue(Value0Or3(handleTag), NegativeFullModifier, ZeroModifier);
                    break;
                case Position.RotationEnum.BACK:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), ZeroModifier, NegativeFullModifier);
                    break;
                case Position.RotationEnum.BELOW:
                    modifier = GetHandle1Or2DirectionModifier(handleTag);
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// Width counterpart of the MIDDLE-plane table: FRONT and BELOW split handles into 0 and 3
        /// versus the rest, while TOP and BACK split 0 and 1 versus the rest with opposite signs.
        /// </summary>
        private static double GetWidthModifierForMiddleDepth(Position.RotationEnum rotation, int handleTag)
        {
            double modifier = ZeroModifier;
            switch (rotation)
            {
                case Position.RotationEnum.FRONT:
                case Position.RotationEnum.BELOW:
                    modifier = GetTrueOrFalseValue(Value0Or3(handleTag), NegativeHalfModifier, PositiveHalfModifier);
                    break;
                case Position.RotationEnum.TOP:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), PositiveHalfModifier, NegativeHalfModifier);
                    break;
                case Position.RotationEnum.BACK:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), NegativeHalfModifier, PositiveHalfModifier);
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// Example: FRONT depth with FRONT rotation gives -1 for handles 0 and 3 and 0 for handles
        /// 1 and 2.
        /// </summary>
        private static double GetWidthModifierForFrontDepth(Position.RotationEnum rotation, int handleTag)
        {
            double modifier = ZeroModifier;
            switch (rotation)
            {
                case Position.RotationEnum.FRONT:
                    modifier = GetTrueOrFalseValue(Value0Or3(handleTag), NegativeFullModifier, ZeroModifier);
                    break;
                case Position.RotationEnum.TOP:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), ZeroModifier, NegativeFullModifier);
                    break;
                case Position.RotationEnum.BACK:
                    modifier = GetHandle1Or2DirectionModifier(handleTag);
                    break;
                case Position.RotationEnum.BELOW:
                    modifier = GetHandle0Or1DirectionModifier(handleTag);
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// Equals the FRONT-depth table with the rotation turned by two steps (FRONT↔BACK,
        /// TOP↔BELOW).
        /// </summary>
        private static double GetWidthModifierForBehindDepth(Position.RotationEnum rotation, int handleTag)
        {
            double modifier = ZeroModifier;
            switch (rotation)
            {
                case Position.RotationEnum.FRONT:
                    modifier = GetHandle1Or2DirectionModifier(handleTag);
                    break;
                case Position.RotationEnum.TOP:
                    modifier = GetHandle0Or1DirectionModifier(handleTag);
                    break;
                case Position.RotationEnum.BACK:
                    modifier = GetTrueOrFalseValue(Value0Or3(handleTag), NegativeFullModifier, ZeroModifier);
                    break;
                case Position.RotationEnum.BELOW:
                    modifier = GetTrueOrFalseValue(Value0Or1(handleTag), ZeroModifier, NegativeFullModifier);
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// Handles 1 and 2 get opposite signs; handles 0 and 3 and any out-of-range tag contribute
        /// nothing.
        /// </summary>
        private static double GetHandle1Or2DirectionModifier(int handleTag)
        {
            double modifier;
            switch (handleTag)
            {
                case 1:
                    modifier = NegativeFullModifier;
                    break;
                case 2:
                    modifier = PositiveFullModifier;
                    break;
                default:
                    modifier = ZeroModifier;
                    break;
            }
            return modifier;
        }

        /// <summary>
        /// Handles 0 and 1 get opposite signs; handles 2 and 3 and any out-of-range tag contribute
        /// nothing.
        /// </summary>
        private static double GetHandle0Or1DirectionModifier(int handleTag)
        {
            double modifier;
            switch (handleTag)
            {
                case 0:
                    modifier = NegativeFullModifier;
                    break;
                case 1:
                    modifier = PositiveFullModifier;
                    break;
                default:
                    modifier = ZeroModifier;
                    break;
            }
            return modifier;
        }

        private static double GetTrueOrFalseValue(bool booleanValue, double trueValue, double falseValue)
        {
            if (booleanValue)
            {
                return trueValue;
            }

            return falseValue;
        }

        private static int GetTrueOrFalseValue(bool booleanValue, int trueValue, int falseValue)
        {
            if (booleanValue)
            {
                return trueValue;
            }

            return falseValue;
        }

        /// <summary>
        /// Groups tags 0 and 3 against all others, which splits four corners or handles into {0,3}
        /// and {1,2}.
        /// </summary>
        private static bool Value0Or3(int value)
        {
            return value == 0 || value == 3;
        }

        /// <summary>
        /// Groups tags 0 and 1 against all others, which splits four corners or handles into {0,1}
        /// and {2,3}.
        /// </summary>
        private static bool Value0Or1(int value)
        {
            return value == 0 || value == 1;
        }

        /// <summary>
        /// Event handler subscribed in CreateControlsForFace; it passes sender and args unchanged
        /// to the callback given to the constructor.
        /// </summary>
        private void RectangleManipulatorOnModify(object sender, ModifiedEventArgs args)
        {
            rectangleManipulatorOnModifyMethod(sender, args);
        }

        #endregion
    }
}
