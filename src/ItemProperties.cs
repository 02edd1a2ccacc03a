using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Common.Geometry;
using Tekla.BIM.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.BIM.Collections;
using Tekla.Structures.Model.Internal;
using Tekla.Structures.DirectManipulation;
using QuavoVan.Common.WarehouseItem;

using Conversions = Tekla.Structures.Geometry3d.VectorConversions;

namespace QuavoVan.Common
{
    /// <summary>
    /// Contains all the properties of the retrieved warehouse item.
    /// </summary>
    public abstract class ItemProperties
    {
        private PlacingItemPreview itemPreview;

        private QuavoVan.Common.WarehouseItem.WarehouseItemManipulator itemManipulator;

        /// <summary>
        /// The item model object in the model.
        /// </summary>
        public abstract ModelObject ModelObject { get; }

        /// <summary>
        /// Checks whether ModelObject is in the model.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// Gets or sets the item's start point.
        /// </summary>
        public abstract Point StartPoint { get; set; }

        /// <summary>
        /// Gets or sets the item's end point.
        /// </summary>
        public abstract Point EndPoint { get; set; }

        /// <summary>
        /// Retrieves the start point without stickiness from the model.
        /// </summary>
        public abstract Point GetStartPoint(ModelObject item);

        /// <summary>
        /// Manipulates the ModelObject so that its respective TeklaStructuresModelObject's __id__
        /// is now equal to the identifier of the retrieved ModelObject of
        /// the warehouse item.
        /// </summary>
        public abstract bool Select();

        /// <summary>
        /// Inserts the item into the model.
        /// </summary>
        public abstract bool InsertItem();

        /// <summary>
        /// Updates the item.
        /// </summary>
        public abstract bool ModifyItem();

        /// <summary>
        /// Updates the item properties target with correct parameters from the underlying ModelObject.
        /// </summary>
        /// <param name="identifier">Represents an identifier for a Tekla.Structures.Model.Object.</param>
        protected abstract bool UpdateTarget(Identifier identifier);

        /// <summary>
        /// Sets the items parameters to the proper properties.
        /// </summary>
        /// <param name="newItem">The ModelObject from which the parameters are taken.</param>
        protected abstract void SetItem(ModelObject newItem);

        /// <summary>
        /// The format string used in the adjust position dialog.
        /// </summary>
        protected abstract string GetAdjustPositionString();

        #region public getters and setters
        /// <summary>
        /// Gets the identifier of the object in the item properties.
        /// </summary>
        public Identifier Identifier => ModelObject?.Identifier;

        /// <summary>
        /// Gets the warehouse item's geometry faces.
        /// </summary>
        public IList<Face3> ItemGeometryFaces { get; protected set; }

        /// <summary>
        /// Gets the warehouse item's geometry edges which are defined with start and end points. 
        /// </summary>
        public IList<Segment3> ItemGeometryEdges { get; protected set; }

        /// <summary>
        /// Gets the oriented bounding box (OBB) based on the defined 3D geometry points.
        /// </summary>
        public OBB ExtremaBox { get; protected set; }

        /// <summary>
        /// Gets the extrema offset vector. The offset of the bounding box center from its lower left corner.
        /// </summary>
        public Vector3 ExtremaOffset { get; protected set; }

        /// <summary>
        /// Gets the coordinate system of the extrema box.
        /// </summary>
        public CoordinateSystem3 ExtremaCoordinateSystem { get; protected set; }

        /// <summary>
        /// Gets the snapped geometry. That is, a ModelObject over which the item is placed and 
        /// the plane onto which the item will be snapped. 
        /// </summary>
        public SnappedGeometry SnappedGeometry { get; private set; }

        /// <summary>
        /// Gets the string associated with placing the warehouse item. This command is used to place a new warehouse item.
        /// </summary>
        public string CreationCommandId { get; }

        /// <summary>
        /// Gets the string associated with the command that initiates the direct modification process, for example for tube beam.
        /// </summary>
        public string ModificationCommandId { get; }
        #endregion

