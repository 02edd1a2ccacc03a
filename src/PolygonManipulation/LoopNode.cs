/*
 * Base manipulator for the nodes of an editable loop. Each node holds a linked-list link into its
 * polygon's node list, reads its parent and configuration from the polygon, and turns events from
 * its attached handle into node-level events. Subclasses create handles in UpdateView and wire
 * them through AttachHandle and DetachHandle. Highlight and selection changes reach the dimensions
 * switcher first, and only then the subscribers; a switcher flip calls RefreshView. A delete
 * request becomes a list of vertices to remove, which subscribers may cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tekla.BIM;
using Tekla.BIM.Collections;
using Tekla.BIM.DirectManipulation.Services.Controls;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Toleration;

namespace QuavoVan.Common.PolygonManipulation
{
	public abstract class LoopNode : Manipulator
	{
		protected LoopNode(LoopNodeCollection owningPolygon, ILoopNodeConfiguration configuration)
			: base(null)
		{
			// The link wraps this node so Next and Previous can walk the polygon's list. The base
			// gets no parent because Parent reads through the polygon.
			Link = new LinkedListNode<LoopNode>(this);
			Configuration = configuration;
			Polygon = owningPolygon;
			VisibleDimensionsSwitcher = new DimensionsVisualizationSwitcher(RefreshView);
		}

		/// <summary>
		/// The new node shares the other node's link, polygon, configuration and switcher, so both
		/// see the same dimension state and list position.
		/// </summary>
		protected LoopNode(LoopNode otherNode)
			: base(otherNode.Parent)
		{
			Configuration = otherNode.Configuration;
			Link = otherNode.Link;
			Polygon = otherNode.Polygon;
			VisibleDimensionsSwitcher = otherNode.VisibleDimensionsSwitcher;
		}

		public event Func<LoopNode, IControlsGroup> ContextualToolsRequested;

		public event Action<LoopNode, LoopNodeEventArgs> DeleteRequested;

		public event Action<LoopNode, ILoopNodeDragSession, InputModifiers> DragStarted;

		public event Func<LoopNode, Keys, bool> KeyPressed;

		public event Action<LoopNode> HighlightChanged;

		public event Action<LoopNode> SelectionChanged;

		public event Action UpdateViewRequired;

		public abstract bool Invalid
		{
			get;
			set;
		}

		public abstract bool IsModified
		{
			get;
		}

		public virtual LoopNode Next
		{
			get
			{
				if (Link == null)
				{
					return null;
				}
				else
				{
					// Wraps around at the list ends, so the closing segment of a loop links back
					// to the first vertex.
					return Link.Next().Value;
				}
			}
		}

		public virtual LoopNode Previous
		{
			get
			{
				if (Link == null)
				{
					return null;
				}
				else
				{
					return Link.Previous().Value;
				}
			}
		}

		public LoopNodeCollection Polygon { get; private set; }

		public ILoopNodeConfiguration Configuration { get; private set; }

		public LinkedListNode<LoopNode> Link { get; private set; }

		public abstract bool Selected
		{
			get;
		}

		public virtual bool VisibleDimensions
		{
			get
			{
				// Dimensions stay visible whenever the configuration says so, whatever the
				// switcher state.
				return VisibleDimensionsSwitcher.EnableDimensions || Configuration.DimensionsConfiguration.AlwaysVisible;
			}
		}

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>
		/// The parent.
		/// </value>
		public override object Parent
		{
			get
			{
				return Polygon == null ? null : Polygon.Parent;
			}

			set
			{
				// Without a polygon the assigned parent is dropped and Parent stays null.
				if (Polygon != null)
				{
					Polygon.Parent = value;
				}
			}
		}

		public abstract bool Visible
		{
			get;
		}

		protected DimensionsVisualizationSwitcher VisibleDimensionsSwitcher { get; private set; }

		/// <summary>
		/// Refreshes the view.
		/// </summary>
		public void RefreshView()
		{
			// Calls that arrive before initialization, such as a switcher flip, are ignored
			// instead of drawing.
			if (Initialized)
			{
				UpdateView();
			}
		}

		/// <summary>
		/// Updates the toleration behavior.
		/// </summary>
		public abstract void UpdateTolerationBehavior();

		/// <summary>
		/// Raises the update view required event.
		/// </summary>
		public void RaiseUpdateViewRequiredEvent()
		{
			UpdateViewRequired.Raise();
		}

		protected void AttachHandle(ITranslationHandle handle)
		{
			// The tag ties the handle back to this node, and DetachHandle clears it.
			handle.Tag = this;
			ITranslationHandleEvents handleEvents = handle.Events;
			handleEvents.ContextualToolsRequested += OnContextualToolsRequested;
			handleEvents.DeleteRequested += OnDeleteRequested;
			handleEvents.DragStarted += OnDragStarted;
			handleEvents.HighlightChanged += OnHighlightChanged;
			handleEvents.SelectedChanged += OnSelectionChanged;
			handleEvents.KeyPressed += OnKeyPressed;
		}

		/// <summary>
		/// This must mirror AttachHandle, or a handle left subscribed would keep raising events on
		/// this node.
		/// </summary>
		protected void DetachHandle(ITranslationHandle handle)
		{
			handle.Tag = null;
			ITranslationHandleEvents handleEvents = handle.Events;
			handleEvents.ContextualToolsRequested -= OnContextualToolsRequested;
			handleEvents.DeleteRequested -= OnDeleteRequested;
			handleEvents.DragStarted -= OnDragStarted;
			handleEvents.HighlightChanged -= OnHighlightChanged;
			handleEvents.SelectedChanged -= OnSelectionChanged;
			handleEvents.KeyPressed -= OnKeyPressed;
		}

		protected virtual void OnDragStarted(ITranslationHandle draggedHandle, HandleDragEventArgs eventArgs)
		{
			// A new drag session is built for the handle each time, and missing event args mean no
			// modifiers.
			OnDragStarted(
				LoopNodeDragSessionFactory.Create(draggedHandle),
				eventArgs == null ? InputModifiers.None : eventArgs.InputModifiers);
		}

		protected virtual void OnDragStarted(ILoopNodeDragSession dragSession, InputModifiers inputModifiers)
		{
			DragStarted.Raise(this, dragSession, inputModifiers);
		}

		protected bool OnDeleteRequested(IHandle sender, HandleEventArgs handleEventArgs)
		{
			List<LoopVertex> deletingVertices = new List<LoopVertex>();
			// A complex handle stands for the whole loop, so every vertex is removed.
			if (sender is IComplexHandle)
			{
				deletingVertices.AddRange(Polygon.Vertices);
			}
			else
			{
				foreach (LoopNode node in this.Polygon.Where(node => node.Visible && node.Selected))
				{
					if (node is LoopVertex)
					{
						deletingVertices.AddIfNew((LoopVertex)node);
					}
					else if (node is LoopSegment)
					{
						// A selected segment contributes its end vertices: only the following one
						// when the node two steps ahead is null, only the preceding one when the
						// node two steps back is null, and otherwise both. The casts assume that a
						// segment's neighbours are vertices.
						if (node.Next.Next == null)
						{
							deletingVertices.AddIfNew((LoopVertex)node.Next);
						}
						else if (node.Previous.Previous == null)
						{
							deletingVertices.AddIfNew((LoopVertex)node.Previous);
						}
						else
						{
							deletingVertices.AddIfNew((LoopVertex)node.Next);
							deletingVertices.AddIfNew((LoopVertex)node.Previous);
						}
					}
				}
			}

			var eventArgs = new LoopNodeEventArgs(deletingVertices);
			DeleteRequested.Raise(this, eventArgs);
			// Returns false when a subscriber set Cancel.
			return !eventArgs.Cancel;
		}

		private IControlsGroup OnContextualToolsRequested(IHandle sender, HandleEventArgs eventArgs)
		{
			return ContextualToolsRequested.Raise(this);
		}

		private bool OnKeyPressed(IHandle sender, HandleStateEventArgs<Keys> eventArgs)
		{
			bool resultOfSubscribers;
			// True only when the event could be raised and its subscribers' result is true.
			return this.KeyPressed.TryRaise(this, eventArgs.State, out resultOfSubscribers) && resultOfSubscribers;
		}

		private void OnHighlightChanged(IHandle sender, HandleStateEventArgs<bool> eventArgs)
		{
			// The switcher is updated first, so subscribers already see the new VisibleDimensions.
			VisibleDimensionsSwitcher.OnHighlightChanged(eventArgs.State);
			HighlightChanged.Raise(this);
		}

		private void OnSelectionChanged(IHandle sender, HandleSelectionEventArgs eventArgs)
		{
			VisibleDimensionsSwitcher.OnSelectionChanged(eventArgs.State);
			SelectionChanged.Raise(this);
		}
	}
}
