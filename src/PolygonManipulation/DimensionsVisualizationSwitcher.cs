/*
 * Decides from three flags (highlight, selection and a toggle) whether a node's dimensions are
 * shown. Dimensions show for any set of flags except none or selection alone, and the callback
 * runs only when that result flips. Ending a highlight 250 ms or more after the previous highlight
 * change flips the toggle, unless this is disabled.
 */
using System;
using System.Linq;

using Tekla.BIM;

namespace QuavoVan.Common.PolygonManipulation
{
	public sealed class DimensionsVisualizationSwitcher
	{
		private const int HighlightSwitchTimeOut = 250;

		private readonly Action onStateChange;
		private DateTime lastHighlightTime;
		private SwitchState state;

		public DimensionsVisualizationSwitcher(Action onStateChange)
		{
			this.onStateChange = onStateChange;
		}

		public bool EnableDimensions
		{
			get
			{
				// Example: Selected|Highlighted gives true, while Selected alone gives false.
				return state != SwitchState.None && state != SwitchState.Selected;
			}
		}

		public bool SwitchByHighlightDisabled
		{
			get;
			set;
		}

		public void ToggleDimension(bool isEnabled)
		{
			SetStateFlag(SwitchState.Switched, isEnabled);
		}

		public void OnHighlightChanged(bool highlighted)
		{
			var time = DateTime.Now;

			if (!SwitchByHighlightDisabled && !highlighted)
			{
				// An unhighlight less than 250 ms after the last highlight change leaves the
				// toggle as it is.
				if ((time - lastHighlightTime).TotalMilliseconds >= HighlightSwitchTimeOut)
				{
					SetStateFlag(SwitchState.Switched, !state.HasFlag(SwitchState.Switched));
				}
			}

			lastHighlightTime = time;

			SetStateFlag(SwitchState.Highlighted, highlighted);

			if (!state.HasFlag(SwitchState.Selected) && !highlighted)
			{
				SetStateFlag(SwitchState.Highlighted, false);
			}
		}

		public void OnSelectionChanged(bool selected)
		{
			SetStateFlag(SwitchState.Selected, selected);
		}

		public void ResetState()
		{
			// With the zero time, the next unhighlight always passes the timeout.
			lastHighlightTime = new DateTime();
			foreach (SwitchState flag in state.GetFlags().Cast<SwitchState>())
			{
				SetStateFlag(flag, false);
			}
		}

		private void SetStateFlag(SwitchState flag, bool enabled)
		{
			bool wasEnabled = EnableDimensions;

			if (enabled)
			{
				state |= flag;
			}
			else
			{
				state &= ~flag;
			}

			if (EnableDimensions != wasEnabled)
			{
				onStateChange.Raise();
			}
		}

		[Flags]
		private enum SwitchState : byte
		{
			None = 0,
			Highlighted = 1 << 0,
			Selected = 1 << 1,
			Switched = 1 << 2
		}
	}
}
