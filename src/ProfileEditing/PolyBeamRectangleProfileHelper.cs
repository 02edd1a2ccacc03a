/*
 * Creates and maintains the rectangle manipulators for a part's start face (tag 4) and end face
 * (tag 5), kept in a dictionary by tag. CreateSimpleProfileControls adds a manipulator the first
 * time a tag is seen and updates it in place after that. The end one is removed when no last face
 * is found. Every manipulator's OnModify is routed to the callback given to the constructor.
 * GetRectangleProfileInformation separately builds the profile rectangle in local coordinates from
 * the part's depth, plane and rotation settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    public class PolyBeamRectangleProfileHelper
    {
        /// <summary>
        /// Maps handle tag to manipulator; because Dictionary.Add fails on a duplicate key, callers
        /// check ContainsKey before configuring.
        /// </summary>
        private readonly Dictionary<int, RectangleManipulator> rectangleManipulators;
        private readonly Tekla.BIM.DirectManipulation.Services.Manipulators.IManipulatorService manipulatorManager;
        private readonly Action<object, ModifiedEventArgs> rectangleManipulatorOnModifyMethod;
        private Part target;
        private ProfileInformation profileInformation;

        public PolyBeamRectangleProfileHelper(Part part, ProfileInformation partProfileInformation, Tekla.BIM.DirectManipulation.Services.Manipulators.IManipulatorService manipulatorManager, Action<object, ModifiedEventArgs> rectangleManipulatorOnModifyMethod)
        {
            this.target = part;
            this.profileInformation = partProfileInformation;
            this.manipulatorManager = manipulatorManager;
            this.rectangleManipulatorOnModifyMethod = rectangleManipulatorOnModifyMethod;

            this.rectangleManipulators = new Dictionary<int, RectangleManipulator>();
        }

        /// <summary>
        /// Must be called before CreateSimpleProfileControls, so new manipulators and offsets use
        /// the current part and profile data.
        /// </summary>
        public void Update(Part part, ProfileInformation partProfileInformation)
        {
            this.target = part;
            this.profileInformation = partProfileInformation;
        }

        public void CreateSimpleProfileControls(Vector3 targetPoint, List<Vector3> controlPoints, Face3 lastFace)
        {
            if (controlPoints == null || controlPoints.Count < 2)
            {
                return;
            }

            var vertices = this.GetStartFacePoints();

            if (this.rectangleManipulators.ContainsKey(4))
            {
                // The start face manipulator faces against the profile normal, pointing out of the
                // part's start.
                this.UpdateRectangleManipulator(vertices, -this.profileInformation.Normal, 4);
            }
            else
            {
                this.ConfigureRectangleManipulator(vertices, -this.profileInformation.Normal, 4);
            }

            if (lastFace != null)
            {
                var segment = new Segment3(controlPoints[controlPoints.Count - 2], controlPoints[controlPoints.Count - 1]);

                if (this.rectangleManipulators.ContainsKey(5))
                {
                    // The end manipulator uses the last segment's direction as its normal, which
                    // is the direction IsLastFace matched against the face normal.
                    this.UpdateRectangleManipulator(new List<Vector3>(lastFace.Points), segment.Direction, 5);
                }
                else
                {
                    this.ConfigureRectangleManipulator(lastFace.Points, segment.Direction, 5);
                }
            }
            else if (this.rectangleManipulators.ContainsKey(5))
            {
                // Unsubscribing before Dispose stops a removed manipulator from calling the
                // callback.
                this.rectangleManipulators[5].OnModify -= this.RectangleManipulatorOnModify;
                this.rectangleManipulators[5].Dispose();
                this.rectangleManipulators.Remove(5);
            }
        }

        /// <summary>
        /// Builds corners in the local profile plane, with Y as height and Z as width, centred on
        /// zero. They are shifted by the depth and plane offsets, rotated about the local X axis,
        /// and then moved by the rotated position offset. For example, height 200 and width 100
        /// give (0,100,-50) to (0,-100,-50), and Depth FRONT shifts every Y by a further 100.
        /// </summary>
        public RectangleProfileInfo GetRectangleProfileInformation(List<Vector3> controlPoints)
        {
            var info = new RectangleProfileInfo();

            // Corners are filled only when the info's vertex array has exactly four slots;
            // otherwise it is returned with no heights or corners set.
            if (info.Vertices.Length == 4)
            {
                info.Vertices[0] = new Vector3(0, this.profileInformation.OriginalHeight / 2.0, -this.profileInformation.OriginalWidth / 2.0);
                info.Vertices[1] = new Vector3(0, this.profileInformation.OriginalHeight / 2.0, this.profileInformation.OriginalWidth / 2.0);
                info.Vertices[2] = new Vector3(0, -this.profileInformation.OriginalHeight / 2.0, this.profileInformation.OriginalWidth / 2.0);
                info.Vertices[3] = new Vector3(0, -this.profileInformation.OriginalHeight / 2.0, -this.profileInformation.OriginalWidth / 2.0);

                var rotationAngle = this.GetRotationAngle();
                var cos = Math.Cos(rotationAngle);
                var sin = Math.Sin(rotationAngle);

                Vector3 profileOffset;
                Vector3 positionOffset;

                this.GetProfileAndPositionOffsets(out profileOffset, out positionOffset);
                // The position offset is rotated by the same angle as the corners, so it follows
                // the rotated profile.
                positionOffset = new Vector3(0d, positionOffset.Y * cos - positionOffset.Z * sin, positionOffset.Y * sin + positionOffset.Z * cos);

                for (var i = 0; i < 4; i++)
                {
                    info.Vertices[i] += profileOffset;
                    info.Vertices[i] = new Vector3(0, info.Vertices[i].Y * cos - info.Vertices[i].Z * sin, info.Vertices[i].Y * sin + info.Vertices[i].Z * cos);
                    info.Vertices[i] += positionOffset;
                }

                info.Height = this.profileInformation.OriginalHeight;
                info.Width = this.profileInformation.OriginalWidth;
            }

            return info;
        }

        private List<Vector3> GetStartFacePoints()
        {
            var vertices = new List<Vector3>();

            // Any corner count other than four gives an empty list.
            if (this.profileInformation.OriginalGlobalCorners.Length == 4)
            {
                vertices.Add(this.profileInformation.OriginalGlobalCorners[0]);
                vertices.Add(this.profileInformation.OriginalGlobalCorners[1]);
                vertices.Add(this.profileInformation.OriginalGlobalCorners[2]);
                vertices.Add(this.profileInformation.OriginalGlobalCorners[3]);
            }

            return vertices;
        }

        private void RectangleManipulatorOnModify(object sender, ModifiedEventArgs args)
        {
            this.rectangleManipulatorOnModifyMethod.Invoke(sender, args);
        }

        private void ConfigureRectangleManipulator(IList<Vector3> vertices, UnitVector3 normal, int tag)
        {
            var manipulator = new RectangleManipulator(this.target, vertices, normal, tag);
            manipulator.OnModify += this.RectangleManipulatorOnModify;
            this.manipulatorManager.Attach(manipulator);
            this.rectangleManipulators.Add(tag, manipulator);
        }

        private void UpdateRectangleManipulator(List<Vector3> vertices, UnitVector3 normal, int tag)
        {
            if (this.rectangleManipulators.ContainsKey(tag))
            {
                // Vertices and normal are both set inside one BeginUpdate scope, which is disposed
                // after the second assignment.
                using (this.rectangleManipulators[tag].BeginUpdate())
                {
                    this.rectangleManipulators[tag].Vertices = vertices;
                    this.rectangleManipulators[tag].Normal = normal;
                }
            }
        }

        /// <summary>
        /// For depth, FRONT and BEHIND shift the profile by half the height, positive and negative,
        /// and MIDDLE shifts only the position. For plane, LEFT and RIGHT shift by half the width.
        /// The signed depth and plane offsets go into positionOffset; enum values not listed leave
        /// both at zero.
        /// </summary>
        private void GetProfileAndPositionOffsets(out Vector3 profileOffset, out Vector3 positionOffset)
        {
            profileOffset = default;
            positionOffset = default;

            switch (this.target.Position.Depth)
            {
                case Position.DepthEnum.MIDDLE:
                    positionOffset += new Vector3(0d, -this.target.Position.DepthOffset, 0d);
                    break;
                case Position.DepthEnum.FRONT:
                    profileOffset += new Vector3(0.0, this.profileInformation.OriginalHeight / 2.0, 0.0);
                    positionOffset += new Vector3(0d, this.target.Position.DepthOffset, 0d);
                    break;
                case Position.DepthEnum.BEHIND:
                    profileOffset += new Vector3(0.0, -this.profileInformation.OriginalHeight / 2.0, 0.0);
                    positionOffset += new Vector3(0d, -this.target.Position.DepthOffset, 0d);
                    break;
            }

            switch (this.target.Position.Plane)
            {
                case Position.PlaneEnum.MIDDLE:
                    positionOffset += new Vector3(0d, 0d, -this.target.Position.PlaneOffset);
                    break;
                case Position.PlaneEnum.LEFT:
                    profileOffset += new Vector3(0.0, 0.0, -this.profileInformation.OriginalWidth / 2.0);
                    positionOffset += new Vector3(0d, 0d, -this.target.Position.PlaneOffset);
                    break;
                case Position.PlaneEnum.RIGHT:
                    profileOffset += new Vector3(0.0, 0.0, this.profileInformation.OriginalWidth / 2.0);
                    positionOffset += new Vector3(0d, 0d, this.target.Position.PlaneOffset);
                    break;
            }
        }

        /// <summary>
        /// Turns RotationOffset from degrees into radians and adds a quarter or half turn for the
        /// rotation enum. For example, an offset of 30 with FRONT gives 30° − 90° = −60° in
        /// radians; other values add nothing.
        /// </summary>
        private double GetRotationAngle()
        {
            var angleInRadians = this.target.Position.RotationOffset * Math.PI / 180.0;
            switch (this.target.Position.Rotation)
            {
                case Position.RotationEnum.FRONT:
                    angleInRadians -= Math.PI / 2;
                    break;
                case Position.RotationEnum.BACK:
                    angleInRadians += Math.PI / 2;
                    break;
                case Position.RotationEnum.BELOW:
                    angleInRadians += Math.PI;
                    break;
            }

            return angleInRadians;
        }
    }
}
