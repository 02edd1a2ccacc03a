/*
 * Adds a button to an open loop's end vertex that starts a picking session for a new endpoint, and
 * commits to the model when that session ends without interruption. Toleration algorithms
 * registered through PickerAlgorithms are held in a private cache and copied into each new session
 * after it is attached to the manipulator manager. Only one session is tracked at a time: starting
 * another disposes the previous one, and the Ending handler unsubscribes and clears the field.
 */
namespace QuavoVan.Common.PolygonManipulation.ContextualTools
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using Tekla.BIM.Collections;
	using Tekla.BIM.DirectManipulation.Services.Controls;
	using Tekla.BIM.DirectManipulation.Services.Localization;
	using Tekla.BIM.DirectManipulation.Services.Manipulators;
	using Tekla.BIM.DirectManipulation.Services.Snapping;
	using Tekla.BIM.Toolkit;
	using Tekla.BIM.Utilities;
	using Tekla.Common.Geometry;
	using QuavoVan.Common;
	using QuavoVan.Common.Tools;
	using Tekla.Structures.Model;

	[Localization("PolygonManipulation.ail")]
	public class PickEndVertexTool : ManipulatorBasedTool<OpenLoopEndVertex>
	{
		/// <summary>
		/// Algorithm types registered before any picking starts; they are replayed into every new
		/// session's own repository.
		/// </summary>
		private readonly PickerAlgorithmCache pickerAlgorithms;
		/// <summary>
		/// Commit callback supplied by the owner; its bool result is ignored here.
		/// </summary>
		private readonly Func<bool> doCommitToModel;
		private PickEndVertexSession pickerSession;

		public PickEndVertexTool(object parent, Func<bool> doCommitToModel)
			: base(parent)
		{
			this.pickerAlgorithms = new PickerAlgorithmCache();
			this.doCommitToModel = doCommitToModel;
		}

		public ITolerationAlgorithmRepository PickerAlgorithms
		{
			get
			{
				return this.pickerAlgorithms;
			}
		}

		///<inheritdoc/>
		public override ContextualToolType ToolType
		{
			get
			{
				return ContextualToolType.Creation;
			}
		}

		///<inheritdoc/>
		public override IEnumerable<ControlBase> CreateNewControls(OpenLoopEndVertex targetNode)
		{
			var button = new ButtonControl
			{
				Image = ToolbarBitmaps.Modify.AddVertex,
				Tag = targetNode,
				Tooltip = "albl_AddNewPoint"
			};
			button.Clicked += sender =>
			{
				this.StartPickingForNewEndpoint(targetNode);
			};
			yield return button;
		}

		protected virtual PickEndVertexSession CreatePickSession(OpenLoopEndVertex referenceVertex)
		{
			return new PickEndVertexSession(referenceVertex);
		}

		///<inheritdoc/>
		protected override void OnInitialize()
		{
		}

		///<inheritdoc/>
		protected override void UpdateView()
		{
		}

		/// <summary>
		/// Runs when the session raises Ending. The handler is detached and the field cleared
		/// before committing, so a later click starts fresh; an interrupted session skips the
		/// commit.
		/// </summary>
		private void OnPickerSessionEnding(PickEndVertexSession session, bool interrupted)
		{
			this.pickerSession.Ending -= this.OnPickerSessionEnding;
			this.pickerSession = null;
			if (!interrupted)
			{
				this.doCommitToModel();
			}
		}

		private void StartPickingForNewEndpoint(OpenLoopEndVertex targetNode)
		{
			// A click while a session is still active disposes the old session before replacing
			// it.
			this.pickerSession?.Dispose();
			this.pickerSession = this.CreatePickSession(targetNode);
			// The handler is subscribed before Attach, so it is in place before the manager
			// receives the session.
			this.pickerSession.Ending += this.OnPickerSessionEnding;
			this.ManipulatorManager.Attach(this.pickerSession);
			// The algorithms are copied into the session's repository after attaching; the cache
			// itself keeps its entries.
			this.pickerAlgorithms.CopyTo(this.pickerSession.Algorithms);
		}

		/// <summary>
		/// Stores registered algorithm types as descriptors so they can be replayed later through
		/// another repository's generic Add&lt;TAlgorithm&gt;. Descriptors compare equal by runtime
		/// type, so a given TAlgorithm matches exactly one stored entry.
		/// </summary>
		[DebuggerDisplay("Count = {algorithms.Count}")]
		private sealed class PickerAlgorithmCache : ITolerationAlgorithmRepository
		{
			private readonly IList<IAlgorithmDescriptor> algorithms;

			public PickerAlgorithmCache()
			{
				this.algorithms = new List<IAlgorithmDescriptor>();
			}

			public int Count
			{
				get
				{
					return this.algorithms.Count;
				}
			}

			public void Add<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new()
			{
				this.algorithms.AddIfNew(new AlgorithmDescriptor<TAlgorithm>());
			}

			public void Clear()
			{
				this.algorithms.Clear();
			}

			public bool Contains<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new()
			{
				// Contains and Remove build a throwaway descriptor; List matches through its
				// IEquatable Equals, so the lookup depends on TAlgorithm alone.
				return this.algorithms.Contains(new AlgorithmDescriptor<TAlgorithm>());
			}

			public void CopyTo(ITolerationAlgorithmRepository algorithmRepository)
			{
				this.algorithms.ForEach(algorithm =>
				{
					algorithm.AddTo(algorithmRepository);
				});
			}

			public bool Remove<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new()
			{
				// Returns false when no descriptor of that type was registered.
				return this.algorithms.Remove(new AlgorithmDescriptor<TAlgorithm>());
			}

			private interface IAlgorithmDescriptor : IEquatable<IAlgorithmDescriptor>
			{
				void AddTo(ITolerationAlgorithmRepository algorithmRepository);
			}

			private sealed class AlgorithmDescriptor<TAlgorithm> : IAlgorithmDescriptor where TAlgorithm : ITolerationAlgorithm, new()
			{
				public void AddTo(ITolerationAlgorithmRepository algorithmRepository)
				{
					algorithmRepository.Add<TAlgorithm>();
				}

				/// <summary>
				/// Equality is exact closed-type identity: AlgorithmDescriptor&lt;A&gt; equals
				/// another AlgorithmDescriptor&lt;A&gt; but not AlgorithmDescriptor&lt;B&gt;, and
				/// null never matches.
				/// </summary>
				public bool Equals(IAlgorithmDescriptor other)
				{
					return other != null && this.GetType() == other.GetType();
				}
			}
		}
	}
}
