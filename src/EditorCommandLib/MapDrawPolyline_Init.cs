/*
 * Sets up the polyline drawing tool: the constructor limits it to polyline layers, CreateMore
 * builds the right-click menu items whose handlers are in the Event file, and the overrides supply
 * the cursor, bitmap, caption, class name and toolbar order. The menu item fields are enabled and
 * disabled by OnMouseUp and DoMore. The sketch feedback and its vertex counter declared here are
 * started, extended and cleared by the mouse and key handlers.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.esriSystem;
using System.Drawing;
using IXVOTEC.TELVOZO.EditorFramework;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    public partial class MapDrawPolyline : EditorCmdToolBase
    {
        /// <summary>
        /// These items are created by CreateMore and are null before it runs. OnMouseUp and DoMore
        /// set their Enabled state.
        /// </summary>
        private System.Windows.Forms.ToolStripItem mnuAddNode = null;
        private System.Windows.Forms.ToolStripItem mnuDeleteNode = null;
        private System.Windows.Forms.ToolStripItem mnuBreakFeature = null;
        private System.Windows.Forms.ToolStripItem mnuDeleteFeature = null;
        private System.Windows.Forms.ToolStripItem mnuZoomToCurFeature = null;
        ///线绘制反馈
        private INewLineFeedback m_pPolylineFB;
        /// <summary>
        /// Index of the last vertex added to the sketch, counted from 0. Finishing or cancelling
        /// the sketch resets it to 0, so the next sketch's first vertex is reported as 0.
        /// </summary>
        private int m_PointIdx = 0;

        #region MapDrawPolyline_Init Member
        #region EditorCmdToolBase Member
        public MapDrawPolyline()
        {
            // The tool is registered for polyline feature layers only.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }
        /// <summary>
        /// Sets the help text for every registered help panel, then appends the tool's items to the
        /// shared context menu.
        /// </summary>
        public override void CreateMore()
        {
            foreach (IEditorHelpUI pEditorHelpUI in this.CurEditorBus.EditorHelpUIList)
            {
                pEditorHelpUI.OperateResultMsg = "操作提示:在地图上单击要修改的图元,选中后可对其进行拖拉操作,修改其位置和形状";
            }

            // A separator keeps these items apart from any items already in the menu.
            ToolStripSeparator nenuline = new ToolStripSeparator();
            m_RightButton.Items.Add(nenuline);
            mnuAddNode = new ToolStripButton("插入节点");
            mnuAddNode.Name = "mnuAddNode";
            mnuAddNode.Click += new EventHandler(mnuAddNode_Click);
            m_RightButton.Items.Add(mnuAddNode);
            mnuDeleteNode = new ToolStripButton("删除节点");
            mnuDeleteNode.Name = "mnuDeleteNode";
            mnuDeleteNode.Click += new EventHandler(mnuDeleteNode_Click);
            m_RightButton.Items.Add(mnuDeleteNode);
            mnuBreakFeature = new ToolStripButton("打断图元");
            mnuBreakFeature.Name = "mnuBreakFeature";
            mnuBreakFeature.Click += new EventHandler(mnuBreakFeature_Click);
            m_RightButton.Items.Add(mnuBreakFeature);
            mnuDeleteFeature = new ToolStripButton("删除图元");
            mnuDeleteFeature.Name = "mnuDeleteFeature";
            mnuDeleteFeature.Click += new EventHandler(mnuDeleteFeature_Click);
            m_RightButton.Items.Add(mnuDeleteFeature);
            ToolStripItem mnuZoomToCurFeatureItem = new ToolStripButton("缩放到当前图元");
            mnuZoomToCurFeatureItem.Name = "mnuZoomToCurFeature";
            mnuZoomToCurFeatureItem.Click += new EventHandler(mnuZoomToCurFeature_Click);
            m_RightButton.Items.Add(mnuZoomToCurFeatureItem);
            ToolStripItem mnuPreviewGeometry = new ToolStripButton("打印预览线图元");
            mnuPreviewGeometry.Name = "mnuPreviewGeometry";
            mnuPreviewGeometry.Click += new EventHandler(mnuPreviewGeometry_Click);
            m_RightButton.Items.Add(mnuPreviewGeometry);
            // The tool starts with the drawing cursor. OnMouseMove replaces it once hovering over
            // a feature.
            m_MouseCursor = ResIco.newico.Handle.ToInt32();
        }
        /// <summary>
        /// Returns whichever cursor handle the mouse handlers last set.
        /// </summary>
        public override int Cursor
        {
            get { return m_MouseCursor; }
        }
        /// <summary>
        /// 自定义按钮背景图
        /// </summary>
        public override System.Drawing.Bitmap GetBitmap
        {
            get { return ResToolbarBmp.绘制线; }
        }
        /// <summary>
        /// 自定义按钮标题
        /// </summary>
        public override string Caption
        {
            get { return "绘制线"; }
        }
        /// <summary>
        /// 自定义类名
        /// </summary>
        public override string ClassName
        {
            get { return "MapDrawPolyline"; }
        }
        /// <summary>
        /// 自定义按钮顺序
        /// </summary>
        public override int CmdIndex
        {
            // Position of this command among the toolbar's buttons.
            get { return 3; }
        }
        #region DoMore
        protected override void DoMore()
        {
            // The base setup runs first. After that, only Normal and LayerNull layers change the
            // menu, and any other edit type leaves the items as they were.
            base.DoMore();

            if (m_LayerCanBeEditedControl != null)
            {
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.Normal:
                    case IXVOTEC.TELVOZO.SubSystemManager.LayerEditType.LayerNull:
                        // These four items edit geometry, so they are disabled on layers that
                        // cannot be edited. Zoom and print preview stay available.
                        mnuAddNode.Enabled = false;
                        mnuDeleteNode.Enabled = false;
                        mnuBreakFeature.Enabled = false;
                        mnuDeleteFeature.Enabled = false;
                        break;
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
