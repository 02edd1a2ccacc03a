/*
 * Checks ContourPlateModifier, which turns a drag of one face of a contour plate's solid into a
 * change of the plate. Dragging the top or bottom face rewrites the PL thickness in the profile
 * string and shifts the contour plane according to the depth, while dragging a side face moves its
 * contour edge. Each test builds a 1000 by 500 plate at z 0 with Plate and gives the modifier the
 * matching faces from Faces. It then calls TranslateFace once and reads back the profile and the
 * contour. TranslateFace returns false when it changes nothing, and the constructor refuses a
 * profile whose thickness it cannot read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavoVan.Common.PlateModification;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace QuavoVan.Common.Tests
{
    public class ContourPlateModifierTests
    {
        /// <summary>
        /// The points run counter-clockwise from the origin, so the last edge runs from (0, 500)
        /// back to (0, 0).
        /// </summary>
        private static ContourPlate Plate(string profile, Position.DepthEnum depth)
        {
            var plate = new ContourPlate();
            foreach (var (x, y) in new[] { (0.0, 0.0), (1000.0, 0.0), (1000.0, 500.0), (0.0, 500.0) })
            {
                plate.AddContourPoint(new ContourPoint(new Point(x, y, 0), null));
            }
            plate.Profile.ProfileString = profile;
            plate.Position.Depth = depth;
            return plate;
        }

        /// <summary>The 20 thick plate's solid faces (z -10 to 10): top, bottom, then one side face per contour edge.</summary>
        private static List<Face3> Faces(ContourPlate plate)
        {
            var contour = plate.Contour.ContourPoints.ToVector3List();
            var bottom = contour.Select(p => new Vector3(p.X, p.Y, -10)).ToList();
            var top = contour.Select(p => new Vector3(p.X, p.Y, 10)).ToList();
            // The bottom points are reversed so they wind the other way from the top, giving the
            // top a +Z normal and the bottom a -Z normal; tests pick them as faces[0] and
            // faces[1].
            var faces = new List<Face3> { new Face3(top), new Face3(Enumerable.Reverse(bottom).ToList()) };
            for (var i = 0; i < contour.Count; i++)
            {
                // j wraps to 0 on the last edge, so the side faces close the loop and the fourth
                // one joins (0, 500) to (0, 0).
                var j = (i + 1) % contour.Count;
                faces.Add(new Face3(new List<Vector3> { bottom[i], bottom[j], top[j], top[i] }));
            }
            return faces;
        }

        /// <summary>
        /// Distinct Z values of the contour; a single value means the whole contour still lies in
        /// one plane after the change.
        /// </summary>
        private static double[] Zs(ContourPlate plate) => plate.Contour.ContourPoints.ToVector3List().Select(p => p.Z).Distinct().ToArray();

        /// <summary>
        /// Faces always spans z -10 to 10 with the contour at 0, whatever the depth. A top move
        /// changes the thickness by +move and a bottom move by -move, so MIDDLE with the bottom
        /// raised 5 gives PL15 and the contour moves half of that, to 2.5. FRONT carries the
        /// contour with the bottom face only (bottom -10 gives -10, top +10 leaves 0), and BEHIND
        /// with the top face only (top +10 gives 10, bottom -10 leaves 0).
        /// </summary>
        [Theory]
        [InlineData(Position.DepthEnum.MIDDLE, true, 10.0, "PL30", 5.0)]
        [InlineData(Position.DepthEnum.BEHIND, true, 10.0, "PL30", 10.0)]
        [InlineData(Position.DepthEnum.FRONT, true, 10.0, "PL30", 0.0)]
        [InlineData(Position.DepthEnum.FRONT, false, -10.0, "PL30", -10.0)]
        [InlineData(Position.DepthEnum.BEHIND, false, -10.0, "PL30", 0.0)]
        [InlineData(Position.DepthEnum.MIDDLE, false, 5.0, "PL15", 2.5)]
        public void TopOrBottomFaceDragChangesTheThicknessAndTheDepthDecidesWhereTheContourGoes(Position.DepthEnum depth, bool top, double move, string profile, double contourZ)
        {
            var plate = Plate("PL20", depth);
            var faces = Faces(plate);

            Assert.True(new ContourPlateModifier(plate, faces).TranslateFace(faces[top ? 0 : 1], new Vector3(0, 0, move), depth));

            Assert.Equal(profile, plate.Profile.ProfileString);
            Assert.Equal(new[] { contourZ }, Zs(plate));
        }

        [Fact]
        public void SideFaceDragMovesItsEdgeAlongTheNeighbouringEdges()
        {
            // The edge from the last point back to the first wraps around; an oblique move keeps the neighbouring edges' direction.
            const double dy = 50.0;
            var plate = Plate("PL20", Position.DepthEnum.MIDDLE);
            var faces = Faces(plate);
            // The only face whose normal points towards -X is the side on the wrapping edge at x
            // 0.
            var side = faces.Single(f => f.Normal.X < -0.5);

            Assert.True(new ContourPlateModifier(plate, faces).TranslateFace(side, new Vector3(-100, dy, 0), plate.Position.Depth));

            var points = plate.Contour.ContourPoints.ToVector3List();
            // Only the X part of the move shows: the neighbouring edges run along X, so both ends
            // slide along them to x -100 and keep y 0 and 500, while the 50 in y lies along the
            // dragged edge itself.
            Assert.Equal(new Vector3(-100, 0, 0), points[0]);
            Assert.Equal(new Vector3(1000, 0, 0), points[1]);
            Assert.Equal(new Vector3(1000, 500, 0), points[2]);
            Assert.Equal(new Vector3(-100, 500, 0), points[3]);
            // A side drag leaves the thickness alone.
            Assert.Equal("PL20", plate.Profile.ProfileString);
        }

        [Fact]
        public void ZeroMoveOrUnmatchedFaceLeavesThePlateAsItWas()
        {
            var plate = Plate("PL20", Position.DepthEnum.MIDDLE);
            var faces = Faces(plate);
            var modifier = new ContourPlateModifier(plate, faces);
            // A face at x 5000, away from every face of the plate, so the modifier finds no match
            // for it.
            var elsewhere = new Face3(new List<Vector3> { new Vector3(5000, 0, -10), new Vector3(5000, 100, -10), new Vector3(5000, 100, 10), new Vector3(5000, 0, 10) });

            Assert.False(modifier.TranslateFace(faces[0], Vector3.Zero, plate.Position.Depth));
            Assert.False(modifier.TranslateFace(elsewhere, new Vector3(100, 0, 0), plate.Position.Depth));
            Assert.Equal("PL20", plate.Profile.ProfileString);
            Assert.Equal(new Vector3(1000, 500, 0), plate.Contour.ContourPoints.ToVector3List()[2]);
        }

        /// <summary>
        /// 'PL2O' ends in the letter O rather than a zero, and 'PLATE' has no digits, so neither
        /// yields a thickness.
        /// </summary>
        [Theory]
        [InlineData("PL2O")]
        [InlineData("PLATE")]
        public void ProfileWhoseThicknessCannotBeParsedIsRefused(string profile)
        {
            var plate = Plate(profile, Position.DepthEnum.MIDDLE);
            Assert.Throws<ArgumentException>(() => new ContourPlateModifier(plate, Faces(plate)));
        }
    }
}
