namespace QuavoVan.Common.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using Tekla.BIM;
    using Tekla.BIM.Collections;
    using Tekla.BIM.DirectManipulation.Services.Controls;
    using Tekla.BIM.DirectManipulation.Services.Interaction;
    using QuavoVan.Common.ToolbarBitmaps;

    /// <summary>
    /// Implementation of contextual tool for setting of tolerations. Changing tolerations behavior are called as Toggle (From single toggle button).
    /// It is a base class for restricted vertex tolerating.
    /// </summary>
    /// <typeparam name="TTarget">The type of target object to add tolerations to.</typeparam>
    /// <typeparam name="TTypes">The type of toleration states to save.</typeparam>
    public abstract class SetTolerationBehaviorTool<TTarget, TTypes> : SetTolerationBehaviorToolBase
    {
        private ToggleButtonControl toggleButton;

        /// <summary>
        /// Occurs when the the toggle has been toggled.
        /// </summary>
        public event Action<TTarget, TTypes> Changed;

        /// <summary>
        /// Applies the state to the object.
        /// </summary>
        /// <param name="state">The state object.</param>
        /// <param name="target">The object to apply the state to.</param>
        protected abstract void ApplyOn(object state, TTarget target);

        /// <summary>
        /// Creates the toggle buttons in no particular order. Eg: To create rotation 90, -90 and no rotation toggle buttons (Actually it is the base of switch case)
        /// </summary>
        /// <param name="target">Target selected for rotation - Here a vertex in the polygon</param>
        /// <returns> Rotation toggle buttons </returns>
        protected abstract PairList<ToggleButtonControl, TolerationToolTag<TTarget, TTypes>> CreateToggleButtons(TTarget target);

        /// <summary>
        /// Gets the toleration state of the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The state of target (current tolerated status - eg: Rotation90, Plane tolerated)</returns>
        protected abstract object GetTolerationState(TTarget target);

        /// <summary>
        /// Gets the <see cref="ToggleButtonControl"/> for the current state.
        /// </summary>
        private ToggleButtonControl ActiveButton => this.toggleButton.Children.OfType<ToggleButtonControl>().FirstOrDefault(b => b.Checked)
                                                    ?? this.toggleButton.Children.OfType<ToggleButtonControl>().First();

        /// <summary>
        /// Creates the new controls and returns later for creating a panel which contains (ToggleButton). Here control refers dialog controls.
        /// </summary>
        /// <param name="target">Target as generic - a vertex in some cases</param>
        /// <returns> Enumerable of control base</returns>
        public virtual IEnumerable<ControlBase> CreateNewControls(TTarget target)
        {
            object tolerationState;
            // A state saved earlier in the session is reapplied to each new target before its
            // buttons are built, so the last choice carries over; after a model load the stored
            // value is null and is still passed on.
            if (this.SessionStore.Load(this.Id, out tolerationState))
            {
                this.ApplyOn(tolerationState, target);
            }

            var panel = new SingletonCheckableControlContainer();
            var toggleButtons = this.CreateToggleButtons(target);
            // With no buttons the field is cleared, which makes InvokeByAccelerator return false
            // instead of dereferencing a stale control.
            if (toggleButtons == null || toggleButtons.Count == 0)
            {
                this.toggleButton = null;
                yield break;
            }

            foreach (var entry in toggleButtons)
            {
                panel.Children.Add(entry.Key);
                // The tag is read back on click by UpdateTolerationBehavior and SwitchToggle,
                // which cast it without a type check.
                entry.Key.Tag = entry.Value;
                entry.Key.Clicked += this.OnToggleButtonClicked;
            }

            this.toggleButton = new ToggleButtonControl(text: null, image: Modify.TolerationBehavior, arrowChildren: panel.Children.ToArray());
            // Must run after the field is assigned, since UpdateButton reads this.toggleButton.
            this.UpdateButton();
            yield return this.toggleButton;
        }

        /// <summary>
        /// This is responsible for changing 2D / 1D.
        /// </summary>
        /// <param name="target">The this.</param>
        /// <param name="accelerator">Accelerator</param>
        /// <returns>True or false</returns>
        public bool InvokeByAccelerator(TTarget target, Keys accelerator)
        {
            if (this.toggleButton == null || !this.AcceptAccelerator())
            {
                return false;
            }

            // With no checked child, the first child counts as active, so the accelerator then
            // moves to the second one.
            var active = this.ActiveButton;
            bool setNewButton = false;
            // Cycles to the child after the active one; e.g. with three children and the third
            // active, the loop ends without returning and the first child is chosen below.
            foreach (var newButton in this.toggleButton.Children)
            {
                if (setNewButton)
                {
                    return this.SwitchToggle(active, (ToggleButtonControl)newButton);
                }

                if (ReferenceEquals(newButton, active))
                {
                    setNewButton = true;
                }
            }

            if (setNewButton)
            {
                // Wraps around from the last child to the first.
                return this.SwitchToggle(active, (ToggleButtonControl)this.toggleButton.Children[0]);
            }

            // Reached only when the active button is not among the children.
            return false;
        }

        /// <summary>
        /// Called every time a toggle button is toggled. Will call the <see cref="TolerationToolTag{TTarget,TToolTypes}.Handler"/> and call the <see cref="OnTolerationBehaviorChanged(TTarget,TTypes)"/>.
        /// </summary>
        /// <param name="sender">The that was toggled, that triggered the change.</param>
        protected void OnToggleButtonClicked(ControlBase sender)
        {
            this.UpdateTolerationBehavior(sender);
        }

        /// <summary>
        /// Updates the main button.
        /// </summary>
        protected void UpdateButton()
        {
            // The main button mirrors the chosen child's image and tooltip but stays unchecked;
            // the choice shows through the image.
            var active = this.ActiveButton;
            this.toggleButton.Image = active.Image;
            this.toggleButton.Tooltip = active.Tooltip;
            this.toggleButton.Checked = false;
        }

        /// <summary>
        /// Called when the toggle has changed.
        /// </summary>
        /// <param name="target">The target to change the toleration behavior on.</param>
        /// <param name="tolerationTypes">The selected tolerations types.</param>
        /// <param name="saveState">If the state should be saved.</param>
        protected void OnTolerationBehaviorChanged(TTarget target, TTypes tolerationTypes, bool saveState)
        {
            // Subscribers are notified first; the state is read from the target afterwards, so it
            // reflects what the handler already applied.
            this.OnTolerationBehaviorChanged(target, tolerationTypes);

            if (saveState)
            {
                var tolerationState = this.GetTolerationState(target);
                this.SessionStore.Save(this.Id, tolerationState);
            }
        }

        /// <summary>
        /// Called when the toggle has changed.
        /// </summary>
        /// <param name="target">The target to change the toleration behavior on.</param>
        /// <param name="tolerationTypes">The selected tolerations types.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="target"/> is <see langword="null"/>.</exception>
        protected virtual void OnTolerationBehaviorChanged(TTarget target, TTypes tolerationTypes)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // Raise is called even when nobody subscribed to Changed.
            this.Changed.Raise(target, tolerationTypes);
        }

        /// <summary>
        /// Determines if the accelerator is accepted.
        /// </summary>
        /// <returns>True if accepted, else False</returns>
        protected virtual bool AcceptAccelerator()
        {
            return true;
        }

        /// <summary>
        /// This is responsible for changing 2D / 1D value passed to OnToggleButtonClicked sender to OnTolerationBehaviorChanged
        /// </summary>
        /// <param name="sender">The this. Called by toggle button clicked event</param>
        /// <returns>True or False</returns>
        private bool UpdateTolerationBehavior(ControlBase sender)
        {
            var button = (ToggleButtonControl)sender;
            // A click must never leave the clicked button unchecked, since ActiveButton relies on
            // a checked child.
            if (!button.Checked)
            {
                button.Checked = true;
            }

            var tag = (TolerationToolTag<TTarget, TTypes>)sender.Tag;
            // When the handler reports failure, nothing is saved and the main button keeps its old
            // image, although the clicked button stays checked.
            if (tag.Handler(tag.Target))
            {
                this.OnTolerationBehaviorChanged(tag.Target, tag.Types, true);
                this.UpdateButton();
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is responsible for changing 2D / 1D
        /// </summary>
        /// <param name="activeButton">ToggleButton 1 - current active button</param>
        /// <param name="newButton">ToggleButton 2 - new active button</param>
        /// <returns>True or False</returns>
        private bool SwitchToggle(ICheckControl activeButton, ToggleButtonControl newButton)
        {
            var oldTag = (TolerationToolTag<TTarget, TTypes>)activeButton.Tag;
            // A tag without a handler blocks switching by accelerator and leaves check states
            // unchanged.
            if (oldTag.Handler == null)
            {
                return false;
            }

            // The old button is unchecked first so that only the new one is checked when
            // ActiveButton is read in UpdateButton.
            activeButton.Checked = false;
            newButton.Checked = true;
            return this.UpdateTolerationBehavior(newButton);
        }
    }
}