        /// <summary>
        /// ItemProperties class contructor.
        /// </summary>
        /// <param name="creationCommandId"> Used as a creation command to insert new item into the model. Default command is general "Common.DirectModification".</param>
        protected ItemProperties(string creationCommandId = "TsCommand:Common.DirectModification")
        {
            // We must initialize the item bounding box so that tekla project creator and tekla user assistants could work.
            ExtremaBox = new OBB(new Point(), Conversions.ToVector(UnitVector3.UnitX), Conversions.ToVector(UnitVector3.UnitY), Conversions.ToVector(UnitVector3.UnitZ), 0, 0, 0);
            // The coordinate system starts at the world origin with identity axes, so consumers
            // that read it before any item is selected get a usable frame rather than null.
            ExtremaCoordinateSystem = new CoordinateSystem3(Vector3.Zero, UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ);

            CreationCommandId = creationCommandId;
            ModificationCommandId = "TsCommand:Common.DirectModification";
        }

        /// <summary>
        /// Modifies the ItemProperties StartPoint and EndPoint so that the item can be inserted into the model or its position could be updated.
        /// </summary>
        /// <param name="length">Represents the optional item length. The item length then must be used instead of the vector defined by the 
        /// StartPoint and EndPoint. Providing the length is also a way to alter the item length using the same points.</param>
        public virtual void UpdateModelObjectPosition(double length = 0)
        {
            // A zero length means the caller gave none, so the length is taken from the distance
            // between the current end and start points; a missing point counts as the origin.
            if (length.ZeroLength())
            {
                Vector3 length3D = ((EndPoint ?? new Point(0, 0, 0)) - (StartPoint ?? new Point(0, 0, 0))).ToVector3();
                length = length3D.Length;
            }

            // In case the item is one point item we must consider the provided position length anyways.
            double itemLength = length.ZeroLength() ? ExtremaBox.Extent0 : length;
            // The points are rebuilt in local coordinates along the X axis only, because
            // UpdateModelObject applies them under the insertion plane whose origin is the box
            // center. For example, start (1,2,3) and end (4,6,3) give length 5, so the item is
            // written from (0,0,0) to (5,0,0).
            StartPoint = new Point(0, 0, 0);
            EndPoint = new Point(itemLength, 0, 0);
        }

        /// <summary>
        /// Updates the item by executing the action. This is done using the correct work plane.
        /// </summary>
        ///<param name="updateAction">Defines a method to invoke in order to modify the item.</param>
        public virtual bool UpdateModelObject(Func<bool> updateAction)
        {
            // Returns false without invoking anything when there is no model object or no action,
            // so callers cannot tell a skipped update from a failed one.
            bool success = false;

            if (ModelObject != null && updateAction != null)
            {
                // The work plane is restored when the using block ends, even if the action throws,
                // so later model calls see the plane that was current before.
                using (new WorkPlaneChanger(GetCurrentInsertionPlane()))
                    success = updateAction.Invoke();
            }

            return success;
        }

        /// <summary>
        /// Commits the new item to the model.
        /// </summary>
        /// <param name="insertingItem">True if an item should be inserted; false if a ModelObject should be modified.</param>
        public bool Commit(bool insertingItem)
        {
            // Changes only become permanent and undoable once committed; insertion and
            // modification are recorded under different command identifiers.
            return new Tekla.Structures.Model.Model().CommitChanges(insertingItem ? CreationCommandId : ModificationCommandId);
        }

        /// <summary>
        /// Hides the modelObject while placing.
        /// </summary>
        public virtual void HideModelObject()
        {
            // Throws if ModelObject is null; callers are expected to have a valid item first.
            ModelObject.SetHiddenState(true);
        }

        /// <summary>
        /// Unhides the modelobject.
        /// </summary>
        public virtual void UnhideModelObject()
        {
            ModelObject.SetHiddenState(false);
        }

