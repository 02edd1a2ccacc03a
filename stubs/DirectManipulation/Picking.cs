// Stand-in for the host program's direct-manipulation services (picking points and faces, pick tolerators and their algorithms), written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Localization;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Picking
{
    public enum PickType { Point, Face }

    public delegate void PickerEventHandler<in TEventArgs>(IPickerListener sender, TEventArgs eventArgs);

    /// <summary>A point where the cursor is (or was picked), after snapping and toleration.</summary>
    public partial class SnappedPoint
    {
        public SnappedPoint(Vector3 point) { BehavedPoint = new BehavedPoint(point); }

        public BehavedPoint BehavedPoint { get; }
    }

    public partial class BehavedPoint
    {
        public BehavedPoint(Vector3 point) { Point = point; }

        public Vector3 Point { get; }
    }

    public partial class PickPointResolveEventArgs : EventArgs
    {
        public PickPointResolveEventArgs(SnappedPoint snappedPoint, IEnumerable<ToleratedFace> faces)
        {
            SnappedPoint = snappedPoint;
            Faces = faces.ToList();
        }

        public SnappedPoint SnappedPoint { get; }

        /// <summary>Set by a tolerator that moves the point.</summary>
        public SnappedPoint CustomSnappedPoint { get; set; }

        public IList<ToleratedFace> Faces { get; }
    }

    public partial class SinglePickCompletedEventArgs : EventArgs
    {
        public SinglePickCompletedEventArgs(SnappedPoint point, ToleratedFace face, bool interrupted)
        {
            Point = point;
            Face = face;
            Interrupted = interrupted;
        }

        public SnappedPoint Point { get; }
        public ToleratedFace Face { get; }
        public bool Interrupted { get; }
    }

    public partial interface IPickerListener
    {
        object Tag { get; set; }

        event PickerEventHandler<PickPointResolveEventArgs> PickPointTolerated;
    }

    public partial interface IPickerService
    {
        bool Picking { get; }

        IPickerListener StartSinglePick(PickType pickType, LocalizedString prompt, PickerEventHandler<SinglePickCompletedEventArgs> completed,
            PickerEventHandler<PickPointResolveEventArgs> pointResolving, PickerEventHandler<PickPointResolveEventArgs> pointResolved,
            PickerEventHandler<PickPointResolveEventArgs> pointTolerated);

        void StopPicking();
    }

    /// <summary>
    /// The host's picker: one pick at a time. The user's cursor reaches it only through Hover, Pick and Interrupt,
    /// which raise the callbacks in the host's order.
    /// </summary>
    public partial class PickerService : IPickerService, IPickerListener
    {
        private PickerEventHandler<SinglePickCompletedEventArgs> completed;
        private PickerEventHandler<PickPointResolveEventArgs> resolving;
        private PickerEventHandler<PickPointResolveEventArgs> resolved;
        private PickerEventHandler<PickPointResolveEventArgs> tolerated;

        /// <summary>The host's one picker, shared by every manipulator.</summary>
        public static PickerService Host { get; } = new PickerService();

        public event PickerEventHandler<PickPointResolveEventArgs> PickPointTolerated;

        public bool Picking { get; private set; }

        public PickType PickType { get; private set; }

        public LocalizedString Prompt { get; private set; }

        public object Tag { get; set; }

        public IPickerListener StartSinglePick(PickType pickType, LocalizedString prompt, PickerEventHandler<SinglePickCompletedEventArgs> completed,
            PickerEventHandler<PickPointResolveEventArgs> pointResolving, PickerEventHandler<PickPointResolveEventArgs> pointResolved,
            PickerEventHandler<PickPointResolveEventArgs> pointTolerated)
        {
            Picking = true;
            PickType = pickType;
            Prompt = prompt;
            Tag = null;
            PickPointTolerated = null;
            this.completed = completed;
            resolving = pointResolving;
            resolved = pointResolved;
            tolerated = pointTolerated;
            return this;
        }

        public void StopPicking() => End(null, null, true);

        /// <summary>The user moves the cursor to the point, over the face if one is given.</summary>
        public void Hover(Vector3 point, ToleratedFace face = null) => Resolve(point, face);

        /// <summary>The user picks the point (and the face under it).</summary>
        public void Pick(Vector3 point, ToleratedFace face = null)
        {
            var args = Resolve(point, face);
            End(args.CustomSnappedPoint ?? args.SnappedPoint, face, false);
        }

        /// <summary>The user interrupts the pick (Esc).</summary>
        public void Interrupt() => StopPicking();

        private PickPointResolveEventArgs Resolve(Vector3 point, ToleratedFace face)
        {
            var args = new PickPointResolveEventArgs(new SnappedPoint(point), face == null ? new ToleratedFace[0] : new[] { face });
            resolving?.Invoke(this, args);
            resolved?.Invoke(this, args);
            tolerated?.Invoke(this, args);
            PickPointTolerated?.Invoke(this, args);
            return args;
        }

        private void End(SnappedPoint point, ToleratedFace face, bool interrupted)
        {
            if (!Picking)
            {
                return;
            }
            Picking = false;
            completed?.Invoke(this, new SinglePickCompletedEventArgs(point, face, interrupted));
        }
    }

    /// <summary>A tolerator of picked points: its snap algorithms work from the reference point.</summary>
    public partial class PickPointTolerator
    {
        public Vector3 ReferencePoint { get; set; }

        public SnapConfiguration SnapConfiguration { get; } = new SnapConfiguration();
    }

    public static partial class PickPointToleratorHelper
    {
        public static PickPointTolerator AttachTolerator(IPickerListener picker)
        {
            return new PickPointTolerator();
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    /// <summary>A snapping rule of the host.</summary>
    public partial interface ITolerationAlgorithm
    {
    }

    public partial interface ITolerationAlgorithmRepository
    {
        int Count { get; }

        void Add<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new();

        void Clear();

        bool Contains<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new();

        bool Remove<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new();
    }

    public partial class TolerationAlgorithmRepository : ITolerationAlgorithmRepository
    {
        private readonly List<ITolerationAlgorithm> algorithms = new List<ITolerationAlgorithm>();

        public int Count => algorithms.Count;

        public void Add<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new()
        {
            if (!Contains<TAlgorithm>())
            {
                algorithms.Add(new TAlgorithm());
            }
        }

        public void Clear() => algorithms.Clear();

        public bool Contains<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new() => algorithms.OfType<TAlgorithm>().Any();

        public bool Remove<TAlgorithm>() where TAlgorithm : ITolerationAlgorithm, new() => algorithms.RemoveAll(a => a is TAlgorithm) > 0;
    }

    public partial class SnapConfiguration
    {
        public TolerationAlgorithmRepository Algorithms { get; } = new TolerationAlgorithmRepository();
    }
}
