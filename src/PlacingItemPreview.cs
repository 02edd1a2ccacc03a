using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.Geometry;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.Internal;
using Tekla.BIM.Collections;
using Tekla.Structures.DirectManipulation;

using Conversions = Tekla.Structures.Geometry3d.VectorConversions;

namespace QuavoVan.Common
{
    /// <summary>
    /// Represents an item preview for placing warehouse items.
    /// </summary>
    public class PlacingItemPreview : Tekla.BIM.DirectManipulation.Services.Manipulators.Manipulator
    {
        #region Fields

        private readonly ExtremaBoxDrawer extremaBoxDrawer;

        private readonly ItemGeometryDrawer geometryDrawer;

        private ItemProperties itemProperties;

        private bool isModelObjectHidden;

        private SnappedGeometry snappedGeometry;

        #endregion

        #region Constructor
        public PlacingItemPreview(ItemProperties itemProperties, bool useOffsetPlaneGraphics = false)
            : base(itemProperties.ModelObject)
        {
            this.isModelObjectHidden = false;
            // The preview is only valid once a coordinate system has been assigned.
            this.IsValidPreview = false;

            extremaBoxDrawer = new ExtremaBoxDrawer();
            geometryDrawer = new ItemGeometryDrawer();
            this.ItemProperties = itemProperties;

            // The snapped geometry starts empty, so the getter is never null before the first
            // snap.
            this.SnappedGeometry = new SnappedGeometry();

            if (useOffsetPlaneGraphics)
                extremaBoxDrawer.UseOffsetPlaneGraphics = useOffsetPlaneGraphics;
        }
        #endregion

        #region Properties
        public bool IsValidPreview { get; private set; }

        /// <summary>
        /// Gets or sets the position and rotation coordinate system of the preview extrema box.
        /// </summary>
        public CoordinateSystem3 CoordinateSystem
        {
            get => ExtremaBox.GetCoordinateSystem();
            set
            {
                // The setter writes into the box owned by the item properties, so the item's own
                // extrema box changes too.
                itemProperties.ExtremaBox.Center = value.Origin.ToPoint();
                itemProperties.ExtremaBox.SetAxis(value.UnitX.ToVector(), value.UnitY.ToVector(), value.UnitZ.ToVector());

                // Update the box to be drawn.
                extremaBoxDrawer.ExtremaBox = ExtremaBox;

                // Only assigning a coordinate system marks the preview valid, and it then stays
                // valid.
                this.IsValidPreview = true;

                // Update the view of the preview.
                this.InvokeUpdateView();
            }
        }

        /// <summary>
        /// Gets the oriented bounding box (OBB) based on the defined 3D geometry points.
        /// </summary>
        public Box3 ExtremaBox => itemProperties.ExtremaBox.ToBox3();

