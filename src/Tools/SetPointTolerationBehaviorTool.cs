/*
 * Provides the point-toleration toolbar for a drag target, with subclasses supplying how each
 * toleration is read from and written to that target. The buttons offer free 3D movement, movement
 * in a default plane, along a line, along a subclass-defined line, and in a custom plane picked
 * from a model face. Types is a flag set that chooses which options are offered and accepted. A
 * custom plane is chosen in two steps: its button starts a face picker, and the picked face's
 * plane is applied and kept in customPlaneState, which the next CreateNewControls replays and
 * clears. States of the form GetTolerationState returns are applied back through ApplyOn(object,
 * TTarget), which takes an enum value, its integer text or a Plane3.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Tekla.BIM.Collections;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Drags;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace QuavoVan.Common.Tools
{
    public abstract class SetPointTolerationBehaviorTool<TTarget> :
        SetTolerationBehaviorTool<TTarget, PointTolerationTypes>
    {
        /// <summary>
        /// Picker for the current custom-plane selection. It is null until the custom-plane button
        /// is first used and is replaced on each use.
        /// </summary>
        private FacePicker facePicker;
        /// <summary>
        /// State captured after a face is picked. It is held until the next CreateNewControls
        /// reapplies it, then reset to null.
        /// </summary>
        private object customPlaneState;

        #region Abstract methods

        protected abstract Plane3? GetCustomPlane(TTarget target);

        protected abstract bool Is3DToleration(TTarget target);

        protected abstract bool Set3DToleration(TTarget target);

        protected abstract bool IsCustomPlaneToleration(TTarget target);

        protected abstract void SetCustomPlaneToleration(TTarget target, Plane3 plane);

        protected abstract bool IsDefaultPlaneToleration(TTarget target);

        protected abstract bool SetDefaultPlaneToleration(TTarget target);

        protected abstract bool IsLineToleration(TTarget target);

        protected abstract bool SetLineToleration(TTarget target);

        #endregion

        protected SetPointTolerationBehaviorTool()
        {
            // All five types are enabled by default, but AlongLine is only offered or applied when
            // IsAlongineTolerationApplicable is also true.
            Types = PointTolerationTypes.Unrestricted | PointTolerationTypes.Line | PointTolerationTypes.DefaultPlane |
                    PointTolerationTypes.CustomPlane | PointTolerationTypes.AlongLine;
        }

        public PointTolerationTypes Types { get; set; }

        /// <summary>
        /// Gates the along-line option. Without it, no along-line button is built, a requested
        /// AlongLine falls back to 3D movement, and GetTolerationState never reports AlongLine.
        /// </summary>
        public bool IsAlongineTolerationApplicable { get; set; }

        protected override Guid Id => PointTolerationId;

        #region Methods

        protected virtual string UnrestrictedTolerationName => "tip_MoveIn3D";

        protected virtual string DefaultPlaneTolerationName => "tip_MoveInXYPlane";

        protected virtual string CustomPlaneTolerationName => "tip_MoveInSelectedPlane";

        protected virtual string LineTolerationName => "tip_MoveInZDirection";

        protected virtual string MiddleLineTolerationName => "tip_MoveAlongLine";

        /// <summary>
        /// Gets the toleration state for <see cref="PointTolerationTypes"/>.
        /// </summary>
        /// <param name="pointTolerationTypes"><see cref="PointTolerationTypes"/></param>
        /// <param name="customPlane">Selected plane if <paramref name="pointTolerationTypes"/> is <see cref="PointTolerationTypes.CustomPlane"/></param>
        /// <returns>selected <paramref name="customPlane"/> if <paramref name="pointTolerationTypes"/> is <see cref="PointTolerationTypes.CustomPlane"/>, otherwise <paramref name="pointTolerationTypes"/></returns>
        public static object GetTolerationState(
            PointTolerationTypes pointTolerationTypes,
            Plane3? customPlane = null)
        {
            // A CustomPlane request returns the boxed plane instead of the enum, so customPlane
            // must have a value then, because Nullable.Value throws InvalidOperationException
            // otherwise. Any other type is returned boxed as it is.
            return pointTolerationTypes == PointTolerationTypes.CustomPlane ? 
                (object)customPlane.Value : 
                pointTolerationTypes;
        }

        public void ApplyOn(TTarget target, PointTolerationTypes tolerationTypes, Plane3? customPlane = null)
        {
            // HasFlag passes when every bit of tolerationTypes is set in Types, so a disabled type
            // is ignored without error. A combination of enabled flags passes this check but
            // equals no single branch below, so it reaches the ArgumentException.
            if (!Types.HasFlag(tolerationTypes))
                return;

            if (tolerationTypes == PointTolerationTypes.Unrestricted)
                Set3DToleration(target);
            else if (tolerationTypes == PointTolerationTypes.DefaultPlane)
                SetDefaultPlaneToleration(target);
            else if (tolerationTypes == PointTolerationTypes.CustomPlane)
                SetCustomPlaneToleration(target, customPlane.Value);
            else if (tolerationTypes == PointTolerationTypes.Line)
                SetLineToleration(target);
            else if (tolerationTypes == PointTolerationTypes.AlongLine)
            {
                // When along-line toleration is not applicable, the request becomes free 3D
                // movement instead of being ignored.
                if (IsAlongineTolerationApplicable)
                    SetAlongLineToleration(target);
                else
                    Set3DToleration(target);
            }
            else
                throw new ArgumentException("Unsupported toleration types: " + tolerationTypes);
        }

        #endregion

        #region Overrides

        public override IEnumerable<ControlBase> CreateNewControls(TTarget target)
        {
            // Starts from the base class controls and appends the custom-plane button only when
            // CustomPlane is enabled.
            List<ControlBase> controls = new List<ControlBase>(base.CreateNewControls(target));

            if (Types.HasFlag(PointTolerationTypes.CustomPlane))
            {
                if (customPlaneState != null)
                {
                    // Replays the state stored by OnPickedFace onto the target being shown, then
                    // clears it so it is applied only once.
                    ApplyOn(customPlaneState, target);
                    customPlaneState = null;
                }

                // Checked reflects the target's current state. The tag routes the click to
                // OnSelectCustomPlane instead of a setter, since the plane is not known until a
                // face is picked.
                var customPlaneButton = new ToggleButtonControl
                {
                    Checked = IsCustomPlaneToleration(target),
                    Image = ToolbarBitmaps.Modify.SetSnapPlane,
                    Tooltip = CustomPlaneTolerationName,
                    Tag = new TolerationToolTag<TTarget, PointTolerationTypes>(
                        target, OnSelectCustomPlane, PointTolerationTypes.CustomPlane),
                };

                customPlaneButton.Clicked += OnToggleButtonClicked;
                controls.Add(customPlaneButton);
            }

            return controls;
        }

        /// <summary>
        /// Decodes a state from its ToString text. Integer text is cast to the enum, a member name
        /// is parsed with Enum.TryParse, and anything else is treated as CustomPlane with the state
        /// unboxed as a plane. For example, a boxed Line gives "Line", which fails int.TryParse and
        /// then parses by name, while a Plane3 fails both and fills customPlane. A null state, or a
        /// type not enabled in Types, changes nothing.
        /// </summary>
        protected override void ApplyOn(object state, TTarget target)
        {
            Plane3? customPlane = null;
            if (state != null)
            {
                PointTolerationTypes pointTolerationType;
                if (!int.TryParse(state.ToString(), out int stateInt))
                {
                    if (!Enum.TryParse(state.ToString(), out pointTolerationType))
                    {
                        pointTolerationType = PointTolerationTypes.CustomPlane;
                        // A state that is not a Plane3 leaves customPlane null here, and the
                        // CustomPlane branch of ApplyOn then throws on .Value.
                        customPlane = state as Plane3?;
                    }
                }
                else
                    pointTolerationType = (PointTolerationTypes)stateInt;

                if (Types.HasFlag(pointTolerationType))
                {
                    ApplyOn(target, pointTolerationType, customPlane);
                    OnTolerationBehaviorChanged(target, pointTolerationType, false);
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins: default plane, line, custom
        /// plane, along line, then Unrestricted as the fallback. The default plane is tested before
        /// GetCustomPlane because the handle subclass returns any Plane3 snap reference from it,
        /// including the default plane. A custom plane is returned as the boxed Plane3 so that
        /// ApplyOn can restore it.
        /// </summary>
        protected override object GetTolerationState(TTarget target)
        {
            if (IsDefaultPlaneToleration(target))
                return PointTolerationTypes.DefaultPlane;
            
            if (IsLineToleration(target))
                return PointTolerationTypes.Line;

            var customPlane = GetCustomPlane(target);
            if (customPlane != null)
                return customPlane.Value;

            if (IsAlongineTolerationApplicable && IsAlongLineToleration(target))
                return PointTolerationTypes.AlongLine;

            return PointTolerationTypes.Unrestricted;
        }

        /// <summary>
        /// Builds one button per enabled type. Each button is paired with a tag that carries the
        /// target, the setter to run and the type it stands for. Checked is read from the target at
        /// build time. The custom-plane button is built in CreateNewControls instead of here.
        /// </summary>
        protected override PairList<ToggleButtonControl, TolerationToolTag<TTarget, PointTolerationTypes>> CreateToggleButtons(
            TTarget target)
        {
            PairList<ToggleButtonControl, TolerationToolTag<TTarget, PointTolerationTypes>> 
                controlPairs = new PairList<ToggleButtonControl, TolerationToolTag<TTarget, PointTolerationTypes>>();
            if (Types.HasFlag(PointTolerationTypes.Unrestricted))
            {
                var button3D = new ToggleButtonControl
                {
                    Checked = Is3DToleration(target),
                    Image = ToolbarBitmaps.Modify.TolerationBehavior3D,
                    Text = UnrestrictedTolerationName,
                    Tooltip = UnrestrictedTolerationName,
                };

                controlPairs.Add(
                    button3D, 
                    new TolerationToolTag<TTarget, PointTolerationTypes>(
                        target, 
                        Set3DToleration, 
                        PointTolerationTypes.Unrestricted));
            }

            if (Types.HasFlag(PointTolerationTypes.DefaultPlane))
            {
                var button2D = new ToggleButtonControl
                {
                    Checked = IsDefaultPlaneToleration(target),
                    Image = ToolbarBitmaps.Modify.TolerationBehavior2D,
                    Text = DefaultPlaneTolerationName,
                    Tooltip = DefaultPlaneTolerationName,
                };

                controlPairs.Add(
                    button2D,
                    new TolerationToolTag<TTarget, PointTolerationTypes>(
                        target,
                        SetDefaultPlaneToleration, 
                        PointTolerationTypes.DefaultPlane));
            }

            if (Types.HasFlag(PointTolerationTypes.Line))
            {
                var button1D = new ToggleButtonControl
                {
                    Checked = IsLineToleration(target),
                    Image = ToolbarBitmaps.Modify.TolerationBehavior1D,
                    Text = LineTolerationName,
                    Tooltip = LineTolerationName,
                };

                controlPairs.Add(
                    button1D,
                    new TolerationToolTag<TTarget, PointTolerationTypes>(
                        target,
                        SetLineToleration, 
                        PointTolerationTypes.Line));
            }

            // This button appears only when both the applicability switch and the AlongLine flag
            // are set.
            if(IsAlongineTolerationApplicable)
            {
                if (Types.HasFlag(PointTolerationTypes.AlongLine))
                {
                    var buttonAlongLine = new ToggleButtonControl
                    {
                        Checked = IsAlongLineToleration(target),
                        Image = ToolbarBitmaps.Modify.DragLongitudinal,
                        Text = MiddleLineTolerationName,
                        Tooltip = MiddleLineTolerationName,
                    };

                    controlPairs.Add(
                        buttonAlongLine,
                        new TolerationToolTag<TTarget, PointTolerationTypes>(
                            target,
                            SetAlongLineToleration, 
                            PointTolerationTypes.AlongLine));
                }
            }

            return controlPairs;
        }

        /// <summary>
        /// Accelerators are refused while a face pick is in progress and accepted before any picker
        /// exists.
        /// </summary>
        protected override bool AcceptAccelerator() => facePicker == null || !facePicker.Picking;

        #endregion

        #region Virtual methods

        /// <summary>
        /// By default, along-line toleration is never detected, and the setter applies nothing and
        /// returns false; subclasses override both methods to support it.
        /// </summary>
        protected virtual bool IsAlongLineToleration(TTarget target) => false;

        protected virtual bool SetAlongLineToleration(TTarget target) => false;

        #endregion

        #region Private methods

        /// <summary>
        /// Starts interactive face picking instead of setting a toleration, so it returns false;
        /// the plane is applied later in OnPickedFace. Existing manipulators are cleared first so
        /// that the picker is the one attached, and each call creates a new picker.
        /// </summary>
        private bool OnSelectCustomPlane(TTarget target)
        {
            UpdateButton();

            // Remove current manipulators represented by correct managers
            base.ManipulatorManager.Clear();

            facePicker = new FacePicker();
            ManipulatorManager.Attach(facePicker);
            // The lambda captures target, so the picked face is applied to the target whose button
            // was clicked.
            facePicker.FacePicked += f => OnPickedFace(target, f);
            facePicker.Start();
            return false;
        }

        private void OnPickedFace(TTarget target, Face3 face)
        {
            SetCustomPlaneToleration(target, face.Plane);
            OnTolerationBehaviorChanged(target, PointTolerationTypes.CustomPlane, true);
            // Reads the state back from the target, which yields the boxed plane when the subclass
            // reports it, and keeps it for CreateNewControls to reapply.
            customPlaneState = GetTolerationState(target);
        }

        #endregion
    }
}
