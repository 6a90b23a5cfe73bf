/*
 * Checks the trim tool: a click on the cutting line, then on the part of a crossing line that
 * should go, and a Yes confirmation. The crossing line keeps only the part on the other side of
 * the cut, and the result is stored. A second trim with the same tool must cut at its own
 * crossing, (300,300), and not at the first one.
 */
using System.Linq;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapTrimTests : EditorTestBase
    {
        [Fact]
        public void ClickCuttingLineThenThePartBeyondItCutsThatPartOff()
        {
            AddFeature(Host.LineLayer, 500, 100, 500, 900);            // cutting line
            var line = AddFeature(Host.LineLayer, 100, 500, 900, 500);  // crossing line
            Use<MapTrim>();
            Answer(confirm => Press(confirm, "Yes"));

            Click(500, 200);
            Click(800, 501);   // the part right of x=500

            var v = Vertices(Features(Host.LineLayer).Single(f => f.OID == line.OID));
            // Two vertices remain, and the kept part ends at the crossing (500,500).
            Assert.Equal(2, v.Length);
            Near(100, 500, v[0]);
            Near(500, 500, v[1]);
            IPoint cut = new PointClass();
            cut.PutCoords(800, 500);
            Assert.Null(CommonUtil.FindFeatureByLayer(1, Host.MapControl.ActiveView, cut, Host.LineLayer));   // stored

            // a second trim with the tool cuts at its own crossing, not the first one's
            AddFeature(Host.LineLayer, 300, 100, 300, 400);
            var second = AddFeature(Host.LineLayer, 100, 300, 900, 300);
            Answer(confirm => Press(confirm, "Yes"));
            Click(300, 200);
            // (800,301) is just above y=300, on the part of the second line right of x=300.
            Click(800, 301);
            v = Vertices(Features(Host.LineLayer).Single(f => f.OID == second.OID));
            Assert.Equal(2, v.Length);
            Near(300, 300, v[1]);
        }
    }
}
