/*
 * An ArcGIS editor tool that inserts evenly spaced vertices into a line or polygon feature the
 * user clicks on the map. OnMouseDown finds the feature near the click and highlights it, then
 * asks for a maximum segment length. It densifies a copy of the shape and stores it inside one
 * workspace edit operation, together with any linked-layer changes made by the modify-geometry
 * event. m_pFeature holds the last selected feature between clicks, so the old highlight can be
 * repainted. A click that hits nothing clears the selection and all graphics.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.SystemUI;

using IXVOTEC.TELVOZO.SubSystemManager;
using IXVOTEC.TELVOZO.EditorFramework;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// Summary description for MapDensifyFeature.
    /// </summary>
    public class MapDensifyFeature : EditorCmdToolBase
    {

        /// <summary>
        /// Cursor handle returned by Cursor; it stays 0 until CreateMore loads the icon.
        /// </summary>
        private int m_MouseCursor = 0;
        /// <summary>
        /// Feature chosen by the previous click. Its envelope is added to the refresh area, it is
        /// passed as the old feature in OnEditedFeatureChanged, and a click on empty map sets it
        /// back to null.
        /// </summary>
        private IFeature m_pFeature = null;

        public MapDensifyFeature()
        {
            // Marks this tool as meant for polyline layers.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        #region 事件处理 ------------------------------------------------

        /// <summary>
        /// Backing delegate for the event below; OnMouseDown invokes it after densifying so
        /// listeners can change related geometry inside the same edit operation.
        /// </summary>
        private ModifyGeometryDele m_OnEditEntityModifyGeometry;
        public override event ModifyGeometryDele OnEditEntityModifyGeometry
        {
            add { m_OnEditEntityModifyGeometry += new ModifyGeometryDele(value); }
            remove { m_OnEditEntityModifyGeometry -= new ModifyGeometryDele(value); }
        }

        /// <summary>
        /// Backing delegate invoked with the newly selected feature and the previously selected
        /// one.
        /// </summary>
        private EditedFeatureChangedDele m_OnEditedFeatureChanged;
        public override event EditedFeatureChangedDele OnEditedFeatureChanged
        {
            add { m_OnEditedFeatureChanged += new EditedFeatureChangedDele(value); }
            remove { m_OnEditedFeatureChanged -= new EditedFeatureChangedDele(value); }
        }

        #endregion --------------------------------------------------------

        #region Overridden Class Methods

        /// <summary>
        /// Sets the usage hint on every registered help panel and loads the tool cursor.
        /// </summary>
        public override void CreateMore()
        {
            foreach (IEditorHelpUI curHelpUI in base.CurEditorBus.EditorHelpUIList)
            {
                curHelpUI.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后输入操作参数";
            }

            m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
        }
        #endregion

        public override int Cursor
        {
            get
            {
                return this.m_MouseCursor;
            }
        }

        #region 属性 -----------------------------------------
        public override Bitmap GetBitmap
        {
            get { return ResToolbarBmp.稠密化; }
        }
        /// <summary>
        /// Fixed position of this command among the editor commands.
        /// </summary>
        public override int CmdIndex
        {
            get { return 19; }
        }

        public override string Caption
        {
            get { return "等间距插点"; }
        }

        public override string ClassName
        {
            get { return "MapDensifyFeature"; }
        }
        public override bool IsFlowSeparator
        {
            get
            {
                return false;
            }
        }

        #endregion ------------------------------------------


        /// <summary>
        /// Handles one click: pick a feature, highlight it, check it can be edited, ask for the
        /// segment length, then densify and save.
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                // These two edit types block editing, so only a message is shown and nothing is
                // selected.
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    MessageBox.Show("当前编辑图层不允许修改图元!", "系统提示", MessageBoxButtons.OK);
                    break;
                default:
                    // Ignores the right button, which ArcObjects reports as 2.
                    if (button == 2)
                        return;

                    ////容差
                    double dTorr = m_pActiveView.Extent.Width / 200.0;

                    ////地图坐标点
                    IPoint pPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    // If a snap agent catches the point, its hit point replaces the raw click
                    // location.
                    GeometrySnapEventArgs pSnappingEventArgs = null;
                    if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnappingEventArgs))
                        pPoint = pSnappingEventArgs.HitPoint;

                    // Gives a missing Z a value of 0 and marks the point Z-aware, so it works with
                    // Z-enabled layers.
                    if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                    IZAware pZAware = pPoint as IZAware;
                    pZAware.ZAware = true;

                    IFeatureLayer pFeatureLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;

                    ////捕捉图元
                    IFeature pFeature = CommonUtil.FindFeatureByLayer(dTorr, m_pActiveView, pPoint, pFeatureLayer);

                    // A hit repaints both the old and the new selection; a miss falls through to
                    // the clearing branch.
                    if (pFeature != null)
                    {
                        IEnvelope pEnv = new EnvelopeClass();
                        // Adds the previous feature's extent so its old highlight is erased by the
                        // same partial refresh.
                        if (m_pFeature != null)
                            pEnv.Union(m_pFeature.Shape.Envelope);
                        m_pMap.ClearSelection();
                        CommonUtil.DrawVertex(m_pActiveView, pFeature.Shape);
                        m_pMap.SelectFeature(pFeatureLayer, pFeature);
                        pEnv.Union(pFeature.Shape.Envelope);

                        double dLayerExpandSize = CommonUtil.GetLayerRefreshExpandSize((IGeoFeatureLayer)pFeatureLayer, m_pMap);
                        double dVertexSize = CommonUtil.GetVertexMapSize(m_pMap);
                        // Grows the envelope by the larger of the two margins. For example, a
                        // layer margin of 5 and a vertex size of 2 widen it by 5, so symbols and
                        // vertex marks at the edge are also repainted.
                        if (dLayerExpandSize > dVertexSize)
                            pEnv.Expand(dLayerExpandSize, dLayerExpandSize, false);
                        else
                            pEnv.Expand(dVertexSize, dVertexSize, false);

                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, pEnv);

                        // Raised before m_pFeature is overwritten, so the previous feature still
                        // reaches listeners as the second argument.
                        if (m_OnEditedFeatureChanged != null) m_OnEditedFeatureChanged(pFeature, m_pFeature);

                        m_pFeature = pFeature;

                        // The feature stays selected and the event has already fired even when
                        // this check rejects it; only the densify step is skipped.
                        if (!m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature))
                        {
                            MessageBox.Show("此图元不能修改!", "系统提示", MessageBoxButtons.OK);
                            return;
                        }

                        ////计算长度
                        double dLength = 0;
                        frmParaInput frmPara;

                        // The shape's full length becomes the dialog's upper bound. Any other
                        // shape type gets a bound of 0, and the edit branches below then do
                        // nothing.
                        if (m_pFeature.ShapeCopy is IPolyline)
                        {
                            IPolyline pPlLine = m_pFeature.ShapeCopy as IPolyline;
                            dLength = pPlLine.Length;

                            frmPara = new frmParaInput(0, pPlLine.Length);
                        }
                        else if (m_pFeature.ShapeCopy is IPolygon)
                        {
                            IPolygon pPolygon = m_pFeature.ShapeCopy as IPolygon;

                            frmPara = new frmParaInput(0, pPolygon.Length);
                            dLength = pPolygon.Length;
                        }
                        else
                        {
                            frmPara = new frmParaInput(0, 0);
                        }

                        frmPara.Text = "等间距插点";
                        frmPara.LabelParmName.Text = "最大分段长度";
                        frmPara.LabelRange.Text = "(" + dLength.ToString("0.000") + ">输入值>0)";
                        frmPara.LabelRemark.Text = "在线图元上等距离插入结点";
                        // The input value is read before Dispose. Cancelling only disposes the
                        // form, and the shape is left unchanged.
                        if (frmPara.ShowDialog(m_pMapControl.Parent) == System.Windows.Forms.DialogResult.OK)
                        {
                            double dValue = frmPara.InputNum;
                            frmPara.Dispose();

                            try
                            {
                                #region 线---------------------------------------------------------
                                if (m_pFeature.ShapeCopy is IPolyline)
                                {
                                    // Densify runs on ShapeCopy, so the stored geometry stays as
                                    // it was until the new shape is assigned below.
                                    IPolyline pPlLine1 = m_pFeature.ShapeCopy as IPolyline;

                                    // Splits each segment so no piece is longer than dValue; with
                                    // the second argument 0, no curve deviation is allowed. For
                                    // example, a 10-unit line with dValue 3 is split into pieces
                                    // of at most 3 units.
                                    pPlLine1.Densify(dValue, 0);

                                    // Store, redraw and linked-layer edits all fall inside one
                                    // operation, so they are undone together.
                                    m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                                    m_pFeature.Shape = pPlLine1;
                                    m_pFeature.Store();
                                    CommonUtil.DrawVertex(m_pActiveView, pPlLine1);
                                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnv);// //重画保存的CAD图形

                                    ////调用关联图层图形修改方法
                                    if (m_OnEditEntityModifyGeometry != null)
                                    {
                                        // Lets related layers follow the new line geometry before
                                        // the operation is closed.
                                        m_OnEditEntityModifyGeometry(m_pFeature, pPlLine1);
                                    }

                                    m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                                }
                                    #endregion

                                #region 块---------------------------------------------------------
                                else if (m_pFeature.ShapeCopy is IPolygon)
                                {
                                    // Same steps as the line branch, applied to a polygon
                                    // boundary.
                                    IPolygon pPolygon1 = m_pFeature.ShapeCopy as IPolygon;

                                    pPolygon1.Densify(dValue, 0);

                                    m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                                    m_pFeature.Shape = pPolygon1;
                                    m_pFeature.Store();
                                    CommonUtil.DrawVertex(m_pActiveView, pPolygon1);
                                    m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, pEnv);

                                    ////调用关联图层图形修改方法
                                    if (m_OnEditEntityModifyGeometry != null)
                                    {
                                        m_OnEditEntityModifyGeometry(m_pFeature, pPolygon1);
                                    }

                                    m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                                }
                                    #endregion
                            }
                            catch (Exception ex)
                            {
                                // Any failure inside the try, including one in a listener, rolls
                                // back the open edit operation, then logs the error and tells the
                                // user.
                                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                                MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else frmPara.Dispose();
                    }
                    else
                    {
                        // A click on empty map forgets the feature, clears the selection and
                        // removes all graphics elements, refreshing the view after each step.
                        m_pFeature = null;
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, null);
                        m_pMap.ClearSelection();
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, null);
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                        m_pActiveView.GraphicsContainer.DeleteAllElements();
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                    }
                    break;
            }
        }

    }
}
