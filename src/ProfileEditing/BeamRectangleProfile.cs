/*
 * Lets a user resize and reposition a beam with a rectangular profile through six face handles
 * built from the part's solid. Update rebuilds the handles only when the profile has no prefix.
 * RectangleProfileHelper.GetFaceTag maps each solid face to a tag from 0 to 5, and the handles are
 * kept only if all six slots fill. Selecting a handle makes it visible and has the helper build
 * controls for that face. The tag is remembered so the next rebuild restores those controls.
 * Dragging a handle with tag 0 to 3 draws a corner preview, and the end of a drag or a location
 * change applies the edit through the base class's UpdatePart.
 */
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using CoordinateSystem = Tekla.Structures.Geometry3d.CoordinateSystem;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Support for beam parts with rectangular profiles.
    /// </summary>
    public class BeamRectangleProfile : RectangleProfile
    {
        /// <summary>
        /// Builds the controls for one face; it is given the base class's
        /// RectangleManipulatorOnModify as its modify callback.
        /// </summary>
        private readonly RectangleProfileHelper rectangleProfileHelper;

        /// <summary>
        /// Indexed by face tag, and filled in step with faceHandles, so index i of both arrays
        /// refers to the same face.
        /// </summary>
        private readonly Face3[] faces;
        private readonly IFaceHandle[] faceHandles;

        /// <summary>
        /// Tag of the most recently selected face. It survives handle rebuilds so its controls can
        /// be recreated, and it starts at 4 so the first Update builds controls for that face.
        /// </summary>
        private int lastActiveFace;

        /// <summary>
        /// Constructor for BeamRectangleProfile.
        /// </summary>
        /// <param name="profileInformation">Information about the profile.</param>
        /// <param name="handleInteractor">HandleInteractor to be used.</param>
        /// <param name="graphicsContext">GraphicsContext to be used for visualization.</param>
        /// <param name="manipulatorManager">Instance of ManipulatorManager that provides means to create and manage custom manipulators.</param>
        public BeamRectangleProfile(ProfileInformation profileInformation, IHandleInteractorService handleInteractor, IGraphicsContext graphicsContext,
            IManipulatorService manipulatorManager)
            : base(profileInformation, handleInteractor, graphicsContext, manipulatorManager)
        {
            faces = new Face3[6];
            faceHandles = new IFaceHandle[6];

            lastActiveFace = 4;

            rectangleProfileHelper = new RectangleProfileHelper(manipulatorManager, RectangleManipulatorOnModify);
        }

        /// <summary>
        /// Update the Profile.
        /// </summary>
        public override void Update()
        {
            // When the profile has a prefix, nothing is rebuilt and any existing handles stay as
            // they are.
            if (string.IsNullOrEmpty(ProfileInformation.Prefix))
            {
                UpdateFaceHandles(Target.GetSolid(Solid.SolidCreationTypeEnum.NORMAL));
            }
        }

        /// <summary>
        /// Moves StartFace of the beam.
        /// </summary>
        /// <param name="startPosition">StartPosition</param>
        /// <param name="endPosition">EndPosition</param>
        protected override void MoveStartFace(Vector3 startPosition, Vector3 endPosition)
        {
            if (Target is Beam beam)
            {
                // The whole drag vector is added, so dragging from (0,0,0) to (100,0,0) shifts
                // StartPoint by 100 along global X.
                beam.StartPoint += (endPosition - startPosition).ToPoint();
            }
        }

        /// <summary>
        /// Moves StartFace of the beam using distance.
        /// </summary>
        /// <param name="distance">double value of distance to move.</param>
        protected override void MoveStartFace(double distance)
        {
            if (Target is Beam beam)
            {
                CoordinateSystem3 coordinateSystem = beam.GetCoordinateSystem().ToCoordinateSystem3();
                // Subtracting along local X here, while MoveEndFace adds along it, means the same
                // positive distance pushes the two faces in opposite directions along the axis.
                beam.StartPoint -= (coordinateSystem.UnitX * distance).ToPoint();
            }
        }

        /// <summary>
        /// Moves EndFace of the beam.
        /// </summary>
        /// <param name="startPosition">StartPosition</param>
        /// <param name="endPosition">EndPosition</param>
        protected override void MoveEndFace(Vector3 startPosition, Vector3 endPosition)
        {
            if (Target is Beam beam)
            {
                beam.EndPoint += (endPosition - startPosition).ToPoint();
            }
        }

        /// <summary>
        /// Moves EndFace of the beam using distance.
        /// </summary>
        /// <param name="distance">double value of distance to move.</param>
        protected override void MoveEndFace(double distance)
        {
            if (Target is Beam beam)
            {
                CoordinateSystem3 coordinateSystem = beam.GetCoordinateSystem().ToCoordinateSystem3();
                beam.EndPoint += (coordinateSystem.UnitX * distance).ToPoint();
            }
        }

        /// <summary>
        /// Moves Reference Points of the beam.
        /// </summary>
        /// <param name="modifiedHeightChange">modifiedHeightChange</param>
        /// <param name="modifiedWidthChange">modifiedWidthChange</param>
        /// <param name="handleTag">handleTag</param>
        protected override void MoveReferencePoints(double modifiedHeightChange, double modifiedWidthChange, int handleTag)
        {
            if (!(Target is Beam beam))
            {
                return;
            }

            // Width change goes along object Z and height change along object Y; for example,
            // width 10 and height 0 gives a translation of 10 along Z.
            Vector3 translation = modifiedWidthChange * Target.ObjectZDirection() + modifiedHeightChange * Target.ObjectYDirection();

            // A zero-length translation leaves both points unassigned.
            if (!translation.Length.ZeroLength())
            {
                // Both ends get the same translation, so the beam shifts sideways without changing
                // its length or direction.
                beam.StartPoint += translation.ToPoint();
                beam.EndPoint += translation.ToPoint();
            }
        }

        private static void FaceHandleHighlightChanged(IHandle sender, HandleStateEventArgs<bool> eventArgs)
        {
            // A handle stays shown after the pointer leaves it while it is selected.
            sender.Visible = eventArgs.State || sender.Selected;
        }

        private static void FaceHandleDragStarted(IHandle sender, HandleDragEventArgs eventArgs)
        {
            // Keeps the handle visible for the whole drag, even if the highlight drops.
            sender.Visible = true;
        }

        private void UpdateFaceHandles(Solid solid)
        {
            // Handles from the previous Update are disposed and their slots cleared before new ones
            // are built, so no stale handle keeps its event subscriptions or fills a tag left empty.
            ResetFaceHandlesAndFaces();

            // GetFaceTag uses this normalized local X together with the original global corners to
            // tell the six faces apart.
            UnitVector3 axisX = Target.GetCoordinateSystem().AxisX.ToVector3().GetNormalized();
            foreach (Face3 face in solid.GetFaces())
            {
                // A negative tag means the face matched none of the six slots, so it gets no
                // handle.
                int tag = RectangleProfileHelper.GetFaceTag(face, axisX, ProfileInformation.OriginalGlobalCorners);
                if (faces.Length == 6 && faceHandles.Length == 6 && face.Points != null && face.Points.Count != 0 && tag >= 0)
                {
                    faces[tag] = face;
                    // The handle's line runs from the face's first point along its normal, so
                    // drags move the face along its normal; this needs at least one point, as the
                    // check above ensures.
                    IFaceHandle faceHandle = HandleInteractor.CreateFaceHandle(face, HandleLocationType.Relative, HandleTargetType.General,
                        new Line3(face.Points[0], face.Normal), HandleCursorType.Movement);
                    faceHandle.Tag = tag;
                    // Hidden until it is hovered, selected or dragged.
                    faceHandle.Visible = false;
                    faceHandle.DragConfiguration.DrawTolerationBehavior = false;

                    // Hover and selection control visibility, drag-ongoing draws the preview, and
                    // drag-end and location change apply the edit.
                    faceHandle.Events.HighlightChanged += FaceHandleHighlightChanged;
                    faceHandle.Events.SelectedChanged += FaceHandleSelectionChanged;
                    faceHandle.Events.DragStarted += FaceHandleDragStarted;
                    faceHandle.Events.DragOngoing += OnFaceHandleDragOngoing;
                    faceHandle.Events.DragEnded += OnFaceHandleDragEnded;
                    faceHandle.Events.LocationChanged += OnFaceHandleLocationChanged;
                    faceHandles[tag] = faceHandle;
                }
            }

            // With fewer than six faces, the partial set is discarded, so no handles remain at
            // all.
            if (FaceHandlesAndFacesValid())
            {
                // Numeric input configuration receives the full faces array, which is why it only
                // runs once all six slots are filled.
                ConfigureFaceHandlesForNumericInput();
                CreateControlsForLastActiveFace();
            }
            else
            {
                ResetFaceHandlesAndFaces();
            }
        }

        private bool FaceHandlesAndFacesValid()
        {
            for (int i = 0; i < 6; i++)
            {
                if (faceHandles[i] == null || faces[i] == null)
                {
                    return false;
                }
            }

            return true;
        }

        private void ResetFaceHandlesAndFaces()
        {
            // Handles are disposed before their slots are nulled; otherwise their references would
            // be lost and they could not be disposed.
            DisposeFaceHandles();

            for (int i = 0; i < 6; i++)
            {
                faceHandles[i] = null;
                faces[i] = null;
            }
        }

        private void DisposeFaceHandles()
        {
            foreach (IFaceHandle faceHandle in faceHandles)
            {
                // Slots can be null after a reset or a partial fill.
                faceHandle?.Dispose();
            }
        }

        private void ConfigureFaceHandlesForNumericInput()
        {
            foreach (IFaceHandle faceHandle in faceHandles)
            {
                RectangleProfileHelper.ConfigureFaceHandleForNumericInput(faceHandle, faces);
            }
        }

        private void CreateControlsForLastActiveFace()
        {
            // Guards the index so a tag outside 0 to 5, or a missing face, creates no controls.
            if (lastActiveFace > -1 && lastActiveFace < 6 && faces.Length == 6 && faces[lastActiveFace] != null)
            {
                rectangleProfileHelper.CreateControlsForFace(Target, lastActiveFace, faces[lastActiveFace].Points, faces[lastActiveFace].Normal);
            }
        }

        private void FaceHandleSelectionChanged(IHandle sender, HandleStateEventArgs<bool> eventArgs)
        {
            // The tag was set to an int in UpdateFaceHandles.
            int activeFaceTag = (int)sender.Tag;

            if (eventArgs.State)
            {
                sender.Visible = true;
                // Remembered so CreateControlsForLastActiveFace restores this face's controls
                // after the next Update.
                lastActiveFace = activeFaceTag;
                if (lastActiveFace > -1 && lastActiveFace < 6 && faces.Length == 6 && faces[lastActiveFace] != null)
                {
                    rectangleProfileHelper.CreateControlsForFace(Target, activeFaceTag, faces[lastActiveFace].Points, faces[lastActiveFace].Normal);
                }
            }
            else
            {
                // A deselected handle is hidden even if it is still hovered, until the next
                // highlight change.
                sender.Visible = false;
            }
        }

        private void OnFaceHandleLocationChanged(IHandle sender, HandleLocationChangedEventArgs eventArgs)
        {
            if (eventArgs.Translation.Equivalent(Vector3.Zero))
            {
                return;
            }

            // The start is reconstructed from the current location: location (100,0,0) with
            // translation (20,0,0) gives a start of (80,0,0).
            Vector3 startLocation = sender.Location - eventArgs.Translation;
            Vector3 endLocation = sender.Location;
            int handleTag = (int)sender.Tag;
            
            // UpdatePart from the base class applies the move, measured in the object's Y and Z
            // directions.
            UpdatePart(startLocation, endLocation, handleTag, Target.ObjectYDirection(), Target.ObjectZDirection());
        }

        private void OnFaceHandleDragOngoing(IHandle sender, HandleDragEventArgs eventArgs)
        {
            int handleTag = (int)sender.Tag;
            // The corner preview covers only tags 0 to 3. Tags 4 and 5 get no preview.
            if (eventArgs.DeltaTranslation.ZeroVector() || handleTag <= -1 || handleTag >= 4)
            {
                return;
            }

            // Clears the previous step's preview so only the latest one is shown.
            GraphicsContext.Clear();

            Vector3 startLocation = eventArgs.StartLocation;
            // The delta is the total movement since the drag started, not the movement of this
            // step.
            Vector3 delta = sender.Location - startLocation;
            
            double moveAmountY;
            double moveAmountZ;
            // Even tags change only the Z amount and odd tags only the Y amount. With delta·Z =
            // 15, tag 2 gives +15 and tag 0 gives -15, and PointSolver flips the sign again per
            // tag when placing the corners.
            if (handleTag % 2 == 0)
            {
                moveAmountY = 0.0;
                moveAmountZ = delta.Dot(Target.ObjectZDirection());
                moveAmountZ *= (handleTag == 1 || handleTag == 2 ? 1 : -1);
            }
            else
            {
                moveAmountY = delta.Dot(Target.ObjectYDirection());
                moveAmountY *= (handleTag == 0 || handleTag == 1 ? 1 : -1);
                moveAmountZ = 0.0;
            }

            // Uses the original height and width, so the preview is relative to the profile as it
            // was before the edit.
            Vector3[] meshPoints = PointSolver.GetPreviewPointsForMovingPoint(Target, ProfileInformation.OriginalHeight, ProfileInformation.OriginalWidth, moveAmountY,
                moveAmountZ, handleTag);

            // Anything other than four points draws nothing.
            if (meshPoints.Length == 4)
            {
                RectangleProfileHelper.DrawPreviewLinesForCorner(GraphicsContext, meshPoints[0], meshPoints[1], meshPoints[2], meshPoints[3]);
            }
        }

        private void OnFaceHandleDragEnded(IHandle sender, HandleDragEndedEventArgs eventArgs)
        {
            // The preview is cleared whether or not an edit follows.
            GraphicsContext.Clear();

            if (eventArgs.Translation.Equivalent(Vector3.Zero))
            {
                return;
            }

            // The drag's own start location is used here, rather than subtracting the translation
            // as the location-change handler does.
            Vector3 startLocation = eventArgs.StartLocation;
            Vector3 endLocation = sender.Location;
            int handleTag = (int)sender.Tag;
            
            UpdatePart(startLocation, endLocation, handleTag, Target.ObjectYDirection(), Target.ObjectZDirection());
        }
    }
}