        /// <summary>
        /// Gets an updated version of the TSModelObjectPreview if the item is valid.
        /// Otherwise, returns null.
        /// </summary>
        /// <param name="manipulatorManager"> A manipulator service manager containting all attached manipulators. If such service is not provided 
        /// the created manipulators would not be handled. That is, they would be visible, but not interactable.</param>
        /// <returns> The item preview.</returns>
        public virtual PlacingItemPreview GetUpdatedPreview(Tekla.BIM.DirectManipulation.Services.Manipulators.IManipulatorService manipulatorManager)
        {
            // Without the item coordinate system we cannot proceed with the preview handling.
            if (GetItemCoordinateSystem() == null)
                return null;

            // A null identifier is still passed on; UpdateTarget decides whether it can be used,
            // and on failure the previous preview is returned unchanged.
            return Update(ModelObject?.Identifier, manipulatorManager);
        }

        /// <summary>
        /// Updates the current preview.
        /// </summary>
        /// <param name="identifier">Represents an identifier for a Tekla.Structures.Model.Object.</param>
        /// <param name="manipulatorManager"> A manipulator service manager containting all attached manipulators. If such service is not provided 
        /// the created manipulators would not be handled. That is, they would be visible, but not interactable.</param>
        /// <returns> The modified item preview if all goes well. OtherWise the passed down <paramref name="manipulatorManager"/>.</returns>
        public PlacingItemPreview Update(Identifier identifier, Tekla.BIM.DirectManipulation.Services.Manipulators.IManipulatorService manipulatorManager)
        {
            // The preview and manipulator are only refreshed when the target was updated, so a
            // failed update leaves them showing the previous item.
            if (UpdateTarget(identifier))
                UpdateItemPreviewAndItemManipulator(manipulatorManager);

            // May be null if no target has ever been updated successfully.
            return itemPreview;
        }

        /// <summary>
        /// Gets the snapped object geometry.
        /// </summary>
        /// <returns> A snapped geometry object.</returns>
        public SnappedGeometry GetSnappedGeometry()
        {
            // Re-reads the connected faces from the model each call and caches the result in
            // SnappedGeometry.
            this.SnappedGeometry = GetSnappedGeometryInModel();
            return this.SnappedGeometry;
        }

        /// <summary>
        /// Sets the new snapped geometry with the specified geometry.
        /// </summary>
        /// <param name="snappedObject">The snapped object.</param>
        /// <param name="offsetPlane">The offset plane.</param>
        /// <param name="snappedEdges">The snapped edges (reference lines).</param>
        /// <returns>True true if all parameter are valid; false otherwise.</returns>
        public bool SetSnappedGeometry(ModelObject snappedObject, Plane3 offsetPlane, Segment3[] snappedEdges)
        {
            // The model is written before the cached value, so the cache only reflects geometry
            // the model accepted; any failure resets it to an empty snapped geometry.
            if (snappedObject != null && !(snappedEdges.IsNullOrEmpty()) && UpdateSnappedGeometryInModel(snappedObject, offsetPlane, snappedEdges))
            {
                this.SnappedGeometry = new SnappedGeometry(snappedObject, offsetPlane, snappedEdges);
                return true;
            }

            this.SnappedGeometry = new SnappedGeometry();
            return false;
        }

        /// <summary>
        /// Tries to get the ModelObject's coordinate system.
        /// </summary>
        public Tekla.Structures.Geometry3d.CoordinateSystem GetItemCoordinateSystem()
        {
            return ModelObject?.GetCoordinateSystem();
        }

        #region Base methods shared by implementing item properties classes.

