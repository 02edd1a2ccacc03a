// Stand-in for the host program's model API: the numbering and casting attributes of parts, written from the calls in src/.
namespace Tekla.Structures.Model
{
    public partial class NumberingSeries
    {
        public NumberingSeries() { }
        public NumberingSeries(string prefix, int startNumber) { Prefix = prefix; StartNumber = startNumber; }

        public string Prefix { get; set; } = string.Empty;
        public int StartNumber { get; set; }
    }

    public abstract partial class Part
    {
        public enum CastUnitTypeEnum { PRECAST, CAST_IN_PLACE }

        public string Finish { get; set; } = string.Empty;
        public NumberingSeries PartNumber { get; set; } = new NumberingSeries();
        public NumberingSeries AssemblyNumber { get; set; } = new NumberingSeries();
        public CastUnitTypeEnum CastUnitType { get; set; }
        public int PourPhase { get; set; }
    }
}
