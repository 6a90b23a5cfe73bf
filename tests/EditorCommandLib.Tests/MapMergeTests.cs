/*
 * Checks the merge tool: two clicks pick two lines, and when the lines meet at their ends, a list
 * dialog chooses whose attributes the result keeps and a Yes/No box confirms, leaving one feature.
 * Picking the same line twice, or a line whose nearest end is too far away, shows a message and
 * changes nothing. Line writes distinct NAME and CODE values so that the result shows which line's
 * attributes were kept.
 */
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapMergeTests : EditorTestBase
    {
        /// <summary>
        /// Stores the values before the tool runs, so the tool reads them from the feature.
        /// </summary>
        private static IFeature Line(IFeature f, string name, int code)
        {
            f.set_Value(f.Fields.FindField("NAME"), name);
            f.set_Value(f.Fields.FindField("CODE"), code);
            f.Store();
            return f;
        }

        [Fact]
        public void TwoLinesMeetingAtTheirEndsBecomeOneWithThePickedAttributes()
        {
            Line(AddFeature(Host.LineLayer, 100, 100, 300, 100), "A", 1);
            Line(AddFeature(Host.LineLayer, 300, 300, 300, 100), "B", 2);   // To ends meet
            Use<MapMerge>();
            // The confirm answer is set up inside the pick handler, after the list dialog has been
            // answered.
            Answer(pick =>
            {
                All(pick).OfType<ListBox>().Single().SelectedIndex = 1;   // 巷道B属性信息
                Press(pick, "确定");
                Answer(confirm => Press(confirm, "Yes"));
            });

            Click(200, 100);
            Click(300, 200);

            // B runs (300,300)→(300,100); it is joined at the shared point (300,100), so the
            // merged line runs 100,100 → 300,100 → 300,300.
            IFeature merged = Features(Host.LineLayer).Single();
            Assert.Equal(new[] { 100.0, 100, 300, 100, 300, 300 }, Vertices(merged).SelectMany(p => new[] { p.X, p.Y }));
            Assert.Equal("B", merged.get_Value(merged.Fields.FindField("NAME")));
            Assert.Equal(2, merged.get_Value(merged.Fields.FindField("CODE")));
        }

        [Theory]
        [InlineData(200, 100)]   // the same line again
        [InlineData(600, 200)]   // a line whose nearest end is 300 away
        public void SameLineTwiceOrLinesTooFarApartShowAMessageAndChangeNothing(double x2, double y2)
        {
            Line(AddFeature(Host.LineLayer, 100, 100, 300, 100), "A", 1);
            Line(AddFeature(Host.LineLayer, 600, 100, 600, 300), "B", 2);
            Use<MapMerge>();
            bool shown = false;
            Answer(box => { shown = true; Press(box, "OK"); });

            Click(200, 100);
            Click(x2, y2);

            Assert.True(shown);
            var lines = Features(Host.LineLayer);
            // Both lines keep their names, in order, and their two vertices.
            Assert.Equal(new[] { "A", "B" }, lines.Select(f => (string)f.get_Value(f.Fields.FindField("NAME"))));
            Assert.All(lines, f => Assert.Equal(2, Vertices(f).Length));
        }
    }
}
