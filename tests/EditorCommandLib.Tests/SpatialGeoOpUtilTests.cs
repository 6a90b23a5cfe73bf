/*
 * Calls SpatialGeoOpUtil directly: GetAzimuth for north and each diagonal, and each GetPoint
 * overload returning null for two points that share X and Y but differ in Z. A warped GetPoint is
 * also checked; its new point is measured from the second point.
 */
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    /// <summary>SpatialGeoOpUtil's branches not reached by the property panel (PropertyPanelExtendTests).</summary>
    public class SpatialGeoOpUtilTests
    {
        /// <summary>
        /// Z is set after PutCoords, which takes only X and Y.
        /// </summary>
        private static IPoint Pt(double x, double y, double z = 0) { IPoint p = new PointClass(); p.PutCoords(x, y); p.Z = z; return p; }

        [Theory]
        [InlineData(0, 10, 0)]
        [InlineData(10, 10, 45)]
        [InlineData(10, -10, 135)]
        [InlineData(-10, -10, 225)]
        [InlineData(-10, 10, 315)]
        public void GetAzimuthIsDegreesClockwiseFromNorth(double dx, double dy, double expected)
        {
            // The Z values 5 and 9 leave the azimuth unchanged; for example, (10,−10) goes east
            // and south, giving 135.
            Assert.Equal(expected, SpatialGeoOpUtil.GetAzimuth(Pt(100, 100, 5), Pt(100 + dx, 100 + dy, 9)), 9);
        }

        [Fact]
        public void GetPointAlongALineNeedsTwoDistinctPoints()
        {
            // The points differ only in Z, and each overload returns null for them.
            Assert.Null(SpatialGeoOpUtil.GetPoint(Pt(1, 2), Pt(1, 2, 5), 10));
            Assert.Null(SpatialGeoOpUtil.GetPoint(Pt(1, 2), Pt(1, 2, 5), 30, 10));
            Assert.Null(SpatialGeoOpUtil.GetPoint(Pt(1, 2), Pt(1, 2, 5), 30, 10, true));
            // a south-going line turned 90° by the warp angle heads west
            IPoint p = SpatialGeoOpUtil.GetPoint(Pt(1, 2), Pt(1, -8), 90, 10, false);
            // The line goes south from (1,2) to (1,−8); 10 west of (1,−8) is (−9,−8).
            Assert.Equal(-9, p.X, 9);
            Assert.Equal(-8, p.Y, 9);
        }
    }
}