        /// <summary>
        /// Sets the preview extrema values for the item.
        /// </summary>
        internal virtual void SelectPreviewExtremaBase(Vector3 minPoint,
                                                                  Vector3 maxPoint,
                                                                  Position position,
                                                                  InputPointType pointType)
        {
            // Direction that defines the rotation axis and relative to the item.
            double angle = PositionOffsetHelper.GetRotationAngleInRadians(position);

            // Precalculate rotation factors
            double cos = Math.Cos(angle);
            // Sine and cosine are computed once and shared by both extrema helpers so they rotate
            // by the same angle.
            double sin = Math.Sin(angle);

            // One-point items and two-point items lay their extrema box out differently, so each
            // has its own helper; both paths replace box, offset and coordinate system together so
            // they stay consistent.
            if (pointType == InputPointType.OnePoint)
            {
                PositionOffsetHelper.SetSingleInputPointExtremaValues(
                position,
                minPoint,
                maxPoint,
                sin,
                cos,
                out OBB box,
                out var offset,
                out CoordinateSystem3 coordinateSystem);

                ExtremaBox = box;
                ExtremaOffset = offset;
                ExtremaCoordinateSystem = coordinateSystem;
            }
            else
            {
                PositionOffsetHelper.SetTwoInputPointsExtremaValues(
                position,
                minPoint,
                maxPoint,
                sin,
                cos,
                out OBB box,
                out var offset,
                out CoordinateSystem3 coordinateSystem);

                ExtremaBox = box;
                ExtremaOffset = offset;
                ExtremaCoordinateSystem = coordinateSystem;
            }
        }

        /// <summary>
        /// Gets the current insertion plane.
        /// </summary>
        internal virtual TransformationPlane GetCurrentInsertionPlane()
        {
            // The insertion plane is centred on the box with X along the first box axis and Y
            // along the reversed third axis, so item points are expressed relative to the box.
            return new TransformationPlane(ExtremaBox.Center, ExtremaBox.Axis0, -1 * ExtremaBox.Axis2);
        }

        /// <summary>
        /// Gets the item based on the point type.
        /// Used to calculate object rotation to snap the object properly onto the base plate.
        /// </summary>
        /// <param name="itemCoordSys"> The current item coordinate system.</param>
        /// <param name="pointType"> The input point type.</param>
        /// <returns> The coordinate system of the objects.</returns>
        public Tekla.Structures.Geometry3d.CoordinateSystem GetObjectCoordSysByInputPointType(Tekla.Structures.Geometry3d.CoordinateSystem itemCoordSys,
                                                                                 InputPointType pointType)
        {
            if (itemCoordSys == null)
                return null;

            // The Z axis is derived from X × Y so the result follows the right-hand rule of the
            // item frame.
            Tekla.Structures.Geometry3d.Vector zAxis = itemCoordSys.AxisX.Cross(itemCoordSys.AxisY);

            // Two-point items use X with the negated Z as the plane's second axis; one-point items
            // use Y with Z, which swaps the in-plane direction.
            if (pointType != InputPointType.OnePoint)
                return new Tekla.Structures.Geometry3d.CoordinateSystem(itemCoordSys.Origin, itemCoordSys.AxisX, -1 * zAxis);

            return new Tekla.Structures.Geometry3d.CoordinateSystem(itemCoordSys.Origin, itemCoordSys.AxisY, zAxis);
        }

