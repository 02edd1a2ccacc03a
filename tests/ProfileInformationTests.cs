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

        [Fact]
        public void ParsesRectangularName()
        {
            var info = new ProfileInformation("300*200", Global);
            Assert.True(info.IsValid);
            Assert.Equal(300, info.OriginalHeight);
            Assert.Equal(200, info.OriginalWidth);
        }
    }
}
