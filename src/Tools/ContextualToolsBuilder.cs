/*
 * Builds contextual toolbar groups that hold a diagonal-dimension toggle, a toleration-behavior
 * button, or both. The builder creates one instance of each button in its constructor and hands
 * those same instances to every group it builds. State such as the toggle's checked flag and any
 * event subscriptions therefore carries over from one group to the next. Each Get method opens a
 * fresh context from the given controls service and adds the buttons to it, syncing the toggle to
 * the caller's current orientation first. A click on the toggle flips between the two orientations
 * and reports the new one through DimensionsOrientationOptionChanged.
 */
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using QuavoVan.Common.PolygonManipulation;

namespace QuavoVan.Common.Tools
{
    public class ContextualToolsBuilder
    {
        /// <summary>
        /// The two orientations are the pair the toggle flips between: the default one shows as
        /// unchecked and the optional one as checked.
        /// </summary>
        public ContextualToolsBuilder(DimensionOrientationTypes defaultDimensionOrientation, DimensionOrientationTypes optionalDimensionOrientation)
        {
            DimensionsVisibilityButton = new DimensionsVisibilityContextualToolButton(defaultDimensionOrientation, optionalDimensionOrientation);
            TolerationBehaviorButton = new TolerationBehaviorContextualToolButton();
        }

        public DimensionsVisibilityContextualToolButton DimensionsVisibilityButton { get; set; }
        public TolerationBehaviorContextualToolButton TolerationBehaviorButton { get; set; }

        public IControlsGroup GetForDimensionsVisibility(IControlsService controlsService, DimensionOrientationTypes selectedDimensionOrientation)
        {
            // Each call opens a new context, but the buttons added to it are the shared instances
            // held by this builder.
            var newControlsGroup = controlsService.OpenContext();

            newControlsGroup.Add(DimensionsVisibilityButton.GetDiagonalDimensionsVisibilityButton(selectedDimensionOrientation));

            return newControlsGroup;
        }

        public IControlsGroup GetForDimensionsVisibilityAndTolerationBehavior(IControlsService controlsService, DimensionOrientationTypes selectedDimensionOrientation, RestrictedTolerationTypes restrictedToleration)
        {
            var newControlsGroup = controlsService.OpenContext();

            newControlsGroup.Add(DimensionsVisibilityButton.GetDiagonalDimensionsVisibilityButton(selectedDimensionOrientation));
            newControlsGroup.Add(TolerationBehaviorButton.GetTolerationBehaviorButton(restrictedToleration));

            return newControlsGroup;
        }

        public IControlsGroup GetForTolerationBehavior(IControlsService controlsService, RestrictedTolerationTypes restrictedToleration)
        {
            var newControlsGroup = controlsService.OpenContext();

            newControlsGroup.Add(TolerationBehaviorButton.GetTolerationBehaviorButton(restrictedToleration));

            return newControlsGroup;
        }
    }

    public class DimensionsVisibilityContextualToolButton
    {
        public delegate void DimensionsOrientationOptionChangedEventHandler(DimensionOrientationTypes selectedDimensionsOrientationOption);

        public event DimensionsOrientationOptionChangedEventHandler DimensionsOrientationOptionChanged;

        private readonly ToggleButtonControl diagonalDimensionsVisibilityButton;
        private readonly DimensionOrientationTypes defaultDimensionsOrientationOption;
        private readonly DimensionOrientationTypes optionalDimensionsOrientationOption;

        /// <summary>
        /// Current orientation, overwritten by callers through
        /// GetDiagonalDimensionsVisibilityButton and flipped on each click.
        /// </summary>
        private DimensionOrientationTypes selectedDimensionsOrientationOption;

        public DimensionsVisibilityContextualToolButton(DimensionOrientationTypes defaultDimensionsOrientationOption, DimensionOrientationTypes optionalDimensionsOrientationOption)
        {
            this.defaultDimensionsOrientationOption = defaultDimensionsOrientationOption;
            this.optionalDimensionsOrientationOption = optionalDimensionsOrientationOption;
            // The button is created once and its Clicked handler is attached only here, so
            // returning it from several groups never adds a second handler.
            diagonalDimensionsVisibilityButton = new ToggleButtonControl(null);
            diagonalDimensionsVisibilityButton.Clicked += OnDiagonalDimensionsVisibilityButtonClicked;

            diagonalDimensionsVisibilityButton.Image = ToolbarBitmaps.Modify.VisibleNonAxisAlignedDimensions;
        }

        public ToggleButtonControl GetDiagonalDimensionsVisibilityButton(DimensionOrientationTypes selectedDimensionsVisibilityOrientationOption)
        {
            // The caller's value replaces whatever earlier clicks left here, so the button shown
            // matches the caller's current setting.
            selectedDimensionsOrientationOption = selectedDimensionsVisibilityOrientationOption;
            SetSettingsForDiagonalDimensionsVisibilityButton();

            return diagonalDimensionsVisibilityButton;
        }

        private void OnDiagonalDimensionsVisibilityButtonClicked(ControlBase sender)
        {
            // The optional value switches back to default, and any other value switches to
            // optional, including a value equal to neither option.
            selectedDimensionsOrientationOption = selectedDimensionsOrientationOption == optionalDimensionsOrientationOption
                ? defaultDimensionsOrientationOption
                : optionalDimensionsOrientationOption;

            SetSettingsForDiagonalDimensionsVisibilityButton();

            // Subscribers receive the already updated value, after Checked has been refreshed.
            if (DimensionsOrientationOptionChanged != null)
            {
                DimensionsOrientationOptionChanged(selectedDimensionsOrientationOption);
            }
        }

        private void SetSettingsForDiagonalDimensionsVisibilityButton()
        {
            diagonalDimensionsVisibilityButton.Tooltip = "tip_DiagonalDimensions";

            // If the selected value matches neither option, Checked keeps whatever value it had
            // before.
            if (selectedDimensionsOrientationOption == defaultDimensionsOrientationOption)
            {
                diagonalDimensionsVisibilityButton.Checked = false;
            }
            else if (selectedDimensionsOrientationOption == optionalDimensionsOrientationOption)
            {
                diagonalDimensionsVisibilityButton.Checked = true;
            }
        }
    }
}
