// Stand-in for the host program's direct-manipulation services (grouped property updates of manipulators and advanced graphics), written from the calls in src/.
using System;
using System.Collections.Generic;

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public abstract partial class Manipulator
    {
        private ViewUpdates updates;

        /// <summary>Holds back UpdateView until the returned scope is disposed; then the view is updated once if a value changed.</summary>
        public IDisposable BeginUpdate() => Updates.Begin();

        /// <summary>Stores a changed value and updates the view (once initialised, and not inside an update scope); false when the value is the same.</summary>
        protected bool SetValueAndUpdateView<T>(ref T field, T value) => Updates.Set(ref field, value);

        private ViewUpdates Updates => updates ?? (updates = new ViewUpdates(InvokeUpdateView));
    }

    /// <summary>Not part of the host's API: the update scopes of a manipulator or an advanced graphic.</summary>
    internal sealed class ViewUpdates
    {
        private readonly Action updateView;
        private int depth;
        private bool pending;

        internal ViewUpdates(Action updateView) => this.updateView = updateView;

        internal IDisposable Begin()
        {
            depth++;
            return new Scope(this);
        }

        internal bool Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            if (depth > 0)
            {
                pending = true;
            }
            else
            {
                updateView();
            }

            return true;
        }

        private void End()
        {
            if (--depth == 0 && pending)
            {
                pending = false;
                updateView();
            }
        }

        private sealed class Scope : IDisposable
        {
            private ViewUpdates owner;

            public Scope(ViewUpdates owner) => this.owner = owner;

            public void Dispose()
            {
                owner?.End();
                owner = null;
            }
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    /// <summary>A value change of an advanced graphic redraws it, once at the end of an update block.</summary>
    public abstract partial class AdvancedGraphic
    {
        private Manipulators.ViewUpdates updates;

        protected bool SetValueAndUpdateView<T>(ref T field, T value) => Updates.Set(ref field, value);

        public IDisposable BeginUpdate() => Updates.Begin();

        private Manipulators.ViewUpdates Updates => updates ?? (updates = new Manipulators.ViewUpdates(InvokeUpdateView));
    }
}