        /// <summary>
        /// Only Brep and CustomPart items are supported; anything else is rejected before the work
        /// plane or the item is touched.
        /// </summary>
        internal virtual bool UpdateTargetBase(ModelObject item, InputPointType pointType)
        {
            if (!(item is Brep) && !(item is CustomPart))
                return false;

            // The start point is read before the work plane changes, so it stays in the caller's
            // original coordinates.
            Point startPoint = GetStartPoint(item);
            var model = new Tekla.Structures.Model.Model();

            // Set the insertion plane temporary.
            var workPlaneHandler = model.GetWorkPlaneHandler();
            // The current plane is saved so it can be restored after selecting the item in the
            // item's own plane.
            var currentPlane = workPlaneHandler.GetCurrentTransformationPlane();

            var itemCoordinateSystem = item.GetCoordinateSystem();
            var itemCoordSysCustomized = GetObjectCoordSysByInputPointType(itemCoordinateSystem, pointType);

            // In order to insert the item on the same plane as the base plate origin
            // we must set its coordinate system by ZX as it will then be used for calculating position so using XZ
            // just causes a flipped position relative to the base plate.
            TransformationPlane plane = new TransformationPlane(
                itemCoordSysCustomized.Origin,
                itemCoordSysCustomized.AxisX,
                itemCoordSysCustomized.AxisY);

            // The item must be selected while this plane is active so its stored values are read
            // relative to the item's own frame.
            workPlaneHandler.SetCurrentTransformationPlane(plane);

            // Select the modelobject in the model in order to set the related managed modelobject
            // to the same state. 
            item.Select();

            // Reset insertion plane.
            workPlaneHandler.SetCurrentTransformationPlane(currentPlane);

            // Set item and update values
            SetItem(item);

            // If the managed object cannot be selected, the extrema box keeps its previous center
            // and axes.
            if (!Select())
                return false;

            // The box is moved to the start point read before the plane change, which is in the
            // caller's coordinates.
            ExtremaBox.Center = startPoint;
            // For one-point items the box's first axis is the item's Y axis and its third axis is
            // the negated cross product, which keeps the box right-handed after swapping X and Y.
            if (pointType == InputPointType.OnePoint)
            {
                // First part of the modelObject local coordinate is y axis.
                // Second part for the local coordinate is x axis.
                // Third part is determined by first and second.
                ExtremaBox.SetAxis(itemCoordinateSystem.AxisY, itemCoordinateSystem.AxisX, -1 *
                    (itemCoordinateSystem.AxisX.Cross(itemCoordinateSystem.AxisY)));

            }
            else
            {
                // The same order applies as in the single input point case but with two input points we need z + y to be relative to the base plate. 
                ExtremaBox.SetAxis(itemCoordinateSystem.AxisX, itemCoordinateSystem.AxisY,
                    itemCoordinateSystem.AxisX.Cross(itemCoordinateSystem.AxisY));
            }

            return true;
        }

        /// <summary>
        /// At least two connected faces are needed: the first is taken as the snap plane and edges
        /// shared with the others become the reference edges.
        /// </summary>
        protected virtual SnappedGeometry GetSnappedGeometryInModel()
        {
            var connectedFaces = this.ModelObject.GetConnectedFaces();
            if (connectedFaces != null && connectedFaces.Value.Value.Count > 1)
            {
                // The set compares segments by geometric equivalence, so an edge shared by several
                // faces is only added once.
                var snappedEdges = new HashSet<Segment3>(CustomEqualityComparer<Segment3>.Get((segmentA, segmentB) => segmentA.Equivalent(segmentB)));
                Face3 firstFace = connectedFaces.Value.Value[0];
                var firstFaceEdges = firstFace.GetEdgeSegments();

                foreach (Face3 face in connectedFaces.Value.Value.Skip(1))
                {
                    foreach (Segment3 faceEdge in face.GetEdgeSegments())
                    {
                        if (firstFaceEdges.Any(edge => edge.Equivalent(faceEdge)))
                        {
                            snappedEdges.Add(faceEdge);
                        }
                    }
                }

                // The key of the connected faces is the identifier of the object the item is
                // snapped to.
                return new SnappedGeometry(
                    new Tekla.Structures.Model.Model().SelectModelObject(new Identifier(connectedFaces.Value.Key)),
                    firstFace.Plane,
                    snappedEdges.ToArray());
            }

            // An empty snapped geometry is returned when fewer than two faces are connected.
            return new SnappedGeometry();
        }

