/*
 * Lets the user draw a circle by dragging one of its diameters and saves it as a new feature in
 * the edited layer. The first click snaps and stores the diameter's start in m_pPrePoint and
 * starts a rubber-band line. Each mouse move takes the snapped cursor as the other end, builds the
 * circle whose diameter joins the two points, and shows it through m_pCircleLineFeedback. A
 * double-click takes that circle from the feedback, gives it zero Z values, stores it in one
 * workspace edit operation, records it as the edited feature, raises OnFeatureCreated and
 * refreshes its area. Escape or a failed save discard the drawing, and CreateMore must run first
 * because it supplies the screen display the handlers use.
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
    /// 先拖拽有向直径线确定圆，然后双击鼠标左键保存绘制的图形，
    /// 功能:二点法绘制圆
    /// 时间:2012年10月23日
    /// 边界注意事项:无
    /// 模型特殊注意事项:无
    /// 备注:无
    /// </summary>
    public class MapDrawCircleTwoPoint : EditorCmdToolBase
    {

        /// <summary>
        /// Raised with each stored circle after its edit operation has been stopped.
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;


        #region 自定义变量

        /// <summary>
        /// Set in CreateMore from the active view and used by every mouse handler to turn pixels
        /// into map points.
        /// </summary>
        private IScreenDisplay m_pScreenDisplay;

        #endregion

        #region 私有公开变量

        //定义向导目前的点
        private IPoint m_pPrePoint = null;
        //画实时交互线
        private INewLineFeedback m_pCtrlLineFeedback = null;

        /// <summary>
        /// Holds the preview circle. It is restarted on each mouse move, so Stop in OnDblClick
        /// returns the latest one.
        /// </summary>
        private IMoveLineFeedback m_pCircleLineFeedback = null;


        #endregion

       

        #region 构造函数或析构函数

        public MapDrawCircleTwoPoint()
        {
            // Declares polyline layers as supported. The saved circle is a polyline with a single
            // arc segment.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;//初始化支持面图层
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// 向导初始化 
        /// </summary>
        public override void CreateMore()
        {
            m_pScreenDisplay = m_pActiveView.ScreenDisplay;
            // All help panels receive the same instruction text.
            foreach (IEditorHelpUI help in CurEditorBus.EditorHelpUIList)
            {
                help.OperateResultMsg = "操作提示:先确定有向直径线并画圆，然后双击鼠标左键确定并保存";
            }
        }

        #region 属性
        public override int Cursor
        {
            get
            {
                return ResIco.newico.Handle.ToInt32();
            }
        }

        public override int CmdIndex
        {
            get
            {
                return 9;
            }
        }

        public override string Caption
        {
            get
            {
                return "二点绘制圆";
            }
        }

        public override string ClassName
        {
            get
            {
                return "MapDrawCircleTwoPoint";
            }
        }

        public override System.Drawing.Bitmap GetBitmap
        {
            get
            {
                return ResToolbarBmp.MapDrawCircleTwoPoint;
            }
        }
        #endregion

        #region 事件
        /// <summary>
        ///具体化鼠标按下事件
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            // Any error while starting the drawing is swallowed and the click is ignored.
            try
            {
                //根据图层编辑类型进行不同操作
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    // Layers of type Normal or LayerNull cannot receive new features, so the user
                    // is warned and no drawing starts.
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0) m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                        MessageBox.Show("当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    case LayerEditType.LayerEditable:
                    default:
                        //设置角度起始位置
                        IPoint pInitPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                        GeometrySnapEventArgs pSnapPoint = null;
                        // A snap hit replaces the raw click position.
                        if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pInitPoint, out pSnapPoint))
                        {
                            pInitPoint = pSnapPoint.HitPoint;
                        }
                        // A missing Z becomes 0, so the start point has a defined Z.
                        if (double.IsNaN(pInitPoint.Z)) pInitPoint.Z = 0;
                        // Only a click with no drawing in progress starts one. While the
                        // rubber-band line exists, further clicks change nothing, including those
                        // of the saving double-click, since the far end of the diameter follows
                        // the cursor.
                        if (m_pCtrlLineFeedback == null)
                        {
                            m_pCircleLineFeedback = null;
                            m_pCtrlLineFeedback = new NewLineFeedback();
                            m_pCtrlLineFeedback.Display = m_pScreenDisplay;
                            m_pCtrlLineFeedback.Start(pInitPoint);
                            m_pPrePoint = pInitPoint;
                        }
                        break;
                }
            }
            catch (System.Exception)
            {
 
            }
           
        }

        //鼠标移动	
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            try
            {
                #region 绘制轴线
                //判断是否已经开始画轨迹线
                if (m_pCtrlLineFeedback == null) return;
                //获取当前点击位置
                IPoint pCurPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                // The moving end of the diameter is snapped the same way as the clicked start.
                GeometrySnapEventArgs pSnapPoint = null;
                if (CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pCurPoint, out pSnapPoint))
                {
                    pCurPoint = pSnapPoint.HitPoint;
                }
                if (double.IsNaN(pCurPoint.Z)) pCurPoint.Z = 0;
                // The rubber-band line shows the diameter from the start point to the cursor.
                m_pCtrlLineFeedback.MoveTo(pCurPoint);
                #endregion
                #region 绘制圆
                // This temporary polyline exists only to measure the diameter's length.
                IPolyline pPolyline = new Polyline();
                pPolyline.FromPoint = m_pPrePoint;
                pPolyline.ToPoint = pCurPoint;
                // The center is the midpoint of the two ends and the radius is half their
                // distance, so both ends lie on the circle. From (0,0) to (6,8), the center is
                // (3,4) and the radius 5.
                IPoint pCenterPoint = new Point();
                //几何不变性原理设置弧心初值
                pCenterPoint.PutCoords((m_pPrePoint.X + pCurPoint.X) / 2, (m_pPrePoint.Y + pCurPoint.Y) / 2);
                // ConstructCircle with false builds a closed clockwise arc.
                IConstructCircularArc pCircularArc = new CircularArc();
                //构造圆形
                pCircularArc.ConstructCircle(pCenterPoint, pPolyline.Length / 2, false);
                ICircularArc pCircleArc = (ICircularArc)pCircularArc;
                ISegmentCollection pPolylineCol = new Polyline();
                object missing = System.Reflection.Missing.Value;
                // The arc is appended as the only segment of an empty polyline, with Missing
                // leaving both position arguments unspecified.
                pPolylineCol.AddSegment((ISegment)pCircleArc, ref missing, ref missing);
                IPolyline pretLine = (IPolyline)pPolylineCol;

                // Display is set once, on creation. Afterwards the old preview is stopped before
                // the new circle starts with m_pPrePoint as reference point, keeping a single
                // circle on screen.
                if (m_pCircleLineFeedback == null)
                {
                    m_pCircleLineFeedback = new MoveLineFeedback();
                    m_pCircleLineFeedback.Display = m_pScreenDisplay; //必须在新建的时候设置
                }
                else m_pCircleLineFeedback.Stop();
                m_pCircleLineFeedback.Start(pretLine, m_pPrePoint);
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
                // A circle exists to save only after the first click and at least one later mouse
                // move.
                if (m_pCtrlLineFeedback == null || m_pCircleLineFeedback == null) return;
                m_pCtrlLineFeedback.Stop();

                // The feedback returns the previewed polyline. A null result abandons the drawing
                // without saving.
                IPolyline pPolyline = m_pCircleLineFeedback.Stop();
                if (pPolyline == null)
                {
                    m_pCtrlLineFeedback = null;
                    m_pCircleLineFeedback = null;
                    return;
                }

                // The shape is flagged Z-aware and every vertex gets Z 0 before it is stored.
                IZAware pZAware = pPolyline as IZAware;
                pZAware.ZAware = true;

                IZ pZ = pPolyline as IZ;
                pZ.SetConstantZ(0);

                // The layer is read once and reused for creating the feature and for the refresh
                // size.
                IFeatureLayer pFeatLayer = CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                // Creation, default values and Store run in one edit operation, so they undo as a
                // unit.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                IFeature pFeature = pFeatLayer.FeatureClass.CreateFeature();
                pFeature.Shape = pPolyline;
                // The new feature becomes the tool's current edited feature.
                m_CurEditedFeature = pFeature;//记住当前编辑图元
                CommonUtil.SetFeatureDefaultValue(pFeature);
                pFeature.Store();
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();//结束此次编辑操作

                // Listeners are called after the edit operation has been stopped.
                if (OnFeatureCreated != null)
                    OnFeatureCreated(pFeature);

                // Clearing the feedbacks lets the next click start a new diameter. That click also
                // replaces m_pPrePoint.
                m_pCtrlLineFeedback = null;
                m_pCircleLineFeedback = null;

                #region 刷新当前控件
                //刷新当前控件 
                IEnvelope pRefreshEnvelope = new EnvelopeClass();
                // The refresh envelope is the circle's extent grown by whichever of the layer
                // refresh size and the vertex map size is larger. With 3 and 1 map units, it grows
                // by 3.
                double pLayerRefreshExpandSize = CommonUtil.GetLayerRefreshExpandSize(pFeatLayer as IGeoFeatureLayer, m_pMap);
                double pVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pRefreshEnvelope.Union(pFeature.Shape.Envelope);
                if (pLayerRefreshExpandSize > pVertexMapSize) pRefreshEnvelope.Expand(pLayerRefreshExpandSize, pLayerRefreshExpandSize, false);
                else pRefreshEnvelope.Expand(pVertexMapSize, pVertexMapSize, false);
                // Only the geography phase inside that area is redrawn.
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pRefreshEnvelope);//刷新当前控件
                #endregion
            }
            catch (System.Exception ex)
            {
                // On any failure the edit operation is aborted, the drawing state is dropped and
                // the error message is shown to the user.
                CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                m_pCtrlLineFeedback = null;
                m_pCircleLineFeedback = null;
                MessageBox.Show("在" + Caption + "过程中发生错误:" + ex.Message + ",请重试", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        public override void OnKeyDown(int keyCode, int shift)
        {
            //ESC键移去反馈绘制图形
            if (keyCode == (int)System.Windows.Forms.Keys.Escape)
            {
                // Escape clears every element of the view's graphics container and redraws the
                // graphics phase. It then stops whichever feedbacks are running and forgets the
                // start point, so the next click begins a new diameter.
                m_pActiveView.GraphicsContainer.DeleteAllElements();
                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                if (m_pCtrlLineFeedback != null) m_pCtrlLineFeedback.Stop();
                if (m_pCircleLineFeedback != null) m_pCircleLineFeedback.Stop();
                m_pCtrlLineFeedback = null;
                m_pCircleLineFeedback = null;
                m_pPrePoint = null;
            }
        }
        #endregion
        #endregion

    
    }
}
