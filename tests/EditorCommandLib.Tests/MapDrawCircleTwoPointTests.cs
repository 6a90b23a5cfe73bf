/*
 * MapDrawCircleTwoPoint takes a click and a double-clicked point as the ends of a diameter and
 * stores the circle as a closed line; Escape drops the preview that follows the mouse.
 */
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDrawCircleTwoPointTests : EditorTestBase
    {
        [Fact]
        public void ClickMoveDoubleClickStoresCircleOnDiameter()
        {
            Use<MapDrawCircleTwoPoint>();
            Click(300, 300);                     // Esc takes the preview away
            Move(400, 400);
            Key(System.Windows.Forms.Keys.Escape);
            // No feedback is left drawing after Escape.
            Assert.Empty(Feedbacks());

            Click(400, 500);
            Move(600, 500);
            // The ends (400,500) and (600,500) give centre (500,500) and radius 100.
            DblClick(600, 500);

            var lines = Features(Host.LineLayer);
            Assert.Single(lines);
            var v = Vertices(lines[0]);
            Assert.True(v.Length > 100);
            Near(v[0].X, v[0].Y, v[v.Length - 1]);
            // centre at the middle of the two points, radius half their distance
            Assert.All(v, p => Assert.InRange(MapDrawCircleTests.Dist(p, 500, 500), 98, 102));
        }
    }
}
