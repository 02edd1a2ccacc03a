namespace QuavoVan.Common.Tools
{
    using Tekla.BIM.DirectManipulation.Services.Controls;
    using QuavoVan.Common.PolygonManipulation;
    using QuavoVan.Common.ToolbarBitmaps;

    /// <summary>
    /// Class for creating toleration behavior toggle button.
    /// </summary>
    public class TolerationBehaviorContextualToolButton
    {
        private readonly ToggleButtonControl tolerationBehaviorButton;

        private RestrictedTolerationTypes selectedTolerationBehaviorOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="TolerationBehaviorContextualToolButton" /> class.
        /// </summary>
        public TolerationBehaviorContextualToolButton()
        {
            // The button has no children; a click flips between the two options instead of opening
            // a list.
            this.tolerationBehaviorButton =
                new ToggleButtonControl(image: null, text: null, arrowChildren: new IControl[0]);

            this.tolerationBehaviorButton.Clicked += this.OnTolerationBehaviorButtonClicked;
        }

        /// <summary>
        /// The event handler to notify a subscriber that toleration behavior has changed.
        /// </summary>
        /// <param name="selectedTolerationOption">Selected vertex toleration behavior.</param>
        public delegate void TolerationBehaviorOptionChangedEventHandler(
            RestrictedTolerationTypes selectedTolerationOption);

        /// <summary>
        /// The event that is triggered when toleration behavior button is pressed.
        /// </summary>
        public event TolerationBehaviorOptionChangedEventHandler TolerationBehaviorOptionChanged;

        /// <summary>
        /// Gets the toleration behavior toggle button.
        /// </summary>
        /// <param name="selectedTolerationOption">Current container vertex toleration behavior.</param>
        /// <returns>Toggle button.</returns>
        public ToggleButtonControl GetTolerationBehaviorButton(RestrictedTolerationTypes selectedTolerationOption)
        {
            this.selectedTolerationBehaviorOption =
                selectedTolerationOption;
            this.SetSettingsForTolerationBehaviorButton();

            return this.tolerationBehaviorButton;
        }

        private void OnTolerationBehaviorButtonClicked(ControlBase sender)
        {
            // Any value other than Plane, Line included, becomes Plane, so an unexpected option
            // falls back to Plane on the first click.
            this.selectedTolerationBehaviorOption =
                this.selectedTolerationBehaviorOption == RestrictedTolerationTypes.Plane
                    ? RestrictedTolerationTypes.Line
                    : RestrictedTolerationTypes.Plane;

            this.SetSettingsForTolerationBehaviorButton();

            // Subscribers get the option after the image and checked state already show it.
            this.TolerationBehaviorOptionChanged?.Invoke(this.selectedTolerationBehaviorOption);
        }

        private void SetSettingsForTolerationBehaviorButton()
        {
            this.tolerationBehaviorButton.Tooltip = "tip_MoveInLocalZDirectionOrInXYPlane";

            // Plane shows unchecked and Line checked; any other value keeps the previous image and
            // checked state with only the tooltip set.
            if (this.selectedTolerationBehaviorOption == RestrictedTolerationTypes.Plane)
            {
                this.tolerationBehaviorButton.Image = Modify.TolerationBehavior2D;
                this.tolerationBehaviorButton.Checked = false;
            }
            else if (this.selectedTolerationBehaviorOption == RestrictedTolerationTypes.Line)
            {
                this.tolerationBehaviorButton.Image = Modify.TolerationBehavior1D;
                this.tolerationBehaviorButton.Checked = true;
            }
        }
    }
}
