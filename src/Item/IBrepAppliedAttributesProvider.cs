/*
 * Contract for supplying a profile and applying values to a Brep model object.
 */
using Tekla.Structures.Model;

namespace QuavoVan.Common.Item
{
    public interface IBrepAppliedAttributesProvider
    {
        Profile GetProfile();

        void ApplyValues(Tekla.Structures.Model.Brep item);
    }
}
