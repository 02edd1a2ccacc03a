/*
 * Copies one named set of applied attributes onto a Brep, reading them through an
 * object-properties proxy that the constructor creates once from the type name. GetProfile gives
 * only the profile string. ApplyValues fills the name, material, finish, class, assembly
 * numbering, position and start and end offsets, plus either part numbering or cast-unit fields,
 * chosen by the type name. BrepProperties.Select calls GetProfile and then ApplyValues on a Brep
 * that has no valid identifier yet.
 */
using System;
using Tekla.Structures.Model;
using Tekla.Structures.ObjectProperties.Contracts;

namespace QuavoVan.Common.Item
{
    /// <summary>
    ///  Instantiates a new instance of BrepAppliedAttributesProvider using @IAppliedAttributesObjectPropertiesFactory factory.
    /// </summary>
    /// <param name="factory">Applied attributes factory instance.</param>
    /// <param name="typeName">BRep type name.</param>
    public class BrepAppliedAttributesProvider : IBrepAppliedAttributesProvider
    {
        /// <summary>
        /// Created in the constructor and read on every later call; it is never replaced.
        /// </summary>
        private readonly IObjectPropertiesProxy provider;

        public BrepAppliedAttributesProvider(IAppliedAttributesObjectPropertiesFactory factory, string typeName)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            TypeName = typeName;
            // TypeName is already set, so a failed proxy creation still leaves the given name
            // stored until the exception ends construction.
            this.provider = factory.CreateAppliedAttributesObject(typeName);
            // A factory that returns null for this type name makes construction fail, so any
            // instance that exists has a non-null proxy.
            if (this.provider == null)
            {
                throw new ArgumentException(nameof(typeName));
            }
        }

        public string TypeName { get; }

        public Profile GetProfile()
        {
            // The value is read with "as", so a missing or non-string value gives a Profile whose
            // string is null instead of an exception.
            return new Profile { ProfileString = this.provider.GetProperty("proPROFILE") as string };
        }

        public void ApplyValues(Brep item)
        {
            // String attributes use "as" and become null when absent. The value-type attributes
            // below are unboxed with casts, which throw if the proxy returns null or a different
            // boxed type.
            item.Name = this.provider.GetProperty("proNAME") as string;
            item.Material = new Material { MaterialString = this.provider.GetProperty("proMATERIAL") as string };
            item.Finish = this.provider.GetProperty("proFinish") as string;
            // The class is stored as an int and written as its decimal text, so 3 becomes "3".
            item.Class = ((int)this.provider.GetProperty("proCLASS")).ToString();

            //steel section - we need to set an occurrence prefix
            if (TypeName.CompareTo("SteelItem") == 0)
            {
                // Only an exact "SteelItem" type name sets part numbering. Otherwise the Brep
                // keeps whatever part numbering it already had.
                item.PartNumber = new NumberingSeries(
                    this.provider.GetProperty("proSERIE") as string,
                    (int)this.provider.GetProperty("proSTARTNUMBER"));
            }
            else if (TypeName.CompareTo("ConcreteItem") == 0)
            {
                //concrete section - we need to set an occurrence prefix and pour phase
                item.CastUnitType = (Part.CastUnitTypeEnum)this.provider.GetProperty("proAssemblyType");
                // Only an exact "ConcreteItem" type name sets cast unit type and pour phase. A
                // type name matching neither branch sets no type-specific field.
                item.PourPhase = (int)this.provider.GetProperty("proPOUR_PHASE");
            }

            //assmebly identifiers
            item.AssemblyNumber = new NumberingSeries(
                this.provider.GetProperty("proASSEMBLYSERIE") as string,
                (int)this.provider.GetProperty("proASSEMBLYSTARTNUMBER"));

            // All six position values are replaced together. Each enum is unboxed straight from
            // the stored attribute value.
            item.Position = new Position
                {
                    Depth = (Position.DepthEnum)this.provider.GetProperty("proPOSITION_AT_DEPTH"),
                    DepthOffset = (double)this.provider.GetProperty("proPOSITION_AT_DEPTH_OFFSET"),
                    Plane = (Position.PlaneEnum)this.provider.GetProperty("proPOSITION_ON_PLANE"),
                    PlaneOffset = (double)this.provider.GetProperty("proPOSITION_ON_PLANE_OFFSET"),
                    Rotation = (Position.RotationEnum)this.provider.GetProperty("proROTATION"),
                    RotationOffset = (double)this.provider.GetProperty("proROTATION_OFFSET")
                };

            //preview offsets - since there is no SP, use applied attributes for previewing purposes
            item.StartPointOffset = new Offset { Dx = (double)this.provider.GetProperty("proDX1"), Dy = (double)this.provider.GetProperty("proDY1"), Dz = (double)this.provider.GetProperty("proDZ1") };
            // Both offsets are always overwritten, so offsets set on the Brep before this call are
            // lost.
            item.EndPointOffset = new Offset { Dx = (double)this.provider.GetProperty("proDX2"), Dy = (double)this.provider.GetProperty("proDY2"), Dz = (double)this.provider.GetProperty("proDZ2") };
        }
    }
}
