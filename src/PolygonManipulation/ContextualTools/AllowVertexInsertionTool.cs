/*
 * Provides a contextual toggle button that turns insertion-point handles on a loop node on or off.
 * The choice is kept in an optional session under a fixed Guid. Creating the control restores any
 * saved state into the node's configuration. A click flips the flag, refreshes each segment's
 * input handle and asks for a view update.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Session;
using Tekla.BIM.Toolkit;
using QuavoVan.Common.ToolbarBitmaps;

namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	public sealed class AllowVertexInsertionTool : ToolBase<LoopNode>
	{
		public static readonly Guid Identifier = new Guid("daa8de49-2dcd-452e-ac86-41a358fede43");
		public override ContextualToolType ToolType
		{
			get => ContextualToolType.Creation;
		}

		public ISession ContextualSession { get; set; }

		/// <summary>
		/// This is an iterator, so none of this runs until the caller enumerates the result; each
		/// enumeration yields one new button.
		/// </summary>
		public override IEnumerable<ControlBase> CreateNewControls(LoopNode targetNode)
		{
			bool isOn;
			// A saved session value wins and is written into the configuration, so the button and
			// the handles agree. With no session or no saved value, the button just mirrors the
			// current flag.
			if (ContextualSession != null && ContextualSession.Load(Identifier, out isOn)) {
				SwitchInsertionPoint(isOn, targetNode.Configuration);
			}
			else
			{
				isOn = targetNode.Configuration.EnabledHandleTypes.HasFlag(LoopNodeTypes.InsertionPoint);
			}

			var insertionHandlesButton = new ToggleButtonControl(null, null)
			{
				Checked = isOn,
				Image = Modify.EnableMidPointHandles,
				Tooltip = "tip_PointInsertionHandles",
				Tag = targetNode,
			};
			insertionHandlesButton.Clicked += OnShowAddPointHandles;

			yield return insertionHandlesButton;
		}

		private void OnShowAddPointHandles(ControlBase sender)
		{
			// The node comes back from the Tag set when the button was created.
			var targetNode = (LoopNode)sender.Tag;
			ILoopNodeConfiguration loopNodeConfiguration = targetNode.Configuration;
			SwitchInsertionPoint(!loopNodeConfiguration.EnabledHandleTypes.HasFlag(LoopNodeTypes.InsertionPoint), loopNodeConfiguration);
			targetNode.Polygon.Segments.ForEach(segment =>
			{
				segment.UpdateInputHandle();
			});
			targetNode.RaiseUpdateViewRequiredEvent();
		}

		private void SwitchInsertionPoint(bool on, ILoopNodeConfiguration loopNodeConfiguration)
		{
			// XOR flips the bit, so it is applied only when the state differs. For example,
			// on=true with the flag already set skips the toggle but still saves true.
			if (on != loopNodeConfiguration.EnabledHandleTypes.HasFlag(LoopNodeTypes.InsertionPoint))
			{
				loopNodeConfiguration.EnabledHandleTypes ^= LoopNodeTypes.InsertionPoint;
			}

			if (ContextualSession != null)
			{
				ContextualSession.Save(Identifier, loopNodeConfiguration.EnabledHandleTypes.HasFlag(LoopNodeTypes.InsertionPoint));
			}
		}
	}
}
