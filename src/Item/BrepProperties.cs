/*
 * Wraps a Brep for direct creation or modification. One constructor takes an applied-attributes
 * provider and starts an empty Brep to fill; the other wraps an existing Brep and keeps no
 * provider. Select fills an unidentified Brep from the provider, then looks up the catalog shape
 * whose name equals the profile string. If that shape is found and selectable, Select stores
 * preview extrema and edges from it. Insert and modify pass straight to the Brep, and UpdateTarget
 * reloads a Brep by identifier before handing it to the base class.
 */
using System;
using Tekla.Structures.Catalogs;
using QuavoVan.Common.Polymesh;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Point = Tekla.Structures.Geometry3d.Point;

namespace QuavoVan.Common.Item
{
    public class BrepProperties : ItemProperties
    {
        /// <summary>
        /// Not readonly, because SetItem can swap in another Brep after construction.
        /// </summary>
        private Brep item;
        /// <summary>
        /// Null when built from an existing Brep, which is why Select checks it before use.
        /// </summary>
        private readonly IBrepAppliedAttributesProvider provider;
        private string AdjustPositionString = "albl_AdjustPositionItem";

        /// <summary>
        /// Instantiates a new instance of the BRepProperties class with given applied attributes provider.
        /// </summary>
        /// <remarks>
        /// This constructor is used when creating new BREPs.
        /// </remarks>
        public BrepProperties(IBrepAppliedAttributesProvider provider, string creationCommandId = "TsCommand:Common.DirectModification")
            : base(creationCommandId)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            this.provider = provider;
            // A new Brep has no valid identifier, and that is what makes Select apply the
            // provider's values to it.
            this.item = new Brep();
        }

        /// <summary>
        /// Instantiates a new instance of the BRepProperties class with given Brep object.
        /// </summary>
        /// <remarks>
        /// This constructor is used when modifying existing BREPs.
        /// </remarks>
        public BrepProperties(Brep item, string creationCommandId = "TsCommand:Common.DirectModification")
            : base(creationCommandId)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // With no provider, Select never overwrites this Brep's attributes and only reads its
            // current profile.
            this.item = item;
        }

        public override ModelObject ModelObject => this.item;
        /// <summary>
        /// Valid only when some catalog shape's name equals the current profile string. Each read
        /// scans the catalog again.
        /// </summary>
        public override bool IsValid => SelectBrepType(this.item.Profile.ProfileString) != null;
        public override Point StartPoint
        {
            get { return this.item.StartPoint; }
            set { this.item.StartPoint = value; }
        }

        public override Point EndPoint
        {
            get { return this.item.EndPoint; }
            set { this.item.EndPoint = value; }
        }

        public override bool Select()
        {
            // Provider values are applied only to a Brep that has no valid identifier. The profile
            // is set first because the lookup below reads it, and ApplyValues then replaces the
            // other attributes on every such call.
            if (!this.item.Identifier.IsValid() && this.provider != null)
            {
                this.item.Profile = this.provider.GetProfile();
                this.provider.ApplyValues(this.item);
            }

            var brepType = SelectBrepType(this.item.Profile.ProfileString);
            // Both a matching catalog shape and a successful Select on it are needed, because the
            // extrema and faceted geometry come from that shape.
            if (brepType != null && brepType.Select())
            {
                SelectPreviewExtrema(brepType.Extrema);
                SelectPreviewGeometry(brepType.ShapeFacetedBrep);
                return true;
            }

            return false;
        }

        public ShapeItem GetShape()
        {
            // Returns null when no catalog shape has the profile's name.
            return SelectBrepType(this.item.Profile.ProfileString);
        }

        public override bool InsertItem()
        {
            return item.Insert();
        }

        public override Point GetStartPoint(ModelObject item)
        {
            if (item is Brep)
                return new Point((item as Brep).StartPoint);
            // Any model object that is not a Brep gets a default-constructed point.
            return new Point();
        }

        public override bool ModifyItem()
        {
            return item.Modify();
        }

        /// <summary>
        /// Linear scan with an exact string match. The first matching name wins, and null means no
        /// match.
        /// </summary>
        internal static ShapeItem SelectBrepType(string profile)
        {
            var collection = new CatalogHandler().GetShapeItems();
            while (collection.MoveNext())
            {
                if (collection.Current.Name == profile)
                {
                    return collection.Current;
                }
            }

            return null;
        }

        protected override bool UpdateTarget(Identifier identifier)
        {
            var target = new Brep { Identifier = identifier };
            // Select on a Brep with only an identifier set loads it from the model. On failure the
            // current item and target stay unchanged.
            if (!target.Select())
            {
                return false;
            }

            return base.UpdateTargetBase(target, InputPointType.TwoPoints);
        }

        protected override void SetItem(ModelObject newItem)
        {
            // Objects that are not Breps are ignored, keeping the current item.
            if (newItem is Brep)
                this.item = newItem as Brep;
        }

        protected override string GetAdjustPositionString()
        {
            return AdjustPositionString;
        }

        private void SelectPreviewExtrema(AABB brepTypeExtrema)
        {
            // The shape's bounding box corners are passed with the item's position, for the
            // two-point input type.
            base.SelectPreviewExtremaBase(brepTypeExtrema.MinPoint.ToVector3(),
                brepTypeExtrema.MaxPoint.ToVector3(), item.Position, InputPointType.TwoPoints);
        }

        private void SelectPreviewGeometry(FacetedBrep shapeFacetedBrep)
        {
            // The edges of the single faceted shape are stored for preview drawing.
            this.ItemGeometryEdges = PolymeshGraphics.GetEdges(new FacetedBrep[] { shapeFacetedBrep });
        }
    }
}
