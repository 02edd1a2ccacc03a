/*
 * Base for profile shapes that keep the interaction, graphics and manipulator services given at
 * construction. UpdateProfile stores a new part and profile information and then calls the
 * subclass's Update, so Update sees current values of Target and ProfileInformation.
 */
using Tekla.Structures.Model;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Manipulators;

namespace QuavoVan.Common.ProfileEditing
{
	public abstract class ShapeProfile
	{
		protected readonly IHandleInteractorService HandleInteractor;
		protected readonly IGraphicsContext GraphicsContext;
		protected readonly IManipulatorService ManipulatorManager;

		/// <summary>
		/// Stays unset until UpdateProfile runs with all three services present.
		/// </summary>
		protected Part Target { get; set; }

		protected ProfileInformation ProfileInformation { get; private set; }

		protected ShapeProfile(ProfileInformation profileInformation, IHandleInteractorService handleInteractor, IGraphicsContext graphicsContext, IManipulatorService manipulatorManager)
		{
			ProfileInformation = profileInformation;
			HandleInteractor = handleInteractor;
			GraphicsContext = graphicsContext;
			ManipulatorManager = manipulatorManager;
		}

		public void UpdateProfile(Part target, ProfileInformation profileInformation)
		{
			// When any service is null, nothing is stored and Update is not called, so Target and
			// ProfileInformation keep their earlier values.
			if (HandleInteractor == null || GraphicsContext == null || ManipulatorManager == null)
				return;

			ProfileInformation = profileInformation;
			Target = target;
			Update();
		}

		public abstract void Update();
	}
}
