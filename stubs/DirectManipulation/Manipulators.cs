// Stand-in for the host program's direct-manipulation services (manipulators and their manager), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Session;

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public partial interface IManipulatorService
    {
        void Attach(Manipulator manipulator);

        void Clear();
    }

    /// <summary>The host's manipulator manager: attaching a manipulator initialises it at once.</summary>
    public partial class ManipulatorManager : IManipulatorService
    {
        private readonly List<Manipulator> manipulators = new List<Manipulator>();

        public IReadOnlyList<Manipulator> Manipulators => manipulators;

        /// <summary>Every handle that the attached manipulators (and theirs, in turn) show.</summary>
        public IEnumerable<IHandle> Handles => manipulators.SelectMany(m => m.AllHandles);

        /// <summary>Everything that the attached manipulators (and theirs, in turn) have drawn.</summary>
        public IEnumerable<object> Drawn => manipulators.SelectMany(m => m.AllDrawn);

        public void Attach(Manipulator manipulator)
        {
            manipulators.Add(manipulator);
            manipulator.Initialize();
        }

        public void Clear()
        {
            foreach (var manipulator in manipulators.ToList())
            {
                manipulator.Dispose();
            }
            manipulators.Clear();
        }
    }

    public abstract partial class Manipulator : IDisposable
    {
        private object parent;
        private readonly HandleInteractor handleInteractor = new HandleInteractor();
        private readonly GraphicsContext graphicsContext = new GraphicsContext();
        private readonly ManipulatorManager manipulatorManager = new ManipulatorManager();

        protected Manipulator(object parent)
        {
            this.parent = parent;
        }

        public virtual object Parent { get => parent; set => parent = value; }

        public bool Initialized { get; private set; }

        protected IHandleInteractorService HandleInteractor => handleInteractor;

        protected IGraphicsContext GraphicsContext => graphicsContext;

        protected IManipulatorService ManipulatorManager => manipulatorManager;

        protected ISession Session { get; } = Tekla.BIM.DirectManipulation.Services.Session.Session.Global;

        internal IEnumerable<IHandle> AllHandles => handleInteractor.Handles.Concat(manipulatorManager.Handles);

        internal IEnumerable<object> AllDrawn => graphicsContext.Drawn.Concat(manipulatorManager.Drawn);

        public virtual void Dispose()
        {
            Initialized = false;
            manipulatorManager.Clear();
            handleInteractor.Clear();
            graphicsContext.Clear();
        }

        protected virtual void OnInitialize()
        {
        }

        protected void InvokeUpdateView()
        {
            if (Initialized)
            {
                UpdateView();
            }
        }

        protected virtual void UpdateView()
        {
        }

        internal void Initialize()
        {
            Initialized = true;
            OnInitialize();
            UpdateView();
        }
    }
}

namespace Tekla.Structures.DirectManipulation.Model
{
    using Tekla.BIM.DirectManipulation.Services.Manipulators;

    public abstract partial class ModelObjectManipulator<TModelObject> : Manipulator
        where TModelObject : Tekla.Structures.Model.ModelObject
    {
        protected ModelObjectManipulator(TModelObject target)
            : base(target)
        {
            Target = target;
        }

        public TModelObject Target { get; private set; }

        /// <summary>The host calls this when the target object changed in the model, and then redraws the manipulator.</summary>
        public bool Update(Tekla.Structures.Model.Identifier identifier)
        {
            var updated = UpdateTarget(identifier);
            InvokeUpdateView();
            return updated;
        }

        protected virtual bool UpdateTarget(Tekla.Structures.Model.Identifier identifier)
        {
            if (!(new Tekla.Structures.Model.Model().SelectModelObject(identifier) is TModelObject updated))
            {
                return false;
            }
            var oldInstance = Target;
            Target = updated;
            Parent = updated;
            OnTargetObjectUpdated(oldInstance);
            return true;
        }

        protected virtual void OnTargetObjectUpdated(TModelObject oldInstance)
        {
        }
    }
}
