// Stand-in for the host program's catalogs API: the material catalog as an in-memory list, written from the calls in src/.
using System.Collections.Generic;

namespace Tekla.Structures.Catalogs
{
    public partial class CatalogHandler
    {
        /// <summary>The material catalog.</summary>
        public static List<MaterialItem> Materials { get; } = new List<MaterialItem>();

        public MaterialItemEnumerator GetMaterialItems() => new MaterialItemEnumerator(new List<MaterialItem>(Materials));
    }

    public partial class MaterialItem
    {
        public enum MaterialItemTypeEnum { MATERIAL_STEEL, MATERIAL_CONCRETE }

        public MaterialItem(string materialName, MaterialItemTypeEnum type) { MaterialName = materialName; Type = type; }

        public string MaterialName { get; set; }
        public MaterialItemTypeEnum Type { get; set; }
    }

    public partial class MaterialItemEnumerator
    {
        private readonly IList<MaterialItem> items;
        private int index = -1;

        internal MaterialItemEnumerator(IList<MaterialItem> items) { this.items = items; }

        public MaterialItem Current => items[index];

        public bool MoveNext() => ++index < items.Count;
    }
}