        /// <summary>
        /// Updates the snapped geometry in the model based on the specified snapped object, offset plane, and snapped edges.
        /// </summary>
        /// <param name="snappedObject">The snapped object.</param>
        /// <param name="offsetPlane">The offset plane.</param>
        /// <param name="snappedEdges">The snapped edges (reference lines).</param>
        /// <returns>True if all parameters are valid; false otherwise.</returns>
        protected virtual bool UpdateSnappedGeometryInModel(ModelObject snappedObject, Plane3 offsetPlane, Segment3[] snappedEdges)
        {
            Solid objectSolid = snappedObject.GetObjectSolid();
            if (objectSolid != null)
            {
                // Faces on the snapped object that contain the reference edges are gathered for
                // storing as connected faces.
                List<Face3> faces = objectSolid.FindFacesThatContainCollinearEdges(snappedEdges).ToList();

                // Swap the face found with the "targeted" plane to be the first one in the list.
                for (int i = 0; i < faces.Count; i++)
                {
                    if (offsetPlane.Contains(faces[i]))
                    {
                        // The face lying on the offset plane is moved to the front because the
                        // first connected face is later read back as the snap plane.
                        faces.Swap(i, 0);
                        break;
                    }
                }

                // If no face lies on the offset plane, the list is stored in its original order.
                return this.ModelObject.SetConnectedFaces(snappedObject, faces);
            }

            return false;
        }

        #endregion

        private void UpdateItemPreviewAndItemManipulator(Tekla.BIM.DirectManipulation.Services.Manipulators.IManipulatorService manipulatorManager)
        {
            // We must set the new properties value into the manipulators before updating the graphics based on these new values.
            // If these assigned first then each manipulator uses the same shared values which will be overriden by the latest assigned ones.
            // In this case that means we reference the last property values for all the manipulators if assigned before updating.
            if (itemPreview == null)
            {
                // The preview is created once and then reused; creating it again would attach a
                // second preview to the manager.
                itemPreview = new PlacingItemPreview(this);
                // The offset plane is locked so extrema redraws do not replace the snapped plane
                // with the box's own plane.
                itemPreview.OffsetPlaneLocked = true;

                // Set new item preview to be handled if a manipulator manager exists.
                manipulatorManager?.Attach(itemPreview);
            }
            else
            {
                // Update new input and update its graphics as well.
                itemPreview.ItemProperties = this;
                itemPreview.UpdateExtremaBoxGraphics();
            }

            // Snapped geometry is re-read from the model after the preview gets the new item
            // properties.
            itemPreview.SnappedGeometry = GetSnappedGeometry();
            itemPreview.UpdateSnappedGeometry();

            if (itemManipulator == null)
            {
                // The manipulator is built from the preview, so the preview must exist and be up
                // to date first.
                itemManipulator = new QuavoVan.Common.WarehouseItem.WarehouseItemManipulator(itemPreview);
                itemManipulator.AdjustPositionString = GetAdjustPositionString();

                // Set new item manipulator to be handled if a manipulator manager exists.
                manipulatorManager?.Attach(itemManipulator);
            }
            else
            {
                // Update new input and the graphics as well.
                itemManipulator.Update(itemPreview);
            }

            // Since the command has been re-started we must rid of the previous item geometry.
            itemPreview.HideItemGeometry();
        }
    }

    #region public helper methods
    /// <summary>
    /// Each method builds a unit vector from one matrix row: row 0 gives X, row 1 gives Y and row 2
    /// gives Z.
    /// </summary>
    public static class MatrixExtensions
    {
        public static UnitVector3 ToUnitX(this Tekla.Structures.Geometry3d.Matrix matrix)
        {
            return new UnitVector3(matrix[0, 0], matrix[0, 1], matrix[0, 2]);
        }

        public static UnitVector3 ToUnitY(this Tekla.Structures.Geometry3d.Matrix matrix)
        {
            return new UnitVector3(matrix[1, 0], matrix[1, 1], matrix[1, 2]);
        }

        public static UnitVector3 ToUnitZ(this Tekla.Structures.Geometry3d.Matrix matrix)
        {
            return new UnitVector3(matrix[2, 0], matrix[2, 1], matrix[2, 2]);
        }
    }
    #endregion
}
