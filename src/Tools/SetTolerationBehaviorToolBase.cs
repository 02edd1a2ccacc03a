namespace QuavoVan.Common.Tools
{
    using System;

    using Tekla.BIM.DirectManipulation.Services.Interaction;
    using Tekla.BIM.DirectManipulation.Services.Manipulators;
    using Tekla.BIM.DirectManipulation.Services.Session;
    using QuavoVan.Common.PolygonManipulation.ContextualTools;
    using Tekla.Structures.Model;

    /// <summary>
    /// Base class for restricted vertex tolerating.
    /// </summary>
    public abstract class SetTolerationBehaviorToolBase : Manipulator
    {
        /// <summary>
        /// The id of the PointTolerationChoosingToolBase
        /// </summary>
        public static readonly Guid PointTolerationId = new Guid("c6289834-2581-7d90-4a1d-73f4f0fb6315");

        /// <summary>
        /// The id of the SegmentTolerationChoosingToolBase
        /// </summary>
        public static readonly Guid SegmentTolerationId = new Guid("6bb0b8a8-74cc-f2cf-23f9-050fb57e0d6a");

        /// <summary>
        /// The <see cref="Events"/> to subscribe to
        /// </summary>
        private static readonly Events ModelEvents;
        /// <summary>
        /// Static, so one flag covers every tool instance in the process; it starts true so the
        /// first initialized tool clears stale saved states.
        /// </summary>
        private static bool resetSavedTolerationStates = true;

        /// <summary>
        /// The save id. Defined by the implementing types, see <see cref="SetTolerationBehaviorTool{TTarget,TTypes}"/>.
        /// </summary>
        protected abstract Guid Id { get; }

        /// <summary>
        /// Initializes the static members of the <see cref="SetTolerationBehaviorToolBase" /> class.
        /// </summary>
        static SetTolerationBehaviorToolBase()
        {
            // A failure to create or register the model events is swallowed, leaving the saved
            // states uncleared on later model loads instead of failing type initialization.
            try
            {
                ModelEvents = new Events();
                ModelEvents.ModelLoad += OnModelLoaded;
                ModelEvents.TeklaStructuresExit += OnTeklaStructuresExit;
                // Registration follows the subscriptions so no event arrives before both handlers
                // are attached.
                ModelEvents.Register();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Protected constructor, see <see cref="SetTolerationBehaviorTool{TTarget,TTypes}"/>.
        /// </summary>
        protected SetTolerationBehaviorToolBase()
            : base(null)
        {
            // All derived tools share this context name, so their saved states live in one store
            // keyed by Id.
            this.SessionName = "TolerationStates";
        }

        /// <summary>
        /// Gets the <see cref="ContextualToolType"/> of the contextual tool.
        /// </summary>
        public ContextualToolType ToolType => ContextualToolType.Appearance;

        /// <summary>
        /// Gets the accelerator.
        /// </summary>
        public Keys? Accelerator => Keys.Ctrl;

        /// <summary>
        /// Gets the session name.
        /// </summary>
        protected string SessionName { get; private set; }

        /// <summary>
        /// Gets the session context.
        /// </summary>
        protected ISession SessionStore { get; private set; }

        /// <inheritdoc/>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.SessionStore = this.Session.OpenContext(this.SessionName);

            // Only the first tool initialized after a model load clears the states; later tools
            // see false and keep what earlier tools saved this session.
            if (resetSavedTolerationStates)
            {
                resetSavedTolerationStates = false;
                // Both ids are cleared together, whichever tool runs first, so neither point nor
                // segment behavior survives into a newly loaded model.
                this.SessionStore.Save(PointTolerationId, null);
                this.SessionStore.Save(SegmentTolerationId, null);
            }
        }

        /// <summary>
        /// Detaches both handlers and unregisters so the static events do not outlive the
        /// application.
        /// </summary>
        private static void OnTeklaStructuresExit()
        {
            ModelEvents.ModelLoad -= OnModelLoaded;
            ModelEvents.TeklaStructuresExit -= OnTeklaStructuresExit;
            ModelEvents.UnRegister();
        }

        /// <summary>
        /// Only raises the flag; the actual clearing waits until the next tool initializes and has
        /// a session store.
        /// </summary>
        private static void OnModelLoaded()
        {
            resetSavedTolerationStates = true;
        }
    }
}
