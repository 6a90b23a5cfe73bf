/*
 * Drives MapDensifyFeature: a click on a line opens a modal dialog that asks for a maximum segment
 * length. A valid value rewrites the stored line with evenly spaced vertices. A value out of range
 * brings up a warning above the dialog, which stays open until cancelled and leaves the line
 * untouched.
 */
using System.Linq;
using System.Windows.Forms;
using IXVOTEC.TELVOZO.EditorCommandLib;
using Xunit;

namespace EditorCommandLib.Tests
{
    public class MapDensifyFeatureTests : EditorTestBase
    {
        /// <summary>
        /// Fills the control named TxtInput anywhere in the dialog's control tree; Single throws
        /// unless exactly one control has that name.
        /// </summary>
        private static void Type(Form dlg, string text)
        {
            All(dlg).Single(c => c.Name == "TxtInput").Text = text;
        }

        [Fact]
        public void ClickLineAndEnterMaxSegmentLengthInsertsEvenlySpacedVertices()
        {
            AddFeature(Host.LineLayer, 100, 100, 500, 100);
            Use<MapDensifyFeature>();
            // The dialog is modal, so its answer is armed before the click that opens it.
            Answer(dlg => { Type(dlg, "100"); Press(dlg, "确定"); });

            Click(250, 100);

            var v = Vertices(Features(Host.LineLayer).Single());
            // A length of 400 split into segments of at most 100 gives 4 equal segments, so there
            // are vertices every 100 from 100 to 500.
            Assert.Equal(new[] { 100.0, 200, 300, 400, 500 }, v.Select(p => p.X));
            Assert.All(v, p => Assert.Equal(100, p.Y));
        }

        [Fact]
        public void ValueOutOfRangeIsRefusedAndTheDialogStaysOpenUntilCancelled()
        {
            AddFeature(Host.LineLayer, 100, 100, 500, 100);   // length 400: range (0, 400)
            Use<MapDensifyFeature>();
            bool warned = false, stillOpen = false;
            Form shown = null;
            Answer(dlg =>
            {
                shown = dlg;
                // 400 equals the line's length and lies outside the open range.
                Type(dlg, "400");
                // the warning opens above the dialog: answer the newest modal form
                var timer = new Timer { Interval = 50 };
                // Pressing the dialog's button blocks inside the warning's modal loop, so this
                // second timer must already be running to answer it.
                timer.Tick += (s, e) =>
                {
                    // The dialog and the host are excluded, and LastOrDefault takes the newest
                    // modal form, which is the warning.
                    Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != dlg && f != Host && f.Visible && f.Modal);
                    if (box == null) return;
                    timer.Stop();
                    warned = true;
                    Press(box, "OK");
                };
                timer.Start();
                Press(dlg, "确定");
                // Read after the warning is closed: the dialog is still shown and has no result,
                // so the bad value was refused.
                stillOpen = dlg.Visible && dlg.DialogResult == DialogResult.None;
                // The timer is disposed before cancelling so that it cannot catch another form.
                timer.Dispose();
                Press(dlg, "取消");
            });

            Click(250, 100);

            Assert.True(warned);
            Assert.True(stillOpen);
            // Cancelling closes and disposes the dialog.
            Assert.True(shown.IsDisposed);
            Assert.Equal(2, Vertices(Features(Host.LineLayer).Single()).Length);
        }
    }
}
