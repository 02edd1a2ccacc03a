/*
 * Lets a user resize the diameter of a round-profile beam by dragging a single point handle.
 * Update reads the beam and computes a center point and a fixed point. It then recreates the
 * handle one radius from the center, along the line from the fixed point through the center, and
 * passes that line as the toleration line. While dragging, the radius vector grows by half of each
 * delta, the beam's profile string is rewritten, the center is recomputed from position offsets,
 * and a measurement and circle are drawn as feedback. The drag-end and location-changed handlers
 * pass the new diameter to UpdatePart. The handlers rely on the axes, offsets and direction stored
 * by Update, so Update must run before any drag.
 */
using Tekla.BIM.DirectManipulation.Primitives;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Represents CircleProfile Stock behaviour for beam
    /// </summary>
    public class BeamCircleProfile : CircleProfile
    {
        /// <summary>
        /// Beam end point minus the transformed profile offset; the toleration line starts here.
        /// </summary>
        private Vector3 fixedPoint;
        private IPointHandle radialHandle;
        /// <summary>
        /// Set in GetFixedPoint and reused during a drag to rebuild the center point.
        /// </summary>
        private Vector3 transformedProfileOffset;
        /// <summary>
        /// Runs from the center to the handle, so its length is the current radius; drag deltas
        /// accumulate into it.
        /// </summary>
        private Vector3 radiusVector;
        /// <summary>
        /// Unit direction from fixedPoint to centerPoint, or UnitX when the two coincide.
        /// </summary>
        private UnitVector3 tolerationLineDirection;
        private Vector3 centerPoint;
        /// <summary>
        /// Beam local axes captured at Update; the drag uses Y and Z for offsets and X as the
        /// circle's normal.
        /// </summary>
        private UnitVector3 axisX;
        private UnitVector3 axisY;
        private UnitVector3 axisZ;

        /// <summary>
        /// Initializes the instance of CircleProfile
        /// </summary>
        /// <param name="profileInformation">Profile Information of the beam</param>
        /// <param name="handleInteractor"></param>
        /// <param name="graphicsContext"></param>
        /// <param name="manipulatorManager"></param>
        public BeamCircleProfile(ProfileInformation profileInformation, IHandleInteractorService handleInteractor, IGraphicsContext graphicsContext, IManipulatorService manipulatorManager)
            : base(profileInformation, handleInteractor, graphicsContext, manipulatorManager)
        {
        }

        /// <summary>
        /// Method to Update the CircleProfile Stock
        /// </summary>
        public override void Update()
        {
            // Targets that are not beams leave the existing handle untouched.
            Beam beam = Target as Beam;
            if (beam == null)
            {
                return;
            }

            this.centerPoint = this.GetCenterPoint(beam);
            // GetFixedPoint also stores the axes and transformed offset, and both points must be
            // set before GetPointHandleLocation derives the direction.
            this.fixedPoint = this.GetFixedPoint(beam);
            Vector3 pointHandleLocation = this.GetPointHandleLocation();
            var tolerationLine = new Line3(this.fixedPoint, this.tolerationLineDirection);
            this.InitializeRadialHandle(pointHandleLocation, tolerationLine);
        }

        private void InitializeRadialHandle(Vector3 location, Line3 tolerationLine)
        {
            // Disposing the previous handle keeps repeated Update calls from stacking handles that
            // carry subscribed events.
            this.radialHandle?.Dispose();
            this.radialHandle = this.HandleInteractor.CreatePointHandle(location, HandleLocationType.FreeLocation, HandleTargetType.StrictlyOnTarget, tolerationLine, HandleCursorType.Arrow);
            this.radialHandle.Visible = true;
            this.radialHandle.DragConfiguration.DrawTolerationBehavior = false;
            this.radialHandle.DragConfiguration.DrawDragDistance = false;
            this.radialHandle.Events.SelectedChanged += new HandleEventHandler<HandleSelectionEventArgs>(this.OnRadialHandleSelectionChanged);
            this.radialHandle.Events.DragOngoing += new HandleTranslationEventHandler<HandleDragEventArgs>(this.OnRadialHandleDragOngoing);
            this.radialHandle.Events.DragEnded += new HandleTranslationEventHandler<HandleDragEndedEventArgs>(this.OnRadialHandleDragEnded);
            this.radialHandle.Events.LocationChanged += new HandleEventHandler<HandleLocationChangedEventArgs>(this.OnRadialHandleLocationChanged);
        }

        private Vector3 GetCenterPoint(Beam beam)
        {
            // Corners 0 and 2 are averaged and shifted by the beam vector; corners (0,0,0) and
            // (100,100,0) on a beam from (0,0,0) to (0,0,5000) give (50,50,5000).
            Vector3 firstCorner = this.ProfileInformation.OriginalGlobalCorners[0];
            Vector3 oppositeCorner = this.ProfileInformation.OriginalGlobalCorners[2];
            return (((oppositeCorner + firstCorner) * 0.5) + (beam.EndPoint.ToVector3() - beam.StartPoint.ToVector3()));
        }

        private Vector3 GetFixedPoint(Beam beam)
        {
            Vector3 positionOffset;
            // The offsets depend on the profile's new height and width and on the beam's depth and
            // plane settings.
            this.GetProfileAndPositionOffsets(this.ProfileInformation, beam, out var profileOffset, out positionOffset);

            this.axisX = beam.ObjectXDirection();
            this.axisY = beam.ObjectYDirection();
            this.axisZ = beam.ObjectZDirection();

            this.transformedProfileOffset = CircleProfileOffsets.GetProfileOffset(beam, profileOffset, this.axisY, this.axisZ);
            return beam.EndPoint.ToVector3() - this.transformedProfileOffset;
        }

        private Vector3 GetPointHandleLocation()
        {
            // Normalizing fails when the center equals the fixed point, because the difference is
            // a zero vector; UnitX keeps the handle placeable.
            if (!(this.centerPoint - this.fixedPoint).TryGetNormalized(out this.tolerationLineDirection))
            {
                this.tolerationLineDirection = UnitVector3.UnitX;
            }

            // Half of NewHeight is the radius; a height of 200 puts the handle 100 from the center
            // along the direction.
            this.radiusVector = this.tolerationLineDirection * this.ProfileInformation.NewHeight * 0.5;
            return this.centerPoint + this.radiusVector;
        }

        private void OnRadialHandleSelectionChanged(IHandle sender, HandleStateEventArgs<bool> eventArgs)
        {
            // The handle is shown only while it is selected.
            sender.Visible = eventArgs.State;
        }

        private void OnRadialHandleLocationChanged(IHandle sender, HandleLocationChangedEventArgs eventArgs)
        {
            if (eventArgs.Translation.Equivalent(Vector3.Zero))
            {
                return;
            }

            // Twice the distance from the center gives the diameter; a handle 75 away yields 150.
            var newHeight = (sender.Location - this.centerPoint).Length * 2;

            if (newHeight.ZeroLength())
            {
                // A zero diameter is rejected by moving the handle back by the same translation,
                // and nothing is applied.
                sender.Location -= eventArgs.Translation;
                return;
            }

            this.UpdatePart(newHeight);
        }

        private void OnRadialHandleDragEnded(IHandle sender, HandleDragEndedEventArgs eventArgs)
        {
            // Removes the measurement and circle drawn during the drag.
            this.GraphicsContext.Clear();

            // An interrupted or empty drag commits nothing: the part is read back, and the size
            // and the handle go back to the original.
            if (eventArgs.Interrupted || eventArgs.Translation.Equivalent(Vector3.Zero))
            {
                this.Target.Select();
                this.ProfileInformation.GetNewProfile(this.ProfileInformation.OriginalHeight);
                this.Update();
                return;
            }

            // The diameter comes from the accumulated radius vector, not from the handle location.
            var newHeight = this.radiusVector.Length * 2;

            if (newHeight.ZeroLength())
            {
                // A collapsed radius falls back to the original height and puts the handle back at
                // its start.
                newHeight = this.ProfileInformation.OriginalHeight;
                sender.Location = eventArgs.StartLocation;
            }

            this.UpdatePart(newHeight);
        }

        private void OnRadialHandleDragOngoing(IHandle sender, HandleDragEventArgs eventArgs)
        {
            // A step with no movement neither clears nor redraws.
            if (eventArgs.DeltaTranslation.ZeroVector())
            {
                return;
            }

            this.GraphicsContext.Clear();

            Beam beam = Target as Beam;
            if (beam == null)
            {
                return;
            }

            // update radius vector by calculating total translation based on the delta at current location
            this.radiusVector += eventArgs.DeltaTranslation * 0.5;

            // With a radius of 100, a delta of 40 along the direction adds 20, giving a radius of
            // 120 and a diameter of 240 for the new profile string.
            var newRadius = this.radiusVector.Length;
            beam.Profile.ProfileString = this.ProfileInformation.GetNewProfile(newRadius * 2);

            Vector3 positionOffset;
            Vector3 profileOffset;
            this.GetProfileAndPositionOffsets(this.ProfileInformation, beam, out profileOffset, out positionOffset);

            // Calculate new offset for rotated profile on both local axis.
            // If only profile has shifted, then
            // Multiply the half of the profile change with the rotated beam local axis using the transformation matrix
            Vector3 centerPointOffset = CircleProfileOffsets.GetCenterPointOffset(beam, positionOffset, this.axisY, this.axisZ);

            // The transformed profile offset is the one captured at Update, not one recomputed for
            // the new size.
            this.centerPoint = beam.EndPoint.ToVector3() + centerPointOffset + this.transformedProfileOffset;

            // At zero radius the center is still updated, but nothing is drawn and the handle
            // stays visible.
            if (newRadius.ZeroLength())
            {
                return;
            }

            // give feedback
            var startLocation = this.centerPoint - (this.tolerationLineDirection * newRadius);
            // The measurement spans the full diameter along the toleration direction, and the
            // circle lies in the plane normal to axisX.
            var endLocation = this.centerPoint + (this.tolerationLineDirection * newRadius);
            AdvancedGraphicFactory.DrawMeasurement(this.GraphicsContext, startLocation, endLocation, MeasurementEndPointSizeType.Normal, null);
            this.GraphicsContext.DrawCircle(this.centerPoint, this.axisX, newRadius, CurveType.Normal, null);

            // Hidden while feedback is drawn; selecting the handle shows it again.
            this.radialHandle.Visible = false;
        }

        /// <summary>
        /// Gets the profile and position offsets.
        /// </summary>
        /// <param name="profileInformation"></param>
        /// <param name="beam"></param>
        /// <param name="profileOffset">The profile offset.</param>
        /// <param name="positionOffset">The position offset.</param>
        private void GetProfileAndPositionOffsets(ProfileInformation profileInformation, Part beam, out Vector3 profileOffset, out Vector3 positionOffset)
        {
            // Depth cases offset along local Y and plane cases along local Z; an enum value not
            // matched below leaves that component zero.
            profileOffset = new Vector3();
            positionOffset = new Vector3();

            switch (beam.Position.Depth)
            {
                case Position.DepthEnum.MIDDLE:
                    // MIDDLE depth moves only the position, by the negated depth offset.
                    positionOffset = positionOffset + new Vector3(0, -beam.Position.DepthOffset, 0);
                    break;
                case Position.DepthEnum.FRONT:
                    // FRONT with NewHeight 200 and DepthOffset 10 gives a profile offset of
                    // (0,100,0) and a position offset of (0,10,0); BEHIND mirrors both signs.
                    profileOffset = profileOffset + new Vector3(0, profileInformation.NewHeight / 2, 0);
                    positionOffset = positionOffset + new Vector3(0, beam.Position.DepthOffset, 0);
                    break;
                case Position.DepthEnum.BEHIND:
                    profileOffset = profileOffset + new Vector3(0, -profileInformation.NewHeight / 2, 0);
                    positionOffset = positionOffset + new Vector3(0, -beam.Position.DepthOffset, 0);
                    break;
            }

            switch (beam.Position.Plane)
            {
                case Position.PlaneEnum.MIDDLE:
                    // MIDDLE plane, like MIDDLE depth, shifts only the position, by the negated
                    // plane offset.
                    positionOffset = positionOffset + new Vector3(0, 0, -beam.Position.PlaneOffset);
                    break;
                case Position.PlaneEnum.LEFT:
                    // LEFT shifts the profile by minus half the width in Z, and RIGHT by plus
                    // half, with the matching sign on the plane offset.
                    profileOffset = profileOffset + new Vector3(0, 0, -profileInformation.NewWidth / 2);
                    positionOffset = positionOffset + new Vector3(0, 0, -beam.Position.PlaneOffset);
                    break;
                case Position.PlaneEnum.RIGHT:
                    profileOffset = profileOffset + new Vector3(0, 0, profileInformation.NewWidth / 2);
                    positionOffset = positionOffset + new Vector3(0, 0, beam.Position.PlaneOffset);
                    break;
            }
        }
    }
}
