/*
 * Defines the segment-toleration toolbar: toggle buttons for free 3D movement, movement along the
 * segment, and movement across it. Subclasses supply how each toleration is detected on a target
 * and applied to it. Types is a flag set that chooses which options are built and which states are
 * accepted; all three are enabled by default. GetTolerationState reduces the target to one value.
 * ApplyOn(object, TTarget) turns such a value, given as its name or its integer text, back into a
 * setter call followed by a change notification.
 */
using System;
using Tekla.BIM.Collections;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Drags;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.Extensions;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.Tools
{
    public abstract class SetSegmentTolerationBehaviorTool<TTarget> : 
        SetTolerationBehaviorTool<TTarget, SegmentTolerationTypes>
    {
        #region Abstract methods

        protected abstract bool Is3DToleration(TTarget target);

        protected abstract bool Set3DToleration(TTarget target);

        protected abstract bool IsLongitudinalToleration(TTarget target);

        protected abstract bool SetLongitudinalToleration(TTarget target);

        protected abstract bool IsPerpendicularToleration(TTarget target);

        protected abstract bool SetPerpendicularToleration(TTarget target);
        #endregion

        protected SetSegmentTolerationBehaviorTool()
        {
            Types = SegmentTolerationTypes.Unrestricted | SegmentTolerationTypes.Longitudinal | SegmentTolerationTypes.Perpendicular;
        }
        public SegmentTolerationTypes Types { get; set; }

        protected override Guid Id => SegmentTolerationId;

        #region Overrides

        /// <summary>
        /// Longitudinal is tested before Perpendicular, so a reference that satisfies both reports
        /// Longitudinal. When neither matches, the unrestricted value is returned.
        /// </summary>
        protected override object GetTolerationState(TTarget target)
        {
            if (IsLongitudinalToleration(target))
                return SegmentTolerationTypes.Longitudinal;

            if (IsPerpendicularToleration(target))
                return SegmentTolerationTypes.Perpendicular;

            return PointTolerationTypes.Unrestricted;
        }

        /// <summary>
        /// The state is read from its ToString text: integer text is cast to the enum, otherwise a
        /// member name is parsed. For example, a boxed Longitudinal gives "Longitudinal", which
        /// fails int.TryParse and then parses by name. Text that is neither leaves isRead false and
        /// nothing happens, as with a null state or a type not enabled in Types.
        /// </summary>
        protected override void ApplyOn(object state, TTarget target)
        {
            if (state != null)
            {
                string stringState = state.ToString();
                SegmentTolerationTypes segmentTolerationType;
                bool isRead = true;
                if (!int.TryParse(stringState, out int stateInt))
                {
                    if (!Enum.TryParse(state.ToString(), out segmentTolerationType))
                    {
                        isRead = false;
                    }
                }
                else
                    segmentTolerationType = (SegmentTolerationTypes)stateInt;

                if (isRead && Types.HasFlag(segmentTolerationType))
                {
                    // Every enabled type other than Longitudinal and Perpendicular, including
                    // combined flags, falls through to free 3D movement.
                    if (segmentTolerationType == SegmentTolerationTypes.Longitudinal)
                        SetLongitudinalToleration(target);
                    else if (segmentTolerationType == SegmentTolerationTypes.Perpendicular)
                        SetPerpendicularToleration(target);
                    else
                        Set3DToleration(target);
                    OnTolerationBehaviorChanged(target, segmentTolerationType, false);
                }
            }
        }

        /// <summary>
        /// Builds one button per enabled type, in the order 3D, longitudinal, perpendicular. Each
        /// button is paired with a tag holding the target, a lambda that forwards to the matching
        /// setter, and the type. Checked is read from the target when the buttons are built, and
        /// each button uses the same string for its text and tooltip.
        /// </summary>
        protected override PairList<ToggleButtonControl, TolerationToolTag<TTarget, SegmentTolerationTypes>> CreateToggleButtons(TTarget target)
        {
            PairList<ToggleButtonControl, TolerationToolTag<TTarget, SegmentTolerationTypes>>
                controlPairs = new PairList<ToggleButtonControl, TolerationToolTag<TTarget, SegmentTolerationTypes>>();
            if (Types.HasFlag(SegmentTolerationTypes.Unrestricted))
            {
                var button3D = new ToggleButtonControl
                {
                    Checked = Is3DToleration(target),
                    Image = ToolbarBitmaps.Modify.TolerationBehavior3D,
                    Text = "tip_MoveIn3D",
                    Tooltip = "tip_MoveIn3D",
                };

                controlPairs.Add(
                    button3D,
                    new TolerationToolTag<TTarget, SegmentTolerationTypes>(
                        target,
                        (segment) =>  Set3DToleration(segment), 
                        SegmentTolerationTypes.Unrestricted));
            }

            if (Types.HasFlag(SegmentTolerationTypes.Longitudinal))
            {
                var longitudinalButton = new ToggleButtonControl
                {
                    Checked = IsLongitudinalToleration(target),
                    Image = ToolbarBitmaps.Modify.DragLongitudinal,
                    Text = "tip_MoveInParallelDirection",
                    Tooltip = "tip_MoveInParallelDirection",
                };

                controlPairs.Add(
                    longitudinalButton,
                    new TolerationToolTag<TTarget, SegmentTolerationTypes>(
                        target,
                        (segment) => SetLongitudinalToleration(segment),
                        SegmentTolerationTypes.Longitudinal));
            }

            if (Types.HasFlag(SegmentTolerationTypes.Perpendicular))
            {
                var perpendicularButton = new ToggleButtonControl
                {
                    Checked = IsPerpendicularToleration(target),
                    Image = ToolbarBitmaps.Modify.DragPerpendicular,
                    Text = "tip_MoveInPerpendicularDirection",
                    Tooltip = "tip_MoveInPerpendicularDirection",
                };

                controlPairs.Add(
                    perpendicularButton,
                    new TolerationToolTag<TTarget, SegmentTolerationTypes>(
                        target,
                        (segment) => SetPerpendicularToleration(segment), 
                        SegmentTolerationTypes.Perpendicular));
            }

            return controlPairs;
        }
        #endregion
    }
}
