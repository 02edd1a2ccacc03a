/*
 * Wraps a CustomPart so the direct-manipulation base class can read and move its start and end
 * points, insert or modify it, and build a preview. Select first builds the preview box through
 * SelectPreviewExtremaBase, using the part's own extrema or, failing that, extrema looked up by
 * the part's name. It then loads the preview edges by name. For a warehouse modification of a part
 * not yet in the model, position values come from the dialog and are copied onto the part before
 * the preview and again before the base position update. CustomPartUdaHelper stores the input
 * point type as an integer user property.
 */
using System;
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.State;
using Tekla.Common.Geometry;
using Tekla.Structures.DirectManipulation.Model;
using Tekla.Structures.Dialog.Data;
using Tekla.Structures.Geometry3d;
using Tekla.BIM.Geometry;
using Tekla.Structures.Model;

namespace QuavoVan.Common.WarehouseItem
{
    public class CustomPartProperties : ItemProperties
    {
        private readonly InputPointType inputPointType;
        private readonly CommandType commandType;

        private CustomPart item;
        /// <summary>
        /// Stays null unless SelectPreviewExtrema has filled it from the dialog.
        /// </summary>
        private CustomPart appliedValuesItem;
        /// <summary>
        /// Each setter sends both stored points, so the other point should be read or set first for
        /// the pair to match the part.
        /// </summary>
        private Point startPoint;
        private Point endPoint;

        private string AdjustPositionString = "albl_AdjustPosition";
        public CustomPartProperties(CustomPart item, CommandType commandType, InputPointType? inputPointType,
            string creationCommandId = "TsCommand:Common.DirectModification")
            : base(creationCommandId)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.item = item;
            this.commandType = commandType;
            // With no explicit value, the type stored in the part's user property is used.
            this.inputPointType = inputPointType ?? this.item.GetInputPointType();
        }

        public override ModelObject ModelObject
        {
            get { return this.item; }
        }

        public string CustomPartName
        {
            get { return this.item.Name; }
        }

        public override bool IsValid
        {
            get
            {
                Vector3 extremaMin = new Vector3(), extremaMax = new Vector3();
                // Only checks that extrema can be found for the name; the values themselves are
                // discarded.
                return CustomPartPropertySelector.GetCustomPartExtrema(CustomPartName, ref extremaMin, ref extremaMax);
            }
        }

        public override Point StartPoint
        {
            get
            {
                // Refreshes both stored points from the part on every read.
                this.item.GetStartAndEndPositions(ref this.startPoint, ref this.endPoint);
                return this.startPoint;
            }
            set
            {
                this.startPoint = value;
                this.item.SetInputPositions(this.startPoint, this.endPoint);
            }
        }

        public override Point EndPoint
        {
            get
            {
                this.item.GetStartAndEndPositions(ref this.startPoint, ref this.endPoint);
                return this.endPoint;
            }
            set
            {
                this.endPoint = value;
                this.item.SetInputPositions(this.startPoint, this.endPoint);
            }
        }

        public override Point GetStartPoint(ModelObject item)
        {
            if (item is CustomPart)
            {
                Point startPoint = new Point();
                Point endPoint = new Point();
                (item as CustomPart).GetStartAndEndPositions(ref startPoint, ref endPoint);
                return startPoint;
            }
            // Any other object type yields a new, default point.
            return new Point();
        }

        public override void UpdateModelObjectPosition(double length = 0)
        {
            if (this.commandType == CommandType.WarehouseItemModification && this.appliedValuesItem != null)
            {
                // appliedValuesItem is only assigned in SelectPreviewExtrema for an item not yet in
                // the model; an item already there keeps its own position.
                this.item.Position = this.appliedValuesItem.Position;
            }

            base.UpdateModelObjectPosition(length);
        }

        public override bool InsertItem()
        {
            // Current dialog values are applied to the part before it is inserted.
            DialogData.SetCurrentValues(this.item);
            return this.item.Insert();
        }

        public override bool ModifyItem()
        {
            return this.item.Modify();
        }

        public override bool Select()
        {
            // If the extrema step fails, the && skips the edge lookup, so ItemGeometryEdges keeps
            // its earlier value.
            return SelectPreviewExtrema() && SelectPreviewGeometry();
        }

