using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Catalogs;
using Tekla.Structures.DirectManipulation.Model;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Model = Tekla.Structures.Model;
using Tekla.Structures.Solid;

namespace QuavoVan.Common.RebarSet
{
    /// <summary>
    /// Helper class dealing with Tekla model.
    /// </summary>
    public class ModelHelper
    {
        private readonly SolidCache solidCache;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ModelHelper()
        {
            solidCache = new SolidCache(Model.Solid.SolidCreationTypeEnum.INTERNAL_USE);
        }

        /// <summary>
        /// Invalidates all elements created in <see cref="solidCache"/>.
        /// </summary>
        public void InvalidateSolids()
        {
            solidCache.Invalidate();
        }

        /// <summary>
        /// Determines whether the specified model object is concrete object.
        /// </summary>
        /// <param name="modelObject">The model object.</param>
        /// <returns>
        /// Whether the model object is concrete object or not.
        /// </returns>
        public bool IsConcreteObject(object modelObject)
        {
            return IsConcretePart(modelObject) || modelObject is PourObject;
        }

        /// <summary>
        /// Determines whether the specified model object is concrete part.
        /// </summary>
        /// <param name="modelObject">The model object.</param>
        /// <returns>
        /// Whether the model object is concrete part or not.
        /// </returns>
        public bool IsConcretePart(object modelObject)
        {
            if (!(modelObject is Part))
            {
                return false;
            }

            Part part = modelObject as Part;

            // A part with any deforming angle, cambering or shortening is treated as not concrete,
            // whatever its material.
            if (part.DeformingData.Angle.ZeroAngle() &&
                part.DeformingData.Angle2.ZeroAngle() &&
                part.DeformingData.Cambering.ZeroLength() &&
                part.DeformingData.Shortening.ZeroLength())
            {
                return PartMaterialIsConcrete(part);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the material of the part is a concrete material in the material catalog.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <returns>Whether the part material is concrete or not.</returns>
        protected virtual bool PartMaterialIsConcrete(Part part)
        {
            if (part == null)
            {
                return false;
            }

            MaterialItemEnumerator materialItems = new CatalogHandler().GetMaterialItems();

            // The first catalog entry whose name matches decides the result; a material not found
            // in the catalog counts as not concrete.
            while (materialItems.MoveNext())
            {
                if (materialItems.Current.MaterialName == part.Material.MaterialString)
                {
                    return materialItems.Current.Type == MaterialItem.MaterialItemTypeEnum.MATERIAL_CONCRETE;
                }
            }

            return false;
        }

        /// <summary>
        /// PoC of the getting of the cover containing floats rawly; could be not the way how Tekla does this, but can be done
        /// here in order to make the code containment perfect because this class could be swapped to be exchangable.
        /// </summary>
        /// <returns>Returns the face cover user property, otherwise the value of the given advanced option.</returns>
        public double? GetFaceCover(ModelObject concretePart, string attributeName, string optionName)
        {
            if (concretePart != null)
            {
                double faceCover = 0.0;
                // The user property takes priority; the advanced option is used when the object is
                // null or the property is not set.
                bool gotFaceCover = concretePart.GetUserProperty(attributeName, ref faceCover);

                if (gotFaceCover)
                {
                    return faceCover;
                }
            }

            return GetAdvancedOption(optionName);
        }

        /// <summary>
        /// PoC of the global Tekla option query; containing floats rawly; could be not the way how Tekla does this.
        /// But can be done here in order to make the code containment perfect because this class could be swapped
        /// to be exchangable.
        /// </summary>
        /// <param name="optionName">In the form of "XS_ADVANCED_OPTION_NAME" for example.</param>
        /// <returns>The option value, or null if the option was not found.</returns>
        public virtual double? GetAdvancedOption(string optionName)
        {
            double option = 0.0;
            // A missing option gives null rather than zero, so callers can tell "not set" from a
            // zero cover.
            if (!TeklaStructuresSettings.GetAdvancedOption(optionName, ref option))
            {
                return null;
            }

            return option;
        }

        /// <summary>
        /// This methdo calculates closest face of product of plane intersection.
        /// </summary>
        /// <param name="position">Query position.</param>
        /// <param name="normal">Normal vector at query position.</param>
        /// <param name="concreteObject">Object to intersect.</param>
        /// <param name="actual">Whether to intersect actual or analysis product.</param>
        /// <param name="sectionFace">Cross-section face.</param>
        /// <param name="cutIndex">Whether the cross-section is cut face or not.</param>
        /// <returns>Whether a cross-section face was found.</returns>
        public virtual bool CalculateCrossSection(
            Vector3 position,
            UnitVector3 normal,
            ModelObject concreteObject,
            bool actual,
            out Face3 sectionFace,
            out int cutIndex)
        {
            sectionFace = null;
            cutIndex = -1;

            // The plane normal is flipped so its dominant axis points positive, so a normal n and
            // its opposite -n give the same plane orientation and therefore the same intersection
            // faces.
            UnitVector3 normalVector = ChoosePositiveDirection(normal);
            Plane3 plane = new Plane3(normalVector, position);
            Vector3 pickedPoint = DistancePlane3.ClosestPointTo(plane, position);
            IList<Face3> faces = null;

            if (concreteObject is PourObject)
            {
                faces = PlaneIntersectPour(position, normalVector, concreteObject, actual, plane);
            }
            else if (concreteObject is Part)
            {
                // The cast assumes the cached solid of a part is a model Solid; objects that are
                // neither pour nor part leave faces null and no section is found.
                faces = (this.GetSolid(concreteObject) as Tekla.Structures.Model.Solid).GetIntersectionFaces(plane);
            }

            if (faces != null)
            {
                // The face closest to the picked point wins; equal distances keep the earlier face
                // because the comparison is strict.
                double minDistance = double.MaxValue;

                foreach (Face3 face in faces)
                {
                    double distance = DistanceFace3.DistanceTo(face, pickedPoint);
                    if (distance < minDistance)
                    {
                        sectionFace = face;
                        minDistance = distance;
                        cutIndex = -1;

                        foreach (Face3 cut in sectionFace.Cuts)
                        {
                            // The tolerance of 1.0 lets a cut that is nearly as close as the outer
                            // face win; when several cuts qualify, the last one in the list is
                            // kept. The index is reset for each closer face, so it always belongs
                            // to the chosen face.
                            if (DistanceFace3.DistanceTo(cut, pickedPoint) < minDistance + 1.0)
                            {
                                cutIndex = sectionFace.Cuts.IndexOf(cut);
                            }
                        }
                    }
                }
            }

            return sectionFace != null;
        }

        /// <summary>
        /// Insert model objects into Tekla model.
        /// </summary>
        /// <param name="modelObject">The model object to be inserted.</param>
        public virtual void Insert(ModelObject modelObject)
        {
            if (modelObject != null)
            {
                modelObject.Insert();
            }
        }

        /// <summary>
        /// Gets solid from cache or create it.
        /// </summary>
        /// <param name="modelObject">Model object to create solid from.</param>
        /// <returns>Solid created based on part.</returns>
        public virtual ISolid GetSolid(Tekla.Structures.Model.ModelObject modelObject)
        {
            return solidCache.GetSolid(modelObject);
        }

        /// <summary>
        /// Transforms the vector from current to global.
        /// </summary>
        /// <param name="vector">The vector to transform.</param>
        /// <returns>Vector in global coordinate system.</returns>
        public virtual UnitVector3 FromCurrentToGlobal(UnitVector3 vector)
        {
            TransformationPlane transformation = new Tekla.Structures.Model.Model().GetWorkPlaneHandler().GetCurrentTransformationPlane();
            Point startPoint = new Point(0, 0, 0);
            // Both ends of the vector are transformed, and their difference taken, so the
            // translation of the work plane cancels and only the rotation is applied.
            Point endPoint = startPoint + (Point)vector.ToVector();

            startPoint = transformation.TransformationMatrixToGlobal.Transform(startPoint);
            endPoint = transformation.TransformationMatrixToGlobal.Transform(endPoint);

            return (endPoint - startPoint).ToUnitVector3();
        }

        /// <summary>
        /// Chooses the positive direction from a and -a (normal directions).
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>The positive direction.</returns>
        public static UnitVector3 ChoosePositiveDirection(UnitVector3 direction)
        {
            double absX = Math.Abs(direction.X);
            double absY = Math.Abs(direction.Y);
            double absZ = Math.Abs(direction.Z);

            UnitVector3 dominantAxis;

            // Ties go to the later axis: for (0.6, 0.6, 0.5) X is not strictly greater than max(Y,
            // Z), and Y is not greater than... Y equals 0.6 > 0.5, so Y is chosen; for (0.5, 0.5,
            // 0.7) Z is chosen.
            if (absX > Math.Max(absY, absZ))
            {
                dominantAxis = UnitVector3.UnitX;
            }
            else if (absY > absZ)
            {
                dominantAxis = UnitVector3.UnitY;
            }
            else
            {
                dominantAxis = UnitVector3.UnitZ;
            }
            
            // A zero dot product (direction perpendicular to the chosen axis) also counts as not
            // positive, so the direction is negated in that case.
            if (!(dominantAxis.Dot(direction) > 0.0))
            {
                return -direction;
            }

            return direction;
        }

        /// <summary>
        /// Insert a Tekla.Structures.Model.RebarSet object and all applied cut parts.
        /// </summary>
        /// <param name="rebarSet">The RebarSet object to be inserted.</param>
        /// <param name="cutFaces">The list contains cut faces of cross-section.</param>
        public virtual void InsertRebarSetAndCuts(Tekla.Structures.Model.RebarSet rebarSet, IEnumerable<Face3> cutFaces)
        {
            // Cut parts are only created once the rebar set has been inserted, because the boolean
            // parts need an existing father object. cutFaces must not be null when insertion
            // succeeds.
            if (rebarSet != null && rebarSet.Insert())
            {
                // The applied user-defined attributes are read after insertion and written back
                // onto the now existing rebar set.
                Dictionary<string, object> userProperties = rebarSet.GetAppliedUDAs();
                rebarSet.SetUDAsOn(userProperties);

                foreach (Face3 face in cutFaces)
                {
                    CreateAndInsertCutPart(face, rebarSet);
                }
            }
        }

        /// <summary>
        /// Re-call of Tekla Structures API call to create rebar leg surface.
        /// </summary>
        /// <param name="rebarSetId">Unique number identifying rebar set to add face of concrete object to.</param>
        /// <param name="toleratedFace">Toleration of concrete object face.</param>
        public virtual void CreateRebarLegSurface(int rebarSetId, ToleratedFace toleratedFace)
        {
            if (toleratedFace is null)
            {
                return;
            }

            // The surface point is the hit point projected onto the face plane, so it lies on the
            // face even when the hit was slightly off it.
            Tekla.Structures.ModelInternal.SurfaceObjectCreator.CreateRebarLegSurfaceObjectByFace(
                toleratedFace.Identifier,
                toleratedFace.Face.Plane.ClosestPointTo(toleratedFace.HitPoint).ToVector(),
                toleratedFace.Normal.ToVector(),
                rebarSetId);
        }

        /// <summary>
        /// Re-call of Tekla Structures API call to create the leg surface preview.
        /// </summary>
        /// <param name="toleratedFace">Toleration of concrete object face.</param>
        /// <returns>The list of engineering geometries which visualise rebar leg surface.</returns>
        public virtual IList<FacetedBrep> GetSurfaceCreationPreview(ToleratedFace toleratedFace)
        {
            if (toleratedFace is null)
            {
                return null;
            }

            var previewProvider = new SurfacePreviewProvider();
            return previewProvider.GetSurfaceCreationPreview(
                toleratedFace.Identifier,
                toleratedFace.Face.Plane.ClosestPointTo(toleratedFace.HitPoint),
                toleratedFace.Normal);
        }

        /// <summary>
        /// Gets the parts inside the given bounding box that pass the given validator.
        /// </summary>
        /// <param name="boundingBox">The bounding box in which to select object(s).</param>
        /// <param name="partValidator">Check specific properties of model object, i.e. if the object is part and if the
        /// part has <see cref="bool"/> value true in fabrication cuts list.</param>
        /// <returns>list of model objects found by the given <see cref="AxisAlignedBox3"/>.</returns>
        public virtual List<Part> GetPartsByBoundingBox(AxisAlignedBox3 boundingBox, Func<Part, bool> partValidator)
        {
            var model = new Tekla.Structures.Model.Model();
            return model.GetObjectsByBoundingBoxInGlobalPlane(boundingBox, partValidator);
        }

        /// <summary>
        /// Creates a part according to cut face then insert it as cut part to given RebarSet.
        /// </summary>
        /// <remarks>The so-called "cut part" is essentially an antimaterial actually.</remarks>
        /// <param name="face">The cut face.</param>
        /// <param name="rebarSet">The RebarSet.</param>
        protected bool CreateAndInsertCutPart(Face3 face, Tekla.Structures.Model.RebarSet rebarSet)
        {
            if (face == null)
            {
                return false;
            }

            bool success = false;

            // The plate is placed with middle depth so the cut thickness given by the profile
            // extends equally to both sides of the cut face plane.
            ContourPlate part = new ContourPlate
            {
                Name = "CUTPART",
                Material = { MaterialString = "ANTIMATERIAL" },
                Class = "BlOpCl",
                Position = { Depth = Model.Position.DepthEnum.MIDDLE },
                Profile = { ProfileString = "200" }
            };

            foreach (Vector3 point in face.Points)
            {
                part.AddContourPoint(new ContourPoint(point.ToPoint(), null));
            }

            if (part.Insert())
            {
                BooleanPart boolPart = new BooleanPart
                {
                    Father = rebarSet,
                    OperativePart = part
                };

                // The temporary plate is deleted only after the boolean part is inserted; if
                // insertion fails the plate stays in the model and the method returns false. A
                // failed delete also returns false even though the boolean part exists.
                if (boolPart.Insert() && part.Delete())
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Method to calculate cross-section on <see cref="PourObject"/>.
        /// </summary>
        /// <param name="position">Query position.</param>
        /// <param name="normal">Normal vector at query position.</param>
        /// <param name="concreteObject">Object to intersect.</param>
        /// <param name="actual">Whether to intersect actual or analysis product.</param>
        /// <param name="plane"><see cref="Plane3"/> to intersect.</param>
        /// <returns>List of faces created on given plane.</returns>
        private IList<Face3> PlaneIntersectPour(Vector3 position, UnitVector3 normal, ModelObject concreteObject, bool actual, Plane3 plane)
        {
            IList<Face3> faces = new List<Face3>();

            Dictionary<Vector3, UnitVector3> positionNormals = new Dictionary<Vector3, UnitVector3>
            {
                { position, normal }
            };

            foreach (FacetedBrep polymesh in new PourBreakPreviewSelector().GetSinglePolygonPolymeshes(concreteObject, positionNormals, actual))
            {
                foreach (FacetedBrepFace polymeshFace in polymesh.Faces)
                {
                    List<Vector3> points = polymeshFace.Vertices.ToVector3List();
                    // Vertex order is reversed for both the outer loop and each hole, which flips
                    // the winding of every face taken from the polymesh.
                    points.Reverse();

                    List<Face3> holeFaces = new List<Face3>();
                    if (polymeshFace.HasHoles)
                    {
                        foreach (FacetedBrepFaceHole hole in polymeshFace.Holes)
                        {
                            List<Vector3> holePoints = hole.Vertices.ToVector3List();
                            holePoints.Reverse();
                            holeFaces.Add(new Face3(holePoints));
                        }
                    }

                    faces.Add(new Face3(points, holeFaces));
                }
            }

            // An empty result from the pour polymeshes is replaced by the part solid intersection
            // only when the actual product is requested; for analysis an empty list is returned.
            if (actual && faces.Count == 0)
            {
                // If pour broken we can not get analysis but actual.
                faces = (this.GetSolid(concreteObject) as Tekla.Structures.Model.Solid).GetIntersectionFaces(plane);
            }

            return faces;
        }

        /// <summary>
        /// Creates a new rebar set with the applied attributes and without leg faces.
        /// </summary>
        /// <returns>The created rebar set.</returns>
        public virtual Tekla.Structures.Model.RebarSet CloneCreationRebarSet()
        {
            Tekla.Structures.Model.RebarSet rebarSetStrip = new Tekla.Structures.Model.RebarSet();
            rebarSetStrip.GetAppliedAttributes();
            // Leg faces from the applied attributes are cleared so the new set starts without any
            // surfaces.
            rebarSetStrip.LegFaces.Clear();
            return rebarSetStrip;
        }

        public virtual void GetAppliedAttributes(BaseRebarModifier strip)
        {
            if (strip != null)
            {
                strip.GetAppliedAttributes();
            }
        }

        public virtual void CommitChanges(string command)
        {
            Model.Model model = new Model.Model();
            // The prefix marks the commit as a named command so the change is grouped under that
            // command name.
            model.CommitChanges("TsCommand:" + command);
        }
    }
}
