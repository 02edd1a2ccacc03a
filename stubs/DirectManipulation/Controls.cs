// Stand-in for the host program's direct-manipulation services (contextual toolbar controls), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Localization;

namespace Tekla.BIM.DirectManipulation.Services.Controls
{
    public delegate void ControlEventHandler(ControlBase sender);

    public partial interface IControl
    {
        /// <summary>A toolbar image, or the name of one of the host's images.</summary>
        object Image { get; set; }

        object Tag { get; set; }
    }

    public partial interface ICheckControl : IControl
    {
        bool Checked { get; set; }
    }

    /// <summary>
    /// A control of a contextual toolbar: it holds its values until the user acts on it. Values set from code raise
    /// no event (ChamferPropertiesTool fills fresh boxes from a vertex's chamfer, which must not be written back).
    /// </summary>
    public abstract partial class ControlBase : IControl
    {
        public object Image { get; set; }
        public object Tag { get; set; }
        public LocalizedString Tooltip { get; set; }
        public LocalizedString Text { get; set; }
        public bool Visible { get; set; } = true;

        public override string ToString() => $"{GetType().Name} '{(string.IsNullOrEmpty(Text.Key) ? Tooltip.Key : Text.Key)}'";
    }

    public partial class LabelControl : ControlBase
    {
        public LabelControl(LocalizedString text, object image)
        {
            Text = text;
            Image = image;
        }
    }

    public partial class ButtonControl : ControlBase
    {
        public event ControlEventHandler Clicked;

        /// <summary>The user clicks the button.</summary>
        public virtual void Click() => Clicked?.Invoke(this);
    }

    /// <summary>A button that stays pressed; with arrow children it opens a list of them.</summary>
    public partial class ToggleButtonControl : ButtonControl, ICheckControl
    {
        public ToggleButtonControl(LocalizedString text = default, object image = null, IControl[] arrowChildren = null)
        {
            Text = text;
            Image = image;
            Children = new List<IControl>(arrowChildren ?? new IControl[0]);
        }

        public bool Checked { get; set; }

        public IList<IControl> Children { get; }

        internal SingletonCheckableControlContainer Container { get; set; }

        /// <summary>The user clicks the button: it flips, and in a singleton container the others are released.</summary>
        public override void Click()
        {
            Checked = !Checked;
            if (Checked && Container != null)
            {
                foreach (var other in Container.Children.OfType<ICheckControl>().Where(other => other != this))
                {
                    other.Checked = false;
                }
            }
            base.Click();
        }
    }

    /// <summary>Holds check controls of which one at most is checked.</summary>
    public partial class SingletonCheckableControlContainer
    {
        public SingletonCheckableControlContainer()
        {
            Children = new ChildCollection(this);
        }

        public Collection<IControl> Children { get; }

        private sealed class ChildCollection : Collection<IControl>
        {
            private readonly SingletonCheckableControlContainer owner;

            public ChildCollection(SingletonCheckableControlContainer owner) { this.owner = owner; }

            protected override void InsertItem(int index, IControl item)
            {
                if (item is ToggleButtonControl toggle)
                {
                    toggle.Container = owner;
                }
                base.InsertItem(index, item);
            }
        }
    }

    public partial class DropDownListControl : ControlBase
    {
        public event ControlEventHandler StateChanged;

        public IList<IControl> Items { get; } = new List<IControl>();

        public IControl SelectedItem { get; set; }

        /// <summary>The user picks the item at the index.</summary>
        public void Select(int index)
        {
            SelectedItem = Items[index];
            StateChanged?.Invoke(this);
        }
    }

    public partial class ValueBoxControl : ControlBase
    {
        public ValueBoxControl(double value) { Value = value; }

        public event ControlEventHandler StateChanged;

        public double Value { get; set; }

        internal string TitleText { get; set; }

        /// <summary>The user types a value into the box.</summary>
        public void TypeValue(double value)
        {
            Value = value;
            StateChanged?.Invoke(this);
        }
    }

    /// <summary>A control that folds its children away.</summary>
    public partial class ControlExpander : ControlBase
    {
        public ControlExpander(IControl[] children) { Children = children; }

        public IControl[] Children { get; }

        public bool IsExpanded { get; set; }
    }

    public partial interface IControlsGroup
    {
        Type[] SupportedTargetTypes { get; set; }

        void Add(ControlBase control);
    }

    public partial interface IControlsService
    {
        IControlsGroup OpenContext();
    }

    /// <summary>The host's contextual toolbar service: each context is a group of controls shown together.</summary>
    public partial class ControlsService : IControlsService
    {
        public IControlsGroup OpenContext() => new ControlsGroup();
    }

    public partial class ControlsGroup : IControlsGroup
    {
        public Type[] SupportedTargetTypes { get; set; }

        public IList<ControlBase> Controls { get; } = new List<ControlBase>();

        public void Add(ControlBase control) => Controls.Add(control);
    }
}

namespace Tekla.Structures.DirectManipulation.Adapter.Controls
{
    using Tekla.BIM.DirectManipulation.Services.Controls;

    public static partial class ValueBoxControlExtensions
    {
        public static void SetTitleText(this ValueBoxControl valueBox, string text) => valueBox.TitleText = text;
    }
}
