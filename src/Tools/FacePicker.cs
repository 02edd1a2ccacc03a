/*
 * Runs a single face pick in the model and reports the picked face through FacePicked. Start
 * toggles: calling it while a pick is running stops that pick instead of starting another. While
 * the cursor moves, the toleration callback highlights the first candidate that carries a face.
 * Both callbacks clear the graphics first, so at most one highlight is ever shown.
 */
using System;
using System.Linq;
using Tekla.BIM;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Picking;
using Tekla.BIM.Geometry;
using Tekla.BIM.DirectManipulation.Services.Toleration;

namespace QuavoVan.Common.Tools
{
    [Localization("DotNetDialogStrings.ail")]
    public class FacePicker : Manipulator
    {
        public FacePicker() : base(null){}

        public event Action<Face3> FacePicked;

        public bool Picking => Picker.Picking;

        public void Start()
        {
            if (Picker.Picking)
            {
                Picker.StopPicking();
                return;
            }
            Picker.StartSinglePick(
                PickType.Face,
                "albl_Pick_plane",
                OnPlanePicked, 
                null,
                null,
                OnPickPointToleration);
        }

        private void OnPlanePicked(IPickerListener sender, SinglePickCompletedEventArgs args)
        {
            GraphicsContext.Clear();
            if (!args.Interrupted && args.Face != null)
            {
                // Nothing is raised when the pick was interrupted or did not hit a face.
                FacePicked.Raise(args.Face.Face);
            }
        }

        private void OnPickPointToleration(IPickerListener sender, PickPointResolveEventArgs args)
        {
            GraphicsContext.Clear();
            // Candidates without a face are skipped; if none has one, the cleared graphics stay
            // empty.
            var tolFace = args.Faces.FirstOrDefault(face => face.Face != null);
            if (tolFace == null)
            {
                return;
            }

            GraphicsContext.DrawMesh(tolFace.Face, FaceType.Normal, true);
        }
    }
}
