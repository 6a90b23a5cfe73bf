/*
 * MapDrawArcFCPointDis stores an arc from a start click and a centre click, taking the mouse's
 * distance from the start as the arc's length; a double-click ends it.
 */
using System;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawArcFCPointDisTests : EditorTestBase
    {
        [Fact]
        public void StartCentreAndMovedLengthStoreQuarterArc()
        {
            Use<MapDrawArcFCPointDis>();
            Click(600, 500);                     // start
            Click(500, 500);                     // centre
            double len = Math.PI * 100 / 2;      // the distance start -> mouse is the arc length
            // Radius 100 (from start 600 to centre 500), and π·100/2 ≈ 157.1 is a quarter of the
            // circumference, so the arc turns 90°.
            Move(600, 500 + len);
            DblClick(600, 500 + len);

            var lines = Features(Host.LineLayer);
            Assert.Single(lines);
            var v = Vertices(lines[0]);
            Near(600, 500, v[0]);
            Near(500, 600, v[v.Length - 1]);     // a quarter turn counter-clockwise
            // Every vertex lies on the radius of 100, within 2 units.
            Assert.All(v, p => Assert.InRange(MapDrawCircleTests.Dist(p, 500, 500), 98, 102));
        }
    }
}
