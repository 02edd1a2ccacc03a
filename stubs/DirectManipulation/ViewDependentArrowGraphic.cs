// Stand-in for the host program's direct-manipulation services (an arrow graphic, free toleration with ortho
// references), written from the calls in src/.
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.Common.Geometry;

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    /// <summary>
    /// An arrow from a point along a direction, sized in screen pixels up to a largest size in the model. The
    /// stand-in host shows one model unit per pixel.
    /// </summary>
    public partial class ViewDependentArrowGraphic : AdvancedGraphic
    {
        private IGraphicsContext context;

        public ViewDependentArrowGraphic(Vector3 origin, UnitVector3 direction, double headSize, double length, double maximumSize)
        {
            Origin = origin;
            Direction = direction;
            HeadSize = headSize;
            Length = length;
            MaximumSize = maximumSize;
        }

        public Vector3 Origin { get; }
        public UnitVector3 Direction { get; }
        public double HeadSize { get; }
        public double Length { get; }
        public double MaximumSize { get; }

        protected override void OnInitialize(IGraphicsDrawerService service) => context = service.OpenContext();

        protected override void UpdateView()
        {
            context.Clear();
            var length = System.Math.Min(Length, MaximumSize);
            var head = System.Math.Min(HeadSize, length);
            var tip = Origin + Direction * length;
            var side = Direction.TryGetUnitCross(UnitVector3.UnitZ, out var across) ? across : Direction.Cross(UnitVector3.UnitX).GetNormalized();
            context.DrawLine(Origin, tip, CurveType.Normal);
            context.DrawLine(tip, tip - Direction * head + side * (head / 2), CurveType.Normal);
            context.DrawLine(tip, tip - Direction * head - side * (head / 2), CurveType.Normal);
        }

        public override string ToString() => $"arrow from {Origin} along {Direction}, {System.Math.Min(Length, MaximumSize)} long";
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    public static partial class TolerationBehaviors
    {
        /// <summary>Lets the handle move freely in 3D (ortho references only help the user aim).</summary>
        public static void SetFreeTolerationWithOrthoReferences(this IHandle handle) =>
            handle.DragConfiguration.Snapping.SetTolerationBehavior(FreeOn(null));
    }
}
