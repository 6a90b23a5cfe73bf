/*
 * Interactive tool that builds a circular-arc polyline feature from a start point, a center point
 * and an arc length. The first click fixes the start point and the second fixes the center; both
 * are kept in m_pPointArray. Each mouse move then rebuilds the arc, using the pointer's distance
 * from the start point as the arc length, and redraws it through a move-line feedback. A
 * double-click takes the last drawn arc from that feedback, stores it as a new feature inside one
 * edit operation, raises OnFeatureCreated and refreshes the affected area. Escape clears the click
 * state so the next click starts over.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;
using System.Windows.Forms;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 弧线附合距离矢量绘制弧线对象
    /// </summary>
    public class MapDrawArcFCPointDis : EditorCmdToolBase
    {
        /// <summary>
        /// 主图屏幕显示
        /// </summary>
        private IScreenDisplay m_pScreenDisplay = null;
        /// <summary>
        /// Shows the candidate arc. Once both points exist it is rebuilt on every mouse move, and
        /// its Stop result is the geometry saved on double-click.
        /// </summary>
        private IMoveLineFeedback m_pArcLineFeedback = null;
        /// <summary>
        /// Rubber line from the last fixed point to the pointer. Null means no start point is set
        /// yet, which is how OnMouseDown tells the first click from later ones.
        /// </summary>
        private INewLineFeedback m_pCtrlLineFeedback = null;
        /// <summary>
        /// Fixed points in click order: element 0 is the arc start and element 1 the center. It
        /// never holds more than two.
        /// </summary>
        private IArray m_pPointArray = null;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapDrawArcFCPointDis()
            : base()
        {
            // Limits the tool to polyline layers, since the arc is stored as a polyline.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        #endregion

        #region Override Command Methods

        /// <summary>
        /// 附加操作
        /// </summary>
        public override void CreateMore()
        {
            // Cached here because every mouse handler converts screen coordinates through it
            // without a null check, so CreateMore must run before them.
            m_pScreenDisplay = m_pActiveView.ScreenDisplay;
            foreach (IEditorHelpUI ctrlHelperUI in base.CurEditorBus.EditorHelpUIList)
            {
                // Writes the same usage hint to every help panel.
                ctrlHelperUI.OperateResultMsg = "操作提示:先单击鼠标左键确定起点,再移动鼠标确定圆心,接着再移动鼠标确定弧线长度，最后双击鼠标左键确定并保存";
            }
        }

        #endregion

        #region Command属性

        /// <summary>
        /// 光标
        /// </summary>
        public override int Cursor
        {
            get { return ResIco.newico.Handle.ToInt32(); }
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        public override string Caption
        {
            get { return "起点—圆心—长度"; }
        }
        /// <summary>
        /// 位图句柄
        /// </summary>
        public override System.Drawing.Bitmap GetBitmap
        {
            get { return ResToolbarBmp.MapDrawArcFCPointDis; }
        }
        /// <summary>
        /// 类名称
        /// </summary>
        public override string ClassName
        {
            get { return "MapDrawArcFCPointDis"; }
        }

        /// <summary>
        /// 命令索引
        /// </summary>
        public override int CmdIndex
        {
            get
            {
                return 6;
            }
        }

        #endregion

        #region 重载函数
        /// <summary>
        /// 鼠标左键按下
        /// </summary>
        /// <param name="button"></param>
        /// <param name="shift"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            //编辑图层是否可构造新的图元及编辑图层的编辑类型
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                // Normal and LayerNull both mean the current layer cannot take new features, so
                // the click is refused with a message and no point is recorded.
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                        m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                    MessageBox.Show("当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                default:
                    IPoint pPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    //此处可以捕捉不可编辑图层端点
                    GeometrySnapEventArgs pSnapEventArgs = null;
                    // When snapping hits, the snapped point replaces the raw map point.
                    if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapEventArgs))
                    {
                        pPoint = pSnapEventArgs.HitPoint;
                    }

                    // A point with no height gets Z 0 and is marked Z-aware, so every recorded
                    // point carries a defined height.
                    if (double.IsNaN(pPoint.Z))
                        pPoint.Z = 0;

                    IZAware pZAware = pPoint as IZAware;
                    pZAware.ZAware = true;

                    // First click: start a rubber line from the start point and begin a fresh
                    // point list.
                    if (m_pCtrlLineFeedback == null)
                    {
                        m_pArcLineFeedback = null;
                        m_pCtrlLineFeedback = new NewLineFeedbackClass();
                        m_pCtrlLineFeedback.Display = m_pScreenDisplay;
                        m_pCtrlLineFeedback.Start(pPoint);
                        // The NOT raster op inverts pixels, so drawing the same line twice erases
                        // it. This lets the feedback move without repainting the map.
                        m_pCtrlLineFeedback.Symbol.ROP2 = esriRasterOpCode.esriROPNot;
                        m_pPointArray = new ArrayClass();
                        m_pPointArray.Add(pPoint);
                    }
                    else
                    {
                        // Second click: the point becomes the center, the old rubber line is
                        // stopped and a new one starts from the center. Once two points are held,
                        // later clicks add nothing, including those of the closing double-click.
                        if (m_pPointArray.Count == 1)//第二个点
                        {
                            m_pCtrlLineFeedback.Stop();
                            m_pCtrlLineFeedback = new NewLineFeedbackClass();
                            m_pCtrlLineFeedback.Display = m_pScreenDisplay;
                            m_pCtrlLineFeedback.Symbol.ROP2 = esriRasterOpCode.esriROPNot;
                            m_pCtrlLineFeedback.Start(pPoint);
                            m_pPointArray.Add(pPoint);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="button"></param>
        /// <param name="shift"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            // Any failure while previewing is swallowed so the tool keeps running.
            try
            {
                // Uses the same snap and Z handling as OnMouseDown, so the preview matches what a
                // click would fix.
                IPoint pPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                //此处可以捕捉不可编辑图层端点
                GeometrySnapEventArgs pSnapEventArgs = null;
                if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapEventArgs))
                {
                    pPoint = pSnapEventArgs.HitPoint;
                }

                if (double.IsNaN(pPoint.Z))
                    pPoint.Z = 0;

                IZAware pZAware = pPoint as IZAware;
                pZAware.ZAware = true;
                // Before the first click there is nothing to draw.
                if (m_pCtrlLineFeedback == null)
                {
                    return;
                }
                m_pCtrlLineFeedback.MoveTo(pPoint);
                // With only the start point, the rubber line is the only thing that moves.
                if (m_pPointArray.Count < 2)
                {
                    return;
                }
                IPoint pointFrom = m_pPointArray.get_Element(0) as IPoint;
                IPoint pointCenter = m_pPointArray.get_Element(1) as IPoint;

                // This line's length is the radius, the distance from the start to the center.
                IPolyline pRadiusLine = new PolylineClass();
                pRadiusLine.FromPoint = pointFrom;
                pRadiusLine.ToPoint = pointCenter;

                // The pointer's straight-line distance from the start point becomes the arc
                // length.
                IPolyline pray = new PolylineClass();
                pray.FromPoint = pointFrom;
                pray.ToPoint = pPoint;
                double dbDis = pray.Length;
                // The arc length is capped at the full circumference. Example: start (0,0) and
                // center (10,0) give radius 10 and a cap of about 62.83, so a pointer 100 units
                // from the start yields a whole circle.
                if (dbDis >= 2 * Math.PI * pRadiusLine.Length)
                {
                    dbDis = 2 * Math.PI * pRadiusLine.Length;
                }
                //generate arc
                IConstructCircularArc constructArc = new CircularArcClass();
                // Builds the arc around the center, beginning at the start point and running
                // counterclockwise (true) for dbDis along the curve.
                constructArc.ConstructArcDistance(pointCenter, pointFrom, true, dbDis);
                ICircularArc circularArc = constructArc as ICircularArc;
                // The single arc segment is wrapped in a polyline, because the feedback takes a
                // polyline and the layer stores polylines.
                ISegmentCollection pline = new PolylineClass();
                object Missing = System.Reflection.Missing.Value;
                pline.AddSegment(circularArc as ISegment, ref Missing, ref Missing);
                IPolyline ArcLine = pline as IPolyline;

                // The feedback is created once, then stopped and restarted with each new arc,
                // anchored at the start point.
                if (m_pArcLineFeedback == null)
                {
                    m_pArcLineFeedback = new MoveLineFeedbackClass();
                    m_pArcLineFeedback.Display = m_pScreenDisplay;
                }
                else
                    m_pArcLineFeedback.Stop();
                m_pArcLineFeedback.Start(ArcLine, pointFrom);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 鼠标双击事件
        /// </summary>
        public override void OnDblClick()
        {
            try
            {
                // Both feedbacks exist only after both points are clicked and the pointer has
                // moved at least once; otherwise the double-click is ignored.
                if (m_pCtrlLineFeedback == null || m_pArcLineFeedback == null)
                {
                    //中心点未定义
                    //弧线端点未定义
                    return;
                }
                m_pCtrlLineFeedback.Stop();
                // The saved arc is the last one drawn in OnMouseMove, as returned by Stop.
                IPolyline pArcLine = m_pArcLineFeedback.Stop();
                if (pArcLine == null)
                {
                    m_pCtrlLineFeedback = null;
                    m_pArcLineFeedback = null;
                    return;
                }

                // The shape is made Z-aware with every vertex at Z 0 before it is stored.
                IZAware pZAware = pArcLine as IZAware;
                pZAware.ZAware = true;
                IZ pZ = pArcLine as IZ;
                pZ.SetConstantZ(0);

                // Creating the feature, setting defaults and storing it happen in one edit
                // operation; the catch block aborts that operation if any step throws.
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                IFeature feature = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer.FeatureClass.CreateFeature();
                feature.Shape = pArcLine as IGeometry;

                #region 属性赋默认值
                CommonUtil.SetFeatureDefaultValue(feature);
                #endregion

                feature.Store();
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                #region 创建要素后调用
                if (this.OnFeatureCreated != null)
                    this.OnFeatureCreated(feature);
                #endregion

                // Reset so that the next click starts a new arc.
                m_pCtrlLineFeedback = null;
                m_pArcLineFeedback = null;
                m_pPointArray = new ArrayClass();

                #region 存储更新Envelope
                IEnvelope pEvlp = new EnvelopeClass();
                IFeatureLayer pLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                // The refresh area is the feature's extent grown by the larger of the layer's
                // refresh size and the map size of a vertex.
                double dLayerScreenScopeSize = CommonUtil.GetLayerRefreshExpandSize(pLayer as IGeoFeatureLayer, m_pMap);
                double dVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEvlp.Union(feature.Shape.Envelope);
                if (dLayerScreenScopeSize > dVertexMapSize)
                    pEvlp.Expand(dLayerScreenScopeSize, dLayerScreenScopeSize, false);
                else
                    pEvlp.Expand(dVertexMapSize, dVertexMapSize, false);
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEvlp);
                #endregion
            }
            catch (Exception ex)
            {
                // The edit operation is abandoned and both feedbacks are cleared. Because
                // m_pCtrlLineFeedback is null, the next click replaces the point list and starts
                // over.
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                m_pCtrlLineFeedback = null;
                m_pArcLineFeedback = null;
                MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="shift"></param>
        public override void OnKeyDown(int keyCode, int shift)
        {
            if (keyCode == (int)System.Windows.Forms.Keys.Escape)
            {
                // Escape removes every element in the active view's graphics container, repaints
                // the graphics phase and clears the click state.
                m_pActiveView.GraphicsContainer.DeleteAllElements();
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                m_pArcLineFeedback = null;
                m_pCtrlLineFeedback = null;
                m_pPointArray = new ArrayClass();
            }
        }

        #endregion

        /// <summary>
        /// Raised with each feature stored by OnDblClick.
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;
    }
}