        /// <summary>
        /// Gets or sets the offset plane. The plane indicates the reference plane when snapped to an object.
        /// </summary>
        public Plane3 OffsetPlane
        {
            get => extremaBoxDrawer.OffsetPlane;
            set
            {
                // The plane is stored both on the snapped geometry and on the drawer so the drawn
                // plane and the committed plane match.
                this.SnappedGeometry.OffsetPlane = value;
                extremaBoxDrawer.OffsetPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the object's offset plane is locked.
        /// The object offset plane is locked if it is snapped to some object. 
        /// </summary>
        public bool OffsetPlaneLocked { get; set; }

        /// <summary>
        /// Gets the snapped object properties.
        /// </summary>
        public SnappedGeometry SnappedGeometry
        {
            get { return snappedGeometry; }
            set
            {
                // A null value is replaced by an empty snapped geometry so readers never see null.
                snappedGeometry = value ?? new SnappedGeometry();
                extremaBoxDrawer.OffsetPlane = snappedGeometry.OffsetPlane;
            }
        }

        /// <summary>
        /// Gets or sets the item properties. The item property has access to all the properties of the
        /// retrieved warehouse item.
        /// </summary>
        public ItemProperties ItemProperties
        {
            get => itemProperties;
            set
            {
                geometryDrawer.ItemProperties = value;
                itemProperties = value;

                // An item without a valid identifier is not in the model yet, so its box is drawn
                // as a preview extrema.
                extremaBoxDrawer.IsPreviewExtrema = !value.Identifier.IsValid();
                Parent = value.ModelObject;

                // The values are set inside one update block so the drawer redraws once with a
                // consistent box, offset and coordinate system.
                using (extremaBoxDrawer.BeginUpdate())
                {
                    extremaBoxDrawer.ExtremaBox = ExtremaBox;
                    extremaBoxDrawer.ExtremaBoxOffset = itemProperties.ExtremaOffset;
                    extremaBoxDrawer.ExtremaCoordinateSystem = ItemProperties.ExtremaCoordinateSystem;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Inserts the item into the model.
        /// </summary>
        /// <param name="length">Represents the optional item length. The item length then must be used instead of the vector defined by the 
        /// StartPoint and EndPoint. Providing the length is also a way to alter the item length using the same points.</param>
        public bool InsertItemIntoModel(double length)
        {
            // In case the object has been attached to any work plane it should be discarded.
            itemProperties.UpdateModelObjectPosition(length);
            // The points are recalculated before inserting so the inserted item uses the requested
            // length.
            bool inserted = itemProperties.UpdateModelObject(itemProperties.InsertItem);
            // The snap is written after insertion because the item must exist in the model before
            // its connected faces can be stored.
            itemProperties.SetSnappedGeometry(this.SnappedGeometry.SnappedObject, this.SnappedGeometry.OffsetPlane, this.SnappedGeometry.ReferenceEdges);
            // The commit result is ignored; the return value only reflects the insertion.
            itemProperties.Commit(true);

            // Since the command has been restarted we must rid of the item geometry.
            this.HideItemGeometry();

            extremaBoxDrawer.IsPreviewExtrema = false;

            return inserted;
        }

        /// <summary>
        /// Updates the item.
        /// </summary>
        public bool ModifyItemInModel()
        {
            // In case the object has been attached to any work plane it should be discarded.
            itemProperties.UpdateModelObjectPosition();
            bool modified = itemProperties.UpdateModelObject(itemProperties.ModifyItem);

            // The snap is only rewritten when the object reference differs, so a changed plane on
            // the same object is not written again.
            if (itemProperties.SnappedGeometry.SnappedObject != this.SnappedGeometry.SnappedObject)
                itemProperties.SetSnappedGeometry(this.SnappedGeometry.SnappedObject, this.SnappedGeometry.OffsetPlane, this.SnappedGeometry.ReferenceEdges);

            itemProperties.Commit(false);

            // Since the command has been restarted we must rid of the item geometry.
            this.HideItemGeometry();

            extremaBoxDrawer.IsPreviewExtrema = false;

            return modified;
        }

        /// <summary>
        /// Hides the retrieved item's ModelObject.
        /// </summary>
        public virtual void HideItemGeometry()
        {
            this.geometryDrawer.RemoveDrawnGeometry();
        }

        /// <summary>
        /// Hides the modelobject.
        /// </summary>
        public void HideModelObject()
        {
            if (!isModelObjectHidden)
            {
                // Hide the selected models object.
                itemProperties.HideModelObject();
                isModelObjectHidden = true;
            }
        }

        /// <summary>
        /// Unhides the modelobject.
        /// </summary>
        public void UnhideModelObject()
        {
            if (isModelObjectHidden)
            {
                itemProperties.UnhideModelObject();
                isModelObjectHidden = false;
            }
        }

        /// <summary>
        /// Called once the user invokes the modification command.
        /// </summary>
        public void OnModifyModelObject()
        {
            if (!extremaBoxDrawer.IsPreviewExtrema)
            {
                // We must switch the graphics from drawing preview to actual object extrema.
                extremaBoxDrawer.IsPreviewExtrema = true;
            }
        }

        /// <summary>
        /// Updates the geometry graphics.
        /// </summary>
        public void UpdateExtremaBoxGraphics()
        {
            using (extremaBoxDrawer.BeginUpdate())
            {
                extremaBoxDrawer.ExtremaBox = ExtremaBox;
                extremaBoxDrawer.ExtremaBoxOffset = itemProperties.ExtremaOffset;

                // Without a lock, the offset plane follows the box: its normal is the box Y axis
                // through the box origin.
                if (!this.OffsetPlaneLocked)
                    extremaBoxDrawer.OffsetPlane = new Plane3(this.CoordinateSystem.UnitY, this.CoordinateSystem.Origin);

                extremaBoxDrawer.Refresh();
            }
        }

        /// <summary>
        /// Draws the warehouse item geometry.
        /// </summary>
        public void UpdateGeometryGraphics()
        {
            geometryDrawer.CoordinateSystem = CoordinateSystem;
        }

        /// <summary>
        /// Updates the temporary snapped geometry.
        /// </summary>
        public void UpdateSnappedGeometry()
        {
            var snappedObject = this.SnappedGeometry.SnappedObject;
            // True when nothing is snapped yet or the current snap has no reference edges, which
            // allows any object found to replace it.
            bool hasNewGeometry = snappedObject == null || this.SnappedGeometry.ReferenceEdges.IsNullOrEmpty();

            var objectLocation = this.CoordinateSystem.Origin;
            // The search box spans one model distance tolerance in each direction around the item
            // origin, so only objects touching that point are found.
            Vector3 offset = Vector3.One * GeometryTolerance.Model.Distance;

            Point minPoint = Conversions.ToPoint(objectLocation - offset);
            Point maxPoint = Conversions.ToPoint(objectLocation + offset);

            var objects = new Tekla.Structures.Model.Model().GetObjectsByBoundingBoxFromView(minPoint, maxPoint);
            if (objects == null)
                return;

            // The item's own children are skipped so the item never snaps to itself.
            List<Identifier> skippedIdentifiers = Enumerator.Select<ModelObject, Identifier>(itemProperties.ModelObject.GetChildren(), modelObject => modelObject.Identifier);
            // The current snapped object is skipped when it still has edges, so the loop looks for
            // a different candidate.
            if (!hasNewGeometry)
                skippedIdentifiers.Add(snappedObject.Identifier);

            ModelObject newSnappedObject = null;

            while (objects.MoveNext())
            {
                var modelObject = objects.Current;
                if (skippedIdentifiers.Contains(modelObject.Identifier))
                    continue;

                if (snappedObject != null && snappedObject.Identifier.Equals(modelObject.Identifier))
                {
                    // Reaching the current snapped object clears the candidate and stops the loop,
                    // so the existing snap is kept.
                    newSnappedObject = null;
                    break;
                }
                // When several objects qualify, the last one enumerated wins.
                newSnappedObject = modelObject;
            }

            if ((newSnappedObject != null) && (hasNewGeometry || !snappedObject.Identifier.Equals(newSnappedObject.Identifier)))
            {
                Solid solid = newSnappedObject.GetObjectSolid();
                if (solid != null)
                {
                    // Only a face containing the item origin is used; if none does, the previous
                    // snapped geometry is kept.
                    Face3 faceOnTopOfOtherObject = solid.GetFaces().FirstOrDefault(face => face.Contains(objectLocation));
                    if (faceOnTopOfOtherObject != null)
                    {
                        this.SnappedGeometry = new SnappedGeometry(newSnappedObject, faceOnTopOfOtherObject.Plane, faceOnTopOfOtherObject.GetClosestEdges(objectLocation));
                    }
                }
            }
        }

        /// <summary>
        /// Called to initialize the manipulator.
        /// </summary>
        protected override void OnInitialize()
        {
            // The drawers are registered once here; later updates only change their properties.
            this.GraphicsContext.Draw(extremaBoxDrawer);
            this.GraphicsContext.Draw(geometryDrawer);
        }

        /// <summary>
        /// Called when the view needs to be updated.
        /// </summary>
        protected override void UpdateView()
        {
            this.UpdateGeometryGraphics();
            this.UpdateExtremaBoxGraphics();
        }
        #endregion
    }
}
