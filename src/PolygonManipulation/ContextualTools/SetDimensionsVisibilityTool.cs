/*
 * Offers a toggle button group on a loop node that shows or hides the orthogonal and total
 * dimensions. Each child button carries its node and dimension flag in Tag, so one static click
 * handler serves both buttons. That handler toggles the flag in the node's visible axes, refreshes
 * the dimensions of every segment in the polygon and swaps the eye image to match.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Tekla.BIM;
	using Tekla.BIM.DirectManipulation.Services.Controls;
	using Tekla.BIM.DirectManipulation.Services.Interaction;
	using Tekla.BIM.DirectManipulation.Services.Localization;
	using Tekla.BIM.DirectManipulation.Services.Manipulators;
	using Tekla.BIM.Toolkit;
	using Tekla.BIM.Utilities;
	using QuavoVan.Common;

	public sealed class SetDimensionsVisibilityTool : ToolBase<LoopNode>
	{
		///<inheritdoc/>
		public override ContextualToolType ToolType
		{
			get
			{
				return ContextualToolType.Appearance;
			}
		}

		///<inheritdoc/>
		public override IEnumerable<ControlBase> CreateNewControls(LoopNode targetNode)
		{
			// All is tested with HasFlag, so this button starts checked only when every bit of All
			// is set in VisibleAxes.
			var changeOrthogonalButton = GetDimensionChangeButton(
				"Orthogonal_Dimensions",
				targetNode,
				DimensionOrientationTypes.All);
			var changeTotalButton = GetDimensionChangeButton(
				"Total_Dimensions",
				targetNode,
				DimensionOrientationTypes.Total);
			return new ToggleButtonControl(
				null,
				ToolbarBitmaps.Modify.VisibleNonAxisAlignedDimensions,
				new IControl[] { changeOrthogonalButton, changeTotalButton })
			{
				Tooltip = "albl_Dimensions"
			}.AsArray();
		}

		private static ToggleButtonControl GetDimensionChangeButton(
			LocalizedString text,
			LoopNode node,
			DimensionOrientationTypes types)
		{
			var changeDimensionButton = new ToggleButtonControl()
			{
				Checked = node.Configuration.DimensionsConfiguration.VisibleAxes.HasFlag(types)
			};

			// OnDimensionStateChanged casts Tag back to this exact tuple type, so the two places
			// must change together.
			changeDimensionButton.Tag = Tuple.Create(node, types);
			changeDimensionButton.Text = text;
			changeDimensionButton.Tooltip = text;
			changeDimensionButton.Clicked += OnDimensionStateChanged;

			UpdateImage(changeDimensionButton, node, types);

			return changeDimensionButton;
		}

		private static void OnDimensionStateChanged(ControlBase sender)
		{
			Tuple<LoopNode, DimensionOrientationTypes> arguments = (Tuple<LoopNode, DimensionOrientationTypes>)sender.Tag;
			LoopNode node = arguments.Item1;
			DimensionOrientationTypes dimensions = arguments.Item2;
			NodeDimensionsConfiguration config = node.Configuration.DimensionsConfiguration;

			// VisibleAxes is replaced with Toggle's result rather than edited in place.
			config.VisibleAxes = config.VisibleAxes.Toggle(dimensions);

			// Every segment of the node's polygon recomputes its dimensions so the new visibility
			// shows up across the whole loop.
			node.Polygon.Segments.ForEach(segment =>
			{
				segment.UpdateDimensions();
			});

			UpdateImage(sender, node, dimensions);
		}

		private static void UpdateImage(Tekla.BIM.DirectManipulation.Services.Controls.IControl control, LoopNode node, DimensionOrientationTypes types)
		{
			// Reads the state after any toggle: the image is the open eye only when all of the
			// given flags are visible, and the hidden eye otherwise.
			string image = node.Configuration.DimensionsConfiguration.VisibleAxes.HasFlag(types) ?
				"Geometry.Eye" :
				"Geometry.EyeHidden";
			control.Image = image;
		}
	}
}
