namespace QuavoVan.Common.FaceManipulation
{
    using System.Collections.Generic;
    using Tekla.BIM.DirectManipulation.Services.Interaction;
    using Tekla.BIM.Geometry;
    using Tekla.Common.Geometry;
    using Tekla.Structures.DirectManipulation.Model;
    using Tekla.Structures.Model;

    /// <summary> Common flow for the flat face modifier manipulators.</summary>
    /// <typeparam name="TModelObject">Target model object type</typeparam>
    public abstract class FaceDraggingManipulator<TModelObject> : ModelObjectManipulator<TModelObject>
        where TModelObject : ModelObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FaceDraggingManipulator{TModelObject}"/> class.
        /// </summary>
        /// <param name="target">Target model object</param>
        protected FaceDraggingManipulator(TModelObject target)
            : base(target)
        {
            this.Faces = new List<Face3>();
        }

        /// <summary> Gets the faces that can be dragged. </summary>
        protected IList<Face3> Faces { get; }

        /// <summary> Gets the faces that will be used for the modification. </summary>
        /// <returns>Faces that can be used for manipulation.</returns>
        protected abstract ICollection<Face3> GetFaces();

        /// <summary> Handles the Face handle events. </summary>
        /// <param name="sender">Face handle.</param>
        /// <param name="args">Handle event aruments.</param>
        protected abstract void OnFaceChanged(IHandle sender, HandleLocationChangedEventArgs args);

        /// <summary> Validated the faces before they will be added to the preview.</summary>
        /// <param name="face">Face to check.</param>
        /// <returns>result of the face check.</returns>
        protected virtual bool Validate(Face3 face)
        {
            return true;
        }

        /// <summary>Post-processing of the face handle.</summary>
        /// <param name="faceHandle">Face handle</param>
        protected virtual void OnInitialize(IFaceHandle faceHandle)
        {
            // nothing by default
        }

        /// <inheritdoc/>
        protected override void UpdateView()
        {
            var faces = this.GetFaces();
            this.UpdateView(faces);
            this.CreateFaceHandles(faces);
        }

        /// <summary> Additional graphics for the preview that will be visible only for the first faces from the faces collection.</summary>
        /// <param name="faces">Faces that should be updated..</param>
        protected virtual void UpdateView(ICollection<Face3> faces)
        {
            // nothing by default
        }

        private static void OnHighlightChanged(IHandle sender, HandleStateEventArgs<bool> args)
        {
            // A highlighted handle shows while hovered and stays visible afterwards only if it is
            // selected.
            sender.Visible = args.State || sender.Selected;
        }

        private static void OnSelectionChanged(IHandle sender, HandleSelectionEventArgs args)
        {
            sender.Visible = args.State;
        }

        private static void OnDragStarted(IHandle sender, HandleDragEventArgs args)
        {
            sender.Visible = true;
        }

        private void OnDragEnded(IHandle sender, HandleDragEndedEventArgs args)
        {
            // An interrupted drag, such as a cancel, sends no change to OnFaceChanged.
            if (args.Interrupted)
            {
                return; // nothing to change, exit
            }

            this.OnFaceChanged(sender, args);
        }

        /// <summary>
        /// An empty or null face set keeps the existing handles and faces untouched.
        /// </summary>
        private void CreateFaceHandles(ICollection<Face3> faces)
        {
            if (faces == null || faces.Count <= 0)
            {
                return;
            }

            // Handles and faces are rebuilt together so that each handle Tag matches the index of
            // its face in Faces.
            this.HandleInteractor.Clear();
            this.Faces.Clear();

            var index = 0;
            foreach (var face in faces)
            {
                // Skipped faces do not advance the index, so Tag stays aligned with Faces.
                if (!this.Validate(face) || face.IsSelfIntersecting())
                {
                    continue; // mutants are not allowed
                }

                this.CreateFaceHandle(face, index);
                this.Faces.Add(face);
                index++;
            }
        }

        private void CreateFaceHandle(Face3 face, int index)
        {
            // The drag line runs through the first face point along the normal, so the handle
            // moves the face only along its normal.
            var handle = this.HandleInteractor.CreateFaceHandle(
                face,
                HandleLocationType.FaceCenter,
                HandleTargetType.LocalZ,
                new Line3(face.Points[0], face.Normal));

            // Handles start hidden and are shown by highlight, selection or drag events.
            handle.Visible = false;
            handle.Events.HighlightChanged += OnHighlightChanged;
            handle.Events.SelectedChanged += OnSelectionChanged;
            handle.Events.DragStarted += OnDragStarted;
            handle.Events.DragEnded += this.OnDragEnded;
            // LocationChanged and DragEnded both call OnFaceChanged, so implementations receive
            // intermediate and final positions alike.
            handle.Events.LocationChanged += this.OnFaceChanged;
            handle.Tag = index;
            handle.DragConfiguration.NumericInput.OffsetDirection = face.Normal;
            handle.DragConfiguration.NumericInput.Enabled = true;
            handle.DragConfiguration.DrawTolerationBehavior = false;
            this.OnInitialize(handle);
        }
    }
}
