/*
 * Exercises ProfileInformation with xUnit. It checks that a profile name is parsed into a prefix,
 * a separator, sizes and roundness, and that names it cannot parse are rejected. It also checks
 * the new names built after a handle drag, after incremental size changes and after setting one
 * size on a round profile. Every case uses the global axes, with Y passed as the height direction
 * and Z as the width direction.
 */
using QuavoVan.Common.ProfileEditing;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class ProfileInformationTests
    {
        private static readonly CoordinateSystem3 Global =
            new CoordinateSystem3(Vector3.Zero, UnitVector3.UnitX, UnitVector3.UnitY, UnitVector3.UnitZ);

        /// <summary>
        /// Round names copy their one size into both height and width, and a number after the
        /// separator is the wall thickness: CHS150X5 gives 150, 150 and 5.
        /// </summary>
        [Theory]
        [InlineData("300*200", "", "*", 300, 200, 0, false)]
        [InlineData("300X200", "", "X", 300, 200, 0, false)]
        [InlineData("PL20*300", "PL", "*", 20, 300, 0, false)]
        [InlineData("D150", "D", "", 150, 150, 0, true)]
        [InlineData("ROD40", "ROD", "", 40, 40, 0, true)]
        [InlineData("CHS150X5", "CHS", "X", 150, 150, 5, true)]
        public void ParsesPrefixSizesAndRoundness(string name, string prefix, string separator, double height, double width, double thickness, bool circular)
        {
            var info = new ProfileInformation(name, Global);

            Assert.True(info.IsValid);
            Assert.Equal(prefix, info.Prefix);
            Assert.Equal(separator, info.Separator);
            Assert.Equal(height, info.OriginalHeight);
            Assert.Equal(width, info.OriginalWidth);
            Assert.Equal(thickness, info.OriginalThickness);
            Assert.Equal(circular, info.IsCircular);
        }

        /// <summary>
        /// A name with no number, three numbers or a trailing separator must be invalid, with both
        /// sizes left at zero.
        /// </summary>
        [Theory]
        [InlineData("HEA")]
        [InlineData("10*20*30")]
        [InlineData("10*")]
        public void NameThatCannotBeParsedIsInvalid(string name)
        {
            var info = new ProfileInformation(name, Global);

            Assert.False(info.IsValid);
            Assert.Equal(0, info.OriginalHeight);
            Assert.Equal(0, info.OriginalWidth);
        }

        /// <summary>
        /// The handle picks the signs of the height and width changes: 0 gives (+,-), 1 gives
        /// (+,+), 2 gives (-,+) and 3 gives (-,-). With handle 1, a dy of -300 or -400 would take
        /// the height of 300 to zero or below, so that change comes back as 0 while the width still
        /// grows by 5.
        /// </summary>
        [Theory]
        [InlineData(3, 10.0, 5.0, "290.00*195.00", -10.0, -5.0)]
        [InlineData(2, 10.0, 5.0, "290.00*205.00", -10.0, 5.0)]
        [InlineData(1, 10.0, 5.0, "310.00*205.00", 10.0, 5.0)]
        [InlineData(0, 10.0, 5.0, "310.00*195.00", 10.0, -5.0)]
        [InlineData(1, -400.0, 5.0, "300.00*205.00", 0.0, 5.0)]
        [InlineData(1, -300.0, 5.0, "300.00*205.00", 0.0, 5.0)]
        public void DragBuildsTheNewNameWithTheHandlesSigns(int handle, double dy, double dz, string expected, double expectedHeight, double expectedWidth)
        {
            var info = new ProfileInformation("300*200", Global);

            var name = info.GetNewProfile(Vector3.Zero, new Vector3(0, dy, dz), handle, UnitVector3.UnitY, UnitVector3.UnitZ, out var height, out var width);

            Assert.Equal(expected, name);
            Assert.Equal(expectedHeight, height);
            Assert.Equal(expectedWidth, width);
        }

        [Fact]
        public void IncrementalChangesAccumulateAndIgnoreANegativeResult()
        {
            var info = new ProfileInformation("PL20*300", Global);

            // Changes add to the running sizes: 20+10 gives 30 and 300+20 gives 320.
            Assert.Equal("PL30.00*320.00", info.GetNewProfile(10, 20));
            // A change of -50 would take the thickness from 30 to -20, so only the width step
            // applies: 320+10 gives 330.
            Assert.Equal("PL30.00*330.00", info.GetNewProfile(-50, 10));
        }

        [Theory]
        [InlineData("D150", "D200.00")]
        [InlineData("CHS150X5", "CHS200.00X5.00")]
        public void RoundNameKeepsItsPrefixAndWallThickness(string name, string expected)
        {
            var info = new ProfileInformation(name, Global);

            // Setting 200 replaces the diameter but keeps the prefix and the wall thickness.
            Assert.Equal(expected, info.GetNewProfile(200));
            Assert.Equal(200, info.NewWidth);
            // A negative size is ignored, so the previous name comes back unchanged.
            Assert.Equal(expected, info.GetNewProfile(-5));
        }
    }
}
