/*
 * Lets the user draw a full circle through three map points and saves it as a new feature in the
 * edited layer. OnMouseDown collects the first two snapped points into m_pPointArray and starts a
 * rubber-band line. OnMouseMove treats the cursor as the third point, derives the circle's center
 * and radius, and shows the circle through m_pCircleLineFeedback. OnDblClick takes the circle from
 * that feedback, gives it zero Z values, stores it inside one workspace edit operation, raises
 * OnFeatureCreated and refreshes the area around it. The feedback and point fields carry the
 * drawing state between these handlers, and CreateMore must run first because it sets the screen
 * display every handler uses.
 */
using System;
using System.Windows.Forms;
//--------------------ESRI--------------------
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;

using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 先依次确定圆上的三个点，然后双击鼠标左键保存绘制的图形。
    /// 功能:三点法绘制圆
    /// 时间:2012年10月23日
    /// 边界注意事项:无
    /// 模型特殊注意事项:无
    /// 备注:无
    /// </summary>
    public class MapDrawCircleThreePoint : EditorCmdToolBase
    {

        /// <summary>
        /// Raised with the newly stored feature for each saved circle, after its edit operation has
        /// been stopped.
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;

        //定义目前的点集
        private IArray m_pPointArray = null;

        //画实时交互线
        private INewLineFeedback m_pNewLineFeedback = null;
        /// <summary>
        /// Shows the preview circle. It is created on the first mouse move after two points exist
        /// and is restarted on every later move, so Stop in OnDblClick returns the last circle
        /// previewed.
        /// </summary>
        private IMoveLineFeedback m_pCircleLineFeedback = null;

        /// <summary>
        /// Taken from the active view in CreateMore. The mouse handlers convert screen pixels to
        /// map points through it, so they rely on CreateMore having run.
        /// </summary>
        private IScreenDisplay m_pScreenDisplay = null;

        public MapDrawCircleThreePoint()
        {
            // Declares polyline layers as supported. The saved circle is a polyline holding one
            // closed circular-arc segment.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;//初始化支持面图层
        }

        /// <summary>
        /// 三点绘制圆 
        /// </summary>
        public override void CreateMore()
        {
            m_pScreenDisplay = m_pActiveView.ScreenDisplay;
            // Every registered help panel shows the same instruction text.
            foreach (IEditorHelpUI help in CurEditorBus.EditorHelpUIList)
            {
                help.OperateResultMsg = "操作提示:先确定圆上三个点，双击鼠标左键确定并保存";
            }
        }

        #region 公开属性
        public override int Cursor
        {
            get
            {
                return ResIco.newico.Handle.ToInt32();
            }
        }

        public override string Caption
        {
            get
            {
                return "三点绘制圆形";
            }
        }

        public override string ClassName
        {
            get
            {
                return "MapDrawCircleThreePoint";
            }
        }

        public override int CmdIndex
        {
            get
            {
                return 10;
            }
        }

        public override System.Drawing.Bitmap GetBitmap
        {
            get
            {
                return ResToolbarBmp.MapDrawCircleThreePoint;
            }
        }
        #endregion

        /// <summary>
        ///具体化鼠标按下事件
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            //根据图层编辑类型进行不同操作
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                // Normal and LayerNull layers cannot take new features. The first help panel, if
                // any, shows the reason, a warning box appears, and no point is collected.
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0) m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                    MessageBox.Show("当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case LayerEditType.LayerEditable:
                default:
                    //获取当前点击位置
                    IPoint pCurPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    GeometrySnapEventArgs pSnapPoint = null;
                    // If the snapping environment finds a snap target near the click, its hit
                    // point replaces the raw position.
                    if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pCurPoint, out pSnapPoint))
                    {
                        pCurPoint = pSnapPoint.HitPoint;
                    }
                    // A point without a Z value gets 0, so every collected point has a defined Z.
                    if (double.IsNaN(pCurPoint.Z)) pCurPoint.Z = 0;
                    // No line feedback means no drawing is in progress. This click becomes the
                    // first point, starts a fresh array and rubber-band line, and drops any old
                    // preview circle.
                    if (m_pNewLineFeedback == null)
                    {
                        m_pCircleLineFeedback = null;
                        m_pNewLineFeedback = new NewLineFeedback();
                        m_pNewLineFeedback.Display = m_pScreenDisplay;
                        m_pNewLineFeedback.Start(pCurPoint);
                        m_pPointArray = new ArrayClass();
                        m_pPointArray.Add(pCurPoint);
                    }
                    else
                    {
                        // Only the second click is recorded. Once two points are stored, further
                        // clicks add nothing, including those of the saving double-click, because
                        // the cursor itself serves as the third point.
                        if (m_pPointArray.Count <= 1)
                        {
                            m_pNewLineFeedback.AddPoint(pCurPoint);
                            m_pPointArray.Add(pCurPoint);
                        }
                    }
                    break;
            }
            
        }

        //鼠标移动
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            // Any error while building the preview is swallowed and the move is ignored.
            try
            {
                #region 绘制轴线
                //获取当前点击位置
                IPoint pCurPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                // Before the first click there is nothing to preview.
                if (m_pNewLineFeedback == null) return;
                GeometrySnapEventArgs pSnapPoint = null;
                if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pCurPoint, out pSnapPoint))
                {
                    pCurPoint = pSnapPoint.HitPoint;
                }
                if (double.IsNaN(pCurPoint.Z)) pCurPoint.Z = 0;
                // The rubber-band line follows the snapped cursor from the last collected point.
                m_pNewLineFeedback.MoveTo(pCurPoint);
                // With only one point collected, only the line is shown. The circle needs two
                // stored points plus the cursor.
                if (m_pPointArray.Count < 2) return;
                #endregion

                #region 绘制圆
                IPoint pPoint1 = (IPoint)m_pPointArray.get_Element(0);
                IPoint pPoint2 = (IPoint)m_pPointArray.get_Element(1);
                IConstructCircularArc pCircularArc = new CircularArc();
                //根据三点构造圆 已经唯一确定了构造圆弧
                pCircularArc.ConstructThreePoints(pPoint1, pPoint2, pCurPoint, true);
                ICircularArc pCircleArc = (ICircularArc)pCircularArc;
                // The arc built through the three points is used only for its radius and center.
                // It is not a closed circle.
                double dRadius = pCircleArc.Radius;
                //根据圆弧 取的圆心，半径 重构圆弧 也就是移动鼠标后的圆弧，注意这个圆弧与上面那个圆弧的方向是不同的！！！！
                pPoint1 = pCircleArc.CenterPoint;
                pCircularArc = new CircularArc();
                // A full circle is rebuilt from that center and radius, with false asking for
                // clockwise direction, and this closed arc is what gets previewed and saved. For
                // points (0,0), (2,2) and (4,0) the center is (2,0) and the radius 2.
                pCircularArc.ConstructCircle(pPoint1, dRadius, false);
                pCircleArc = (ICircularArc)pCircularArc;
                ISegmentCollection pPolylineCol = new Polyline();
                object missing = System.Reflection.Missing.Value;
                // Wrapping the single arc segment in a polyline gives the geometry type the line
                // feedback and the polyline layer use. Missing leaves both position arguments
                // unspecified, so the segment is appended.
                pPolylineCol.AddSegment((ISegment)pCircleArc, ref missing, ref missing);
                IPolyline pretLine = (IPolyline)pPolylineCol;
                // The feedback's Display is set only when it is first created. Later moves stop
                // the old preview before starting the new one with the center as reference point,
                // so one circle is on screen at a time.
                if (m_pCircleLineFeedback == null)
                {
                    m_pCircleLineFeedback = new MoveLineFeedback();
                    m_pCircleLineFeedback.Display = m_pScreenDisplay; //必须在新建的时候设置
                }
                else
                    m_pCircleLineFeedback.Stop();
                //每次移动最后需要一个参考点，
                m_pCircleLineFeedback.Start(pretLine, pPoint1);
                #endregion
            }
            catch (System.Exception)
            {
 
            }

        }



        //双击完成绘制
        public override void OnDblClick()
        {
            try
            {
                // Saving needs a previewed circle, which exists only after two clicks and a later
                // mouse move.
                if (m_pNewLineFeedback == null || m_pCircleLineFeedback == null) return;
                m_pNewLineFeedback.Stop();

                // Stopping the circle feedback returns its polyline. A null result abandons the
                // drawing without saving.
                IPolyline pPolyline = m_pCircleLineFeedback.Stop();
                if (pPolyline == null)
                {
                    m_pNewLineFeedback = null;
                    m_pCircleLineFeedback = null;
                    return;
                }

                // The shape is flagged Z-aware and every vertex gets Z 0 before it is assigned to
                // the new feature.
                IZAware pZAware = pPolyline as IZAware;
                pZAware.ZAware = true;

                IZ pZ = pPolyline as IZ;
                pZ.SetConstantZ(0);

                // Creating, defaulting and storing the feature happen inside one edit operation,
                // so they are undone together.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                IFeature pFeature = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer.FeatureClass.CreateFeature();
                pFeature.Shape = pPolyline;
                // Fills the new feature's fields with default values before Store writes it.
                CommonUtil.SetFeatureDefaultValue(pFeature);
                pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();//结束此次编辑操作

                // Listeners hear of the feature only after the edit operation has been stopped.
                if (OnFeatureCreated != null)
                    OnFeatureCreated(pFeature);

                // The drawing state is reset so the next click starts a new circle from its first
                // point.
                m_pNewLineFeedback = null;
                m_pCircleLineFeedback = null;
                m_pPointArray = new ArrayClass();


                // The refresh area is the circle's envelope grown by the larger of the layer
                // refresh size and the vertex map size. With 2 and 5 map units, it grows by 5.
                IEnvelope pRefreshEnvelope = new EnvelopeClass();
                IFeatureLayer pLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                double pLayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize(pLayer as IGeoFeatureLayer, m_pMap);
                double pVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnvelope.Union(pFeature.Shape.Envelope);
                if (pLayerRefreshExpandSize > pVertexMapSize) pRefreshEnvelope.Expand(pLayerRefreshExpandSize, pLayerRefreshExpandSize, false);
                else pRefreshEnvelope.Expand(pVertexMapSize, pVertexMapSize, false);
                // Only the geography phase inside that area is redrawn.
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pRefreshEnvelope);//刷新当前控件
            }
            catch (System.Exception ex)
            {
                // Any failure aborts the edit operation, drops both feedbacks and reports the
                // message. Because the line feedback is gone, the next click starts over with a
                // new point array.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                m_pNewLineFeedback = null;
                m_pCircleLineFeedback = null;
                MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public override void OnKeyDown(int keyCode, int shift)
        {
            // Escape removes every element in the active view's graphics container and redraws the
            // graphics phase. It also discards the feedbacks and points, so the next click becomes
            // a first point.
            if (keyCode == (int)System.Windows.Forms.Keys.Escape)
            {
                m_pActiveView.GraphicsContainer.DeleteAllElements();
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                m_pNewLineFeedback = null;
                m_pCircleLineFeedback = null;
                m_pPointArray = new ArrayClass();
            }
        }
    }
}
