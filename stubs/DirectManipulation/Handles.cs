// Stand-in for the host program's direct-manipulation services (handles, their events and the handle interactor), written from the calls in src/.
using System;
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Interaction
{
    public enum HandleLocationType { Any, Extra, FaceCenter, Floating, FreeLocation, InMiddle, MassPoint, OnPlane, Relative, Segment }

    public enum HandleTargetType { None, AllowUpdate, General, Handle, LocalZ, ScenePosition, StrictlyOnTarget, Vertex }

    public enum HandleCursorType { Arrow, Dot, Hand, Movement, ResizeWE }

    public enum HandleAppearanceType { Normal }

    public enum Keys { None, Ctrl }

    public delegate void HandleEventHandler<in TEventArgs>(IHandle sender, TEventArgs eventArgs);

    public delegate void HandleTranslationEventHandler<in TEventArgs>(ITranslationHandle sender, TEventArgs eventArgs);

    public delegate TResult HandleEventHandler<in TEventArgs, out TResult>(IHandle sender, TEventArgs eventArgs);

    public partial class HandleEventArgs : EventArgs
    {
    }

    public partial class HandleStateEventArgs<TState> : HandleEventArgs
    {
        public HandleStateEventArgs(TState state) { State = state; }

        public TState State { get; }
    }

    public partial class HandleSelectionEventArgs : HandleStateEventArgs<bool>
    {
        public HandleSelectionEventArgs(bool state) : base(state) { }
    }

    public partial class HandleLocationChangedEventArgs : HandleEventArgs
    {
        public HandleLocationChangedEventArgs(Vector3 startLocation, Vector3 translation)
        {
            StartLocation = startLocation;
            Translation = translation;
        }

        public Vector3 StartLocation { get; }

        /// <summary>The move from where the drag (or the typed input) started.</summary>
        public Vector3 Translation { get; }
    }

    public partial class HandleDragEventArgs : HandleLocationChangedEventArgs
    {
        public HandleDragEventArgs(Vector3 startLocation, Vector3 translation, Vector3 deltaTranslation, InputModifiers inputModifiers)
            : base(startLocation, translation)
        {
            DeltaTranslation = deltaTranslation;
            InputModifiers = inputModifiers;
        }

        /// <summary>The move since the previous drag step.</summary>
        public Vector3 DeltaTranslation { get; }

        public InputModifiers InputModifiers { get; }
    }

    public partial class HandleDragEndedEventArgs : HandleDragEventArgs
    {
        public HandleDragEndedEventArgs(Vector3 startLocation, Vector3 translation, InputModifiers inputModifiers, bool interrupted)
            : base(startLocation, translation, Vector3.Zero, inputModifiers)
        {
            Interrupted = interrupted;
        }

        public bool Interrupted { get; }
    }

    public enum NumericAxisPrefix { None, X, Y, Z }

    /// <summary>What the user typed into a handle's numeric input.</summary>
    public partial class NumericInputCompletedEventArgs : HandleEventArgs
    {
        public NumericInputCompletedEventArgs(Vector3 coordinates, NumericAxisPrefix axisPrefix, bool canceled)
        {
            Coordinates = coordinates;
            AxisPrefix = axisPrefix;
            Canceled = canceled;
        }

        public Vector3 Coordinates { get; }
        public NumericAxisPrefix AxisPrefix { get; }
        public bool Canceled { get; }
    }

    public partial interface IHandleEvents
    {
        event HandleEventHandler<NumericInputCompletedEventArgs, bool> NumericInputReceived;

        event HandleEventHandler<HandleStateEventArgs<bool>> HighlightChanged;

        event HandleEventHandler<HandleSelectionEventArgs> SelectedChanged;

        event HandleEventHandler<HandleStateEventArgs<Keys>, bool> KeyPressed;

        event HandleEventHandler<HandleEventArgs, bool> DeleteRequested;

        event HandleEventHandler<HandleEventArgs, Tekla.BIM.DirectManipulation.Services.Controls.IControlsGroup> ContextualToolsRequested;

        event HandleEventHandler<HandleLocationChangedEventArgs> LocationChanged;
    }

    public partial interface ITranslationHandleEvents : IHandleEvents
    {
        event HandleTranslationEventHandler<HandleDragEventArgs> DragStarted;

        event HandleTranslationEventHandler<HandleDragEventArgs> DragOngoing;

        event HandleTranslationEventHandler<HandleDragEndedEventArgs> DragEnded;
    }

    public partial class HandleType
    {
        public HandleLocationType Location { get; set; }
        public HandleTargetType Target { get; set; }
        public HandleCursorType Cursor { get; set; }
        public HandleAppearanceType Appearance { get; set; }
        public HandleColor Color { get; set; }
    }

    public partial interface IHandle : IDisposable
    {
        object Tag { get; set; }
        bool Visible { get; set; }
        bool Selected { get; }
        bool Dragged { get; }
        Vector3 Location { get; set; }
        HandleType Type { get; }
        IDragConfiguration DragConfiguration { get; }
    }

    public partial interface ITranslationHandle : IHandle
    {
        ITranslationHandleEvents Events { get; }
    }

    public partial interface IPointHandle : ITranslationHandle
    {
    }

    public partial interface ISegmentHandle : ITranslationHandle
    {
        Segment3 Segment { get; set; }
        Vector3 StartPoint { get; set; }
        Vector3 EndPoint { get; set; }
    }

    public partial interface IFaceHandle : ITranslationHandle
    {
        Face3 Face { get; }
    }

    /// <summary>
    /// A handle of the stand-in host. The user's actions reach the library only through Drag, TypeValue, Select,
    /// Highlight, Delete and PressKey, which raise the events in the host's order.
    /// </summary>
    public partial class Handle : ITranslationHandleEvents, ITranslationHandle
    {
        private readonly HandleInteractor owner;
        private Segment3 segment;
        private Face3 face;

        internal Handle(HandleInteractor owner, Vector3 location, HandleType type)
        {
            this.owner = owner;
            segment = new Segment3(location, location);
            Type = type;
            DragConfiguration = new DragConfiguration();
            Visible = true;
        }

        internal Handle(HandleInteractor owner, Segment3 segment, HandleType type)
            : this(owner, segment.NegativeEnd, type)
        {
            this.segment = segment;
        }

        internal Handle(HandleInteractor owner, Face3 face, HandleType type)
            : this(owner, face.Center, type)
        {
            this.face = face;
        }

        public event HandleEventHandler<HandleStateEventArgs<bool>> HighlightChanged;
        public event HandleEventHandler<HandleSelectionEventArgs> SelectedChanged;
        public event HandleEventHandler<HandleStateEventArgs<Keys>, bool> KeyPressed;
        public event HandleEventHandler<HandleEventArgs, bool> DeleteRequested;
        public event HandleEventHandler<HandleEventArgs, Tekla.BIM.DirectManipulation.Services.Controls.IControlsGroup> ContextualToolsRequested;
        public event HandleEventHandler<HandleLocationChangedEventArgs> LocationChanged;
        public event HandleEventHandler<NumericInputCompletedEventArgs, bool> NumericInputReceived;
        public event HandleTranslationEventHandler<HandleDragEventArgs> DragStarted;
        public event HandleTranslationEventHandler<HandleDragEventArgs> DragOngoing;
        public event HandleTranslationEventHandler<HandleDragEndedEventArgs> DragEnded;

        public object Tag { get; set; }
        public bool Visible { get; set; }
        public bool Selected { get; private set; }
        public bool Dragged { get; private set; }
        public bool Disposed { get; private set; }
        public HandleType Type { get; }
        public IDragConfiguration DragConfiguration { get; }
        public ITranslationHandleEvents Events => this;

        /// <summary>A point handle's point; a segment handle's midpoint; a face handle's face centre.</summary>
        public Vector3 Location
        {
            get => face != null ? face.Center : segment.NegativeEnd + (segment.PositiveEnd - segment.NegativeEnd) / 2;
            set => Move(value - Location);
        }

        public Segment3 Segment { get => segment; set => segment = value; }
        public Vector3 StartPoint { get => segment.NegativeEnd; set => segment = new Segment3(value, segment.PositiveEnd); }
        public Vector3 EndPoint { get => segment.PositiveEnd; set => segment = new Segment3(segment.NegativeEnd, value); }
        public Face3 Face => face;

        public void Dispose()
        {
            Disposed = true;
            owner.Remove(this);
        }

        /// <summary>The user drags the handle by a translation; the drag configuration tolerates it.</summary>
        public void Drag(Vector3 translation, InputModifiers inputModifiers = InputModifiers.None, bool interrupted = false)
        {
            var start = Location;
            Dragged = true;
            DragStarted?.Invoke(this, new HandleDragEventArgs(start, Vector3.Zero, Vector3.Zero, inputModifiers));
            var moved = ((DragConfiguration)DragConfiguration).Tolerate(start, translation);
            Location = start + moved;
            // This stub raises DragOngoing once, with the whole move as both translation and
            // delta. In the host, a drag raises it at each mouse step, and the delta is only the
            // move since the previous step.
            DragOngoing?.Invoke(this, new HandleDragEventArgs(start, moved, moved, inputModifiers));
            if (interrupted)
            {
                Location = start;
            }
            Dragged = false;
            DragEnded?.Invoke(this, new HandleDragEndedEventArgs(start, interrupted ? Vector3.Zero : moved, inputModifiers, interrupted));
        }

        /// <summary>The user types a distance: the handle moves that far along the numeric input's direction.</summary>
        public void TypeValue(double distance)
        {
            var input = DragConfiguration.NumericInput;
            var start = Location;
            var reference = input.OffsetAbsoluteReference ?? start;
            var target = reference + input.OffsetDirection * distance;
            var translation = input.OffsetDirection * (target - start).Dot(input.OffsetDirection);
            Move(translation);
            LocationChanged?.Invoke(this, new HandleLocationChangedEventArgs(start, translation));
        }

        /// <summary>The user types coordinates (or only an axis prefix) into the handle's numeric input.</summary>
        public bool TypeCoordinates(Vector3 coordinates, NumericAxisPrefix axisPrefix = NumericAxisPrefix.None, bool canceled = false) =>
            NumericInputReceived?.Invoke(this, new NumericInputCompletedEventArgs(coordinates, axisPrefix, canceled)) ?? false;

        /// <summary>The user selects the handle (or releases it); a selected handle shows its contextual tools.</summary>
        public void Select(bool selected)
        {
            SetSelected(selected);
            ShowContextualTools(selected);
        }

        public void Highlight(bool highlighted) => HighlightChanged?.Invoke(this, new HandleStateEventArgs<bool>(highlighted));

        public bool Delete() => DeleteRequested?.Invoke(this, new HandleEventArgs()) ?? false;

        public bool PressKey(Keys key) => KeyPressed?.Invoke(this, new HandleStateEventArgs<Keys>(key)) ?? false;

        internal void ShowContextualTools(bool show) =>
            ContextualTools = show ? ContextualToolsRequested?.Invoke(this, new HandleEventArgs()) : null;

        internal bool SetSelected(bool selected)
        {
            if (Selected == selected)
            {
                return false;
            }
            Selected = selected;
            SelectedChanged?.Invoke(this, new HandleSelectionEventArgs(selected));
            return true;
        }

        private void Move(Vector3 translation)
        {
            segment = segment.Translate(translation);
            if (face != null)
            {
                face = face.Translated(translation);
            }
        }
    }

    /// <summary>A point handle: its location is its point.</summary>
    public partial class PointHandle : Handle, IPointHandle
    {
        internal PointHandle(HandleInteractor owner, Vector3 location, HandleType type) : base(owner, location, type) { }
    }

    /// <summary>A segment handle: its location is the segment's midpoint.</summary>
    public partial class SegmentHandle : Handle, ISegmentHandle
    {
        internal SegmentHandle(HandleInteractor owner, Segment3 segment, HandleType type) : base(owner, segment, type) { }
    }

    /// <summary>A face handle: its location is the face's centre.</summary>
    public partial class FaceHandle : Handle, IFaceHandle
    {
        internal FaceHandle(HandleInteractor owner, Face3 face, HandleType type) : base(owner, face, type) { }
    }

    public partial interface IHandleInteractorService
    {
        IPointHandle CreatePointHandle(Vector3 location, HandleLocationType locationType = default, HandleTargetType targetType = default, HandleCursorType cursorType = default);

        ISegmentHandle CreateSegmentHandle(Segment3 segment, HandleLocationType locationType, HandleTargetType targetType, bool snappable, HandleCursorType cursorType);

        IFaceHandle CreateFaceHandle(Face3 face, HandleLocationType locationType, HandleTargetType targetType, Line3 dragLine, HandleCursorType cursorType = default);

        bool SetSelected(IHandle handle, bool selected);

        void Clear();
    }

    /// <summary>The host's handle interactor: it creates handles and keeps those that are shown.</summary>
    public partial class HandleInteractor : IHandleInteractorService
    {
        private readonly List<Handle> handles = new List<Handle>();

        public IReadOnlyList<Handle> Handles => handles;

        public IPointHandle CreatePointHandle(Vector3 location, HandleLocationType locationType = default, HandleTargetType targetType = default, HandleCursorType cursorType = default) =>
            (PointHandle)Add(new PointHandle(this, location, new HandleType { Location = locationType, Target = targetType, Cursor = cursorType }));

        public ISegmentHandle CreateSegmentHandle(Segment3 segment, HandleLocationType locationType, HandleTargetType targetType, bool snappable, HandleCursorType cursorType) =>
            (SegmentHandle)Add(new SegmentHandle(this, segment, new HandleType { Location = locationType, Target = targetType, Cursor = cursorType }));

        public IFaceHandle CreateFaceHandle(Face3 face, HandleLocationType locationType, HandleTargetType targetType, Line3 dragLine, HandleCursorType cursorType = default)
        {
            var handle = (FaceHandle)Add(new FaceHandle(this, face, new HandleType { Location = locationType, Target = targetType, Cursor = cursorType }));
            handle.DragConfiguration.Snapping.SetTolerationBehavior(dragLine);
            return handle;
        }

        public bool SetSelected(IHandle handle, bool selected) => ((Handle)handle).SetSelected(selected);

        public void Clear() => handles.Clear();

        internal void Remove(Handle handle) => handles.Remove(handle);

        private Handle Add(Handle handle)
        {
            handles.Add(handle);
            return handle;
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Toleration
{
    [Flags]
    public enum InputModifiers { None = 0, Ctrl = 1, Alt = 2 }
}
