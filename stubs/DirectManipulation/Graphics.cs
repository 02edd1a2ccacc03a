// Stand-in for the host program's direct-manipulation services (graphics contexts that record what is drawn), written from the calls in src/.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    public enum CurveType
    {
        Normal, Selected, Linear, Loop, Dotted, Solid, ExtremaEdgeItem, ExtremaPointBorderFaceBased,
        ExtremaPointBorderFaceBasedPreview, ExtremaPointBorderInside, ExtremaPointBorderInsidePreview,
        ExtremaPointBorderOutside, ExtremaPointBorderOutsidePreview
    }

    public enum FaceType { Normal, Front, OffsetPlane }

    /// <summary>One line drawn by a graphics context.</summary>
    public partial class DrawnLine
    {
        public DrawnLine(Segment3 segment, CurveType curveType) { Segment = segment; CurveType = curveType; }

        public Segment3 Segment { get; }
        public CurveType CurveType { get; }

        public override string ToString() => $"line {Segment} ({CurveType})";
    }

    public partial interface IGraphicsContext
    {
        void Clear();

        void Draw(AdvancedGraphic graphic);

        void DrawLine(Vector3 start, Vector3 end, CurveType curveType, Color? color = null, bool selected = false);

        void DrawLine(Segment3 segment, CurveType curveType, Color? color = null, bool selected = false);

        void DrawLine(IEnumerable<Vector3> points, CurveType curveType, Color? color = null, bool closed = false);

        void DrawLine(IEnumerable<Segment3> segments, CurveType curveType, Color? color = null, bool selected = false);
    }

    public partial interface IGraphicsDrawerService
    {
        IGraphicsContext OpenContext();
    }

    /// <summary>The host's graphics context: it records what is drawn, until it is cleared.</summary>
    public partial class GraphicsContext : IGraphicsContext, IGraphicsDrawerService
    {
        private readonly List<object> drawn = new List<object>();
        private readonly List<GraphicsContext> children = new List<GraphicsContext>();

        /// <summary>What this context, and the contexts it opened for advanced graphics, show now.</summary>
        public IEnumerable<object> Drawn => drawn.Concat(children.SelectMany(c => c.Drawn));

        public void Clear()
        {
            drawn.Clear();
            children.Clear();
        }

        public void Draw(AdvancedGraphic graphic)
        {
            drawn.Add(graphic);
            graphic.Initialize(this);
        }

        /// <summary>
        /// The color and selected arguments are not kept here, so this stub records only the
        /// segment and its curve type, while the host draws the line in the color it is given.
        /// </summary>
        public void DrawLine(Vector3 start, Vector3 end, CurveType curveType, Color? color = null, bool selected = false) =>
            drawn.Add(new DrawnLine(new Segment3(start, end), curveType));

        public void DrawLine(Segment3 segment, CurveType curveType, Color? color = null, bool selected = false) =>
            drawn.Add(new DrawnLine(segment, curveType));

        public void DrawLine(IEnumerable<Vector3> points, CurveType curveType, Color? color = null, bool closed = false)
        {
            var list = points.ToList();
            for (var i = 0; i + 1 < list.Count; i++)
            {
                DrawLine(list[i], list[i + 1], curveType);
            }
            if (closed && list.Count > 2)
            {
                DrawLine(list[list.Count - 1], list[0], curveType);
            }
        }

        public void DrawLine(IEnumerable<Segment3> segments, CurveType curveType, Color? color = null, bool selected = false)
        {
            foreach (var segment in segments)
            {
                DrawLine(segment, curveType);
            }
        }

        public IGraphicsContext OpenContext()
        {
            var context = new GraphicsContext();
            children.Add(context);
            return context;
        }
    }

    /// <summary>A graphic that draws itself into contexts that the host opens for it.</summary>
    public abstract partial class AdvancedGraphic
    {
        private bool initialized;

        internal void Initialize(IGraphicsDrawerService service)
        {
            if (!initialized)
            {
                initialized = true;
                OnInitialize(service);
            }
            UpdateView();
        }

        protected virtual void OnInitialize(IGraphicsDrawerService service)
        {
        }

        protected virtual void UpdateView()
        {
        }

        protected void InvokeUpdateView()
        {
            if (initialized)
            {
                UpdateView();
            }
        }
    }
}
