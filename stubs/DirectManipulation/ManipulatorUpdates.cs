// Stand-in for the host program's direct-manipulation services (grouped property updates of manipulators), written from the calls in src/.
using System;
using System.Collections.Generic;

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public abstract partial class Manipulator
    {
        private int updateDepth;
        private bool updatePending;

        /// <summary>Holds back UpdateView until the returned scope is disposed; then the view is updated once if a value changed.</summary>
        public IDisposable BeginUpdate()
        {
            updateDepth++;
            return new UpdateScope(this);
        }

        /// <summary>Stores a changed value and updates the view (once initialised, and not inside an update scope); false when the value is the same.</summary>
        protected bool SetValueAndUpdateView<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            if (updateDepth > 0)
            {
                updatePending = true;
            }
            else
            {
                InvokeUpdateView();
            }

            return true;
        }

        private void EndUpdate()
        {
            if (--updateDepth == 0 && updatePending)
            {
                updatePending = false;
                InvokeUpdateView();
            }
        }

        private sealed class UpdateScope : IDisposable
        {
            private Manipulator manipulator;

            public UpdateScope(Manipulator manipulator) => this.manipulator = manipulator;

            public void Dispose()
            {
                manipulator?.EndUpdate();
                manipulator = null;
            }
        }
    }
}
