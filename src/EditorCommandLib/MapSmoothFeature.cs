/*
 * Smooths a clicked line or polygon feature of the edited layer and writes the smoothed shape
 * back. A left click looks for a feature near the click within one two-hundredth of the view width
 * and selects it. It then reports the change of edited feature and, if that feature may be edited,
 * asks for a smoothing value in a dialog. The value is applied to a copy of the shape, which is
 * stored inside one workspace edit operation, followed by a partial refresh and
 * OnEditEntityModifyGeometry. m_pFeature carries the last picked feature between clicks so the
 * change event can report the previous one, and clicking empty space clears it along with the
 * selection.
 */
using System;
using System.Windows.Forms;
//--------------------ESRI--------------------
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.SystemUI;

using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 功能:图元平滑，并回调图元更改
    /// 时间:2012年10月29日
    /// 边界注意事项:无
    /// 模型特殊注意事项:无
    /// 备注:无
    /// </summary>
    public class MapSmoothFeature : EditorCmdToolBase
    {
        #region 自定义变量
        /// <summary>
        /// Cursor handle set in CreateMore. Cursor returns 0 until then.
        /// </summary>
        int m_MouseCursor;
        /// <summary>
        /// The feature picked by the last successful click. It is passed as the old feature when
        /// the next pick raises OnEditedFeatureChanged.
        /// </summary>
        IFeature m_pFeature;
        #endregion


        public override event ModifyGeometryDele OnEditEntityModifyGeometry;
        public override event EditedFeatureChangedDele OnEditedFeatureChanged;

        #region 构造函数或析构函数
        //构造函数
        public MapSmoothFeature()
        {
            // Declares polyline layers as supported, though OnMouseDown smooths polygon shapes as
            // well.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;//初始化支持线图层
        }
        #endregion

        /// <summary>
        ///平滑工具初始化 
        /// </summary>
        public override void CreateMore()
        {
            // All help panels show the same pick-then-input instruction.
            foreach (IEditorHelpUI help in CurEditorBus.EditorHelpUIList)
            {
                help.OperateResultMsg = "操作提示:在矿图上单击要修改的图元,选中后输入操作参数";
            }
            //获取鼠标指针形状
            m_MouseCursor = ResIco.wsnormal.Handle.ToInt32();
        }

        #region 公开属性
        public override int Cursor
        {
            get
            {
                return m_MouseCursor;
            }
        }

        public override System.Drawing.Bitmap GetBitmap
        {
            get
            {
                return ResToolbarBmp.平滑;
            }
        }

        public override int CmdIndex
        {
            get
            {
                return 17;
            }
        }
       
        public override string Caption
        {
            get
            {
                return "平滑";
            }
        }

        public override string ClassName
        {
            get
            {
                return "MapSmoothFeature";
            }
        }
       
        public override bool IsFlowSeparator
        {
            get
            {
                return false;
            }
        }


        #endregion
        /// <summary>
        /// 左键:选中图元并输入平滑参数 右键:无操作
        /// </summary>
        /// <param name="button"></param>
        /// <param name="shift"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            //根据图层编辑类型进行不同操作
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                // Normal and LayerNull layers cannot be modified, so only a warning is shown.
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0) m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";
                    MessageBox.Show("当前图层不能修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case LayerEditType.LayerEditable:
                default:
                    // The right button (value 2) does nothing.
                    if (button == 2) break;
                    //计算容差
                    double tol = m_pActiveView.Extent.Width / 200;
                    //获取当前点击位置
                    IPoint pMapPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                    IFeatureLayer pFeatLayer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;

                    // Only the edited layer is searched, with the tolerance set to the view width
                    // divided by 200. A 1000-unit wide view gives 5 map units.
                    IFeature pFeature = CommonUtil.FindFeatureByLayer(tol, m_pActiveView, pMapPoint, pFeatLayer);
                    // A hit replaces the whole map selection with this one feature and redraws the
                    // selection phase.
                    if (pFeature != null)
                    {
                        //清空之前选择 并选中当前图元
                        m_pMap.ClearSelection();
                        m_pMap.SelectFeature(pFeatLayer, pFeature);
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, null);
                        //图元切换触发
                        if (OnEditedFeatureChanged != null)
                            OnEditedFeatureChanged(pFeature, m_pFeature);

                        // The pick is stored before the editability check. A feature that cannot
                        // be edited still becomes the previous feature for the next change event.
                        m_pFeature = pFeature;
                        // A feature the layer control refuses is only reported, and no dialog
                        // opens.
                        if (!m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_pFeature))
                        {
                            MessageBox.Show("此图元不能修改!", "系统提示", MessageBoxButtons.OK);
                        }
                        else
                        {
                            // The dialog is built with 0 and 100, the bounds its range label
                            // shows. On OK, InputNum becomes the maximum allowed offset passed to
                            // Smooth.
                            frmParaInput pfrm = new frmParaInput(0, 100);
                            pfrm.Text = "平滑";
                            pfrm.LabelParmName.Text = "平滑参数";
                            pfrm.LabelRange.Text = "(100>输入值>0)";
                            pfrm.LabelRemark.Text = "参数值越大,越平滑,但是失真也较大";
                            if (pfrm.ShowDialog(m_pMapControl.Parent) == DialogResult.OK)
                            {
                                double pdtoleren = pfrm.InputNum;
                                // The dialog is disposed on both the OK path and the cancel path.
                                pfrm.Dispose();

                                try
                                {
                                    // ShapeCopy returns a separate geometry, so smoothing it
                                    // leaves the stored shape unchanged until it is assigned back.
                                    // Shapes that are neither polylines nor polygons are skipped
                                    // without any edit operation.
                                    if (m_pFeature.ShapeCopy is IPolyline)
                                    {
                                        IPolyline pCopyPolyline = (IPolyline)m_pFeature.ShapeCopy;
                                        // Smoothing happens before the edit operation starts. Only
                                        // the assignment, Store, refresh and callback run inside
                                        // it.
                                        pCopyPolyline.Smooth(pdtoleren);
                                        //开启一次编辑操作
                                        m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                                        m_pFeature.Shape = pCopyPolyline;
                                        m_pFeature.Store();
                                        IEnvelope pEnvelope = pCopyPolyline.Envelope;
                                        double pLayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                                        // The refresh area is the smoothed envelope grown by the
                                        // layer refresh size alone.
                                        pEnvelope.Expand(pLayerRefreshExpandSize, pLayerRefreshExpandSize, false);
                                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);

                                        // Listeners receive the feature and the new geometry while
                                        // the edit operation is still open, so any edits they make
                                        // in this workspace fall into the same operation.
                                        if (OnEditEntityModifyGeometry != null)
                                        {
                                            OnEditEntityModifyGeometry(m_pFeature, pCopyPolyline);
                                        }
                                        //关闭一次编辑操作
                                        m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                                    }
                                    else if (m_pFeature.ShapeCopy is IPolygon)
                                    {
                                        IPolygon pCopyPolygon = (IPolygon)m_pFeature.ShapeCopy;
                                        // The polygon path repeats the polyline steps on the
                                        // polygon copy.
                                        pCopyPolygon.Smooth(pdtoleren);
                                        //开启一次编辑操作
                                        m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                                        m_pFeature.Shape = pCopyPolygon;
                                        m_pFeature.Store();

                                        IEnvelope pEnvelope = pCopyPolygon.Envelope;
                                        double pLayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                                        pEnvelope.Expand(pLayerRefreshExpandSize, pLayerRefreshExpandSize, false);
                                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEnvelope);
                                        if (OnEditEntityModifyGeometry != null)
                                        {
                                            OnEditEntityModifyGeometry(m_pFeature, pCopyPolygon);
                                        }
                                        //关闭一次编辑操作
                                        m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // A failure aborts the edit operation, logs the exception
                                    // through the first event logger and tells the user.
                                    m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                                    EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                                    MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }

                            }
                            else pfrm.Dispose();
                        }

                    }
                    else
                    {
                        // Clicking empty space forgets the current feature, so the next pick
                        // reports null as the previous one. The selection phase is invalidated
                        // both before and after the selection is cleared.
                        m_pFeature = null;//单击未选中任何图元则清空当前的编辑图元
                        //清除上一把选择的要素 这里是第二次单击对上一次的取消选择
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, null);
                        m_pMap.ClearSelection();
                        m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, null);

                    }
                    break;
            }
        }
    }
}
