/*
 * Picks one feature of a layer near a point. Features are first found through an envelope that is
 * the point grown by the tolerance, then kept only if their exact distance to the point is within
 * tolerance. No match gives null and a single match is returned at once. Several matches open a
 * modal list labelled by OID, which returns the chosen feature, or null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace IXVOTEC.TELVOZO.EditorFramework
{
    /// <summary>
    /// 图元选择:容差范围内有多个图元时列出供用户选取
    /// </summary>
    public class frmFeatureSelection : Form
    {
        private System.Windows.Forms.Button CmdCancel;
        private System.Windows.Forms.Button CmdOK;
        private System.Windows.Forms.ListBox LstFeature;

        private void InitializeComponent()
        {
            this.CmdCancel = new System.Windows.Forms.Button();
            this.CmdOK = new System.Windows.Forms.Button();
            this.LstFeature = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.CmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CmdCancel.Location = new System.Drawing.Point(103, 109);
            this.CmdCancel.Size = new System.Drawing.Size(58, 22);
            this.CmdCancel.Text = "取消";
            this.CmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CmdOK.Location = new System.Drawing.Point(37, 109);
            this.CmdOK.Size = new System.Drawing.Size(58, 22);
            this.CmdOK.Text = "确定";
            this.LstFeature.ItemHeight = 12;
            this.LstFeature.Location = new System.Drawing.Point(1, 3);
            this.LstFeature.Size = new System.Drawing.Size(166, 100);
            this.ClientSize = new System.Drawing.Size(170, 140);
            this.ControlBox = false;
            this.Controls.Add(this.CmdCancel);
            this.Controls.Add(this.CmdOK);
            this.Controls.Add(this.LstFeature);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "选择图元";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rows are added in the same order as pFeatures, so SelectedIndex maps straight back to
        /// the list; the first row is preselected.
        /// </summary>
        private frmFeatureSelection(List<IFeature> pFeatures)
        {
            InitializeComponent();
            foreach (IFeature pFeature in pFeatures)
                LstFeature.Items.Add("图元 " + pFeature.OID);
            LstFeature.SelectedIndex = 0;
        }

        /// <summary>
        /// 选取图层中距离点在容差内的图元
        /// </summary>
        public static IFeature SelectFeature(IFeatureLayer pFeatureLayer, IPoint pPoint, double dblTolerance, IActiveView pActiveView)
        {
            if (pFeatureLayer == null || pPoint == null) return null;
            IEnvelope pEnvelope = pPoint.Envelope;
            // The box is the point grown by the tolerance on each side; for example, point (10,10)
            // with tolerance 2 gives X and Y from 8 to 12.
            pEnvelope.Expand(dblTolerance, dblTolerance, false);
            ISpatialFilter pFilter = new SpatialFilterClass();
            pFilter.Geometry = pEnvelope;
            pFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            List<IFeature> pFeatures = new List<IFeature>();
            IFeatureCursor pCursor = pFeatureLayer.FeatureClass.Search(pFilter, false);
            for (IFeature pFeature = pCursor.NextFeature(); pFeature != null; pFeature = pCursor.NextFeature())
            {
                // The box search also hits features that only touch its corners, up to about 1.41
                // times the tolerance away; the exact distance check drops those.
                if (((IProximityOperator)pFeature.Shape).ReturnDistance(pPoint) <= dblTolerance)
                    pFeatures.Add(pFeature);
            }
            ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pCursor);
            // The dialog opens only when two or more features qualify.
            if (pFeatures.Count <= 1) return pFeatures.Count == 0 ? null : pFeatures[0];
            using (frmFeatureSelection frm = new frmFeatureSelection(pFeatures))
            {
                if (frm.ShowDialog() != DialogResult.OK) return null;
                return pFeatures[frm.LstFeature.SelectedIndex];
            }
        }
    }
}