        internal override TransformationPlane GetCurrentInsertionPlane()
        {
            // One-point input uses box axes 1 and -2 as the plane axes; two-point input uses axes
            // 0 and -2.
            return this.inputPointType == InputPointType.OnePoint
                ? new TransformationPlane(
                    this.ExtremaBox.Center,
                    this.ExtremaBox.Axis1,
                    -1 * this.ExtremaBox.Axis2)
                : new TransformationPlane(
                    this.ExtremaBox.Center,
                    this.ExtremaBox.Axis0,
                    -1 * this.ExtremaBox.Axis2);
        }

        protected override bool UpdateTarget(Identifier identifier)
        {
            var target = new CustomPart { Identifier = identifier };

            // Select fails for an identifier with no part, and the target is then left unchanged.
            if (target.Select())
            {
                return base.UpdateTargetBase(target, inputPointType);
            }
            else
            {
                return false;
            }
        }

        protected override void SetItem(ModelObject newItem)
        {
            // Objects of other types are ignored and the current part is kept.
            if (newItem is CustomPart)
            {
                this.item = newItem as CustomPart;
            }
        }

        protected override string GetAdjustPositionString() => AdjustPositionString;

        private bool GetExtrema(ref Vector3 minPoint, ref Vector3 maxPoint)
        {
            // A part already in the model supplies its own extrema; otherwise, e.g. for a part not
            // yet inserted, they are looked up by name.
            if (this.item != null && this.item.Identifier.IsValid() && this.item.GetExtrema(ref minPoint, ref maxPoint))
            {
                return true;
            }

            return CustomPartPropertySelector.GetCustomPartExtrema(this.CustomPartName, ref minPoint, ref maxPoint);
        }

        private bool SelectPreviewExtrema()
        {
            Vector3 minPoint = new Vector3(), maxPoint = new Vector3();

            if (this.GetExtrema(ref minPoint, ref maxPoint))
            {
                // For a part not yet in the model, dialog position values are applied to a scratch
                // part and copied over, so the preview uses the dialog position.
                if (!item.Identifier.IsValid() && commandType == CommandType.WarehouseItemModification)
                {
                    this.appliedValuesItem = new CustomPart
                    {
                        Name = this.CustomPartName
                    };
                    DialogData.ApplyCurrentPositionValues(this.appliedValuesItem);
                    item.Position = appliedValuesItem.Position;
                }

                SelectPreviewExtremaBase(
                    minPoint,
                    maxPoint,
                    item.Position,
                    inputPointType);
                return true;
            }

            // Fallback: a 100-sized box at the origin on the work plane; returning false makes
            // Select fail.
            this.ExtremaBox = new OBB(
                new Point(0, 0, 0),
                new Vector(1, 0, 0),
                new Vector(0, 0, -1),
                new Vector(0, 1, 0),
                100, 100, 100);
            this.ExtremaOffset = Vector3.Zero;
            this.ExtremaCoordinateSystem = CoordinateSystem3.WorkPlane;
            return false;
        }



        private bool SelectPreviewGeometry()
        {
            IList<Segment3> edges = new List<Segment3>();
            if (CustomPartPropertySelector.GetCustomPartEdges(this.CustomPartName, ref edges))
            {
                this.ItemGeometryEdges = edges;
                return true;
            }

            // Edges are cleared when the lookup by name fails.
            this.ItemGeometryEdges = null;
            return false;
        }
    }

    public static class CustomPartUdaHelper
    {
        private const string InputPointTypeName = "usermacroinputlabel";
        public static InputPointType GetInputPointType(this CustomPart item)
        {
            // A missing property leaves 0, which is cast to whichever InputPointType has value 0.
            int inputPointType = 0;
            item.GetUserProperty(InputPointTypeName, ref inputPointType);
            return (InputPointType)inputPointType;
        }

        public static void SetInputPointType(this CustomPart item, InputPointType inputPointType)
        {
            // Any value other than OnePoint is stored as TwoPoints.
            item.SetUserProperty(InputPointTypeName, inputPointType == InputPointType.OnePoint ? (int)InputPointType.OnePoint : (int)InputPointType.TwoPoints);
        }
    }
}
