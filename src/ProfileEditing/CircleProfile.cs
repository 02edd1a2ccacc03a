/*
 * Base for circle profile editors: builds a profile string from a diameter, writes it to the
 * target part, then modifies the part and commits the model. An empty profile string stops the
 * update before anything changes.
 */
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Structures.Model;

namespace QuavoVan.Common.ProfileEditing
{
    /// <summary>
    /// Represents a template for circle profiles.
    /// </summary>
    public abstract class CircleProfile : ShapeProfile
    {
        protected CircleProfile(
            ProfileInformation profileInformation,
            IHandleInteractorService handleInteractor,
            IGraphicsContext graphicsContext,
            IManipulatorService manipulatorManager)
            : base(profileInformation, handleInteractor, graphicsContext, manipulatorManager)
        { }

        protected void UpdatePart(double diameter)
        {
            var newProfile = ProfileInformation.GetNewProfile(diameter);
            if (!TryUpdateTargetProfile(newProfile))
                return;

            // Runs only after the new profile string is set, so the part is saved with it; the
            // commit follows.
            Target.Modify();
            new Tekla.Structures.Model.Model().CommitChanges("TsCommand:Common.DirectModification");
        }

        private bool TryUpdateTargetProfile(string newProfile)
        {
            // An empty result leaves the part's profile untouched.
            if (newProfile == string.Empty)
            {
                return false;
            }

            Target.Profile.ProfileString = newProfile;
            return true;
        }
    }
}
