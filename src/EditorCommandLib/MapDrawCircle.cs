/*
 * Interactive tool that draws a circle by center and radius and stores it as a polyline feature.
 * Pressing the mouse fixes the center and starts a circle feedback, and moving the pointer resizes
 * the circle. Releasing the button takes the circle from the feedback, turns it into a polyline
 * with Z 0 and writes it as a new feature inside one edit operation. The single field
 * m_pNewCircFeedback holds the whole drawing state: non-null means a circle is in progress, and
 * every exit from OnMouseUp and Escape sets it back to null.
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
    /// 半径绘制圆形
    /// </summary>
    public class MapDrawCircle : EditorCmdToolBase
    {

        /// <summary>
        /// 主图屏幕显示
        /// </summary>
        private IScreenDisplay m_pScreenDisplay = null;
        /// <summary>
        /// 新建圆反馈
        /// </summary>
        private INewCircleFeedback m_pNewCircFeedback = null;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapDrawCircle()
        {
            // Limits the tool to polyline layers, since the circle is stored as a polyline.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }

        #endregion

        /// <summary>
        /// 附加操作
        /// </summary>
        public override void CreateMore()
        {
            // Cached for the mouse handlers, which convert screen points through it.
            m_pScreenDisplay = m_pActiveView.ScreenDisplay;
            foreach (IEditorHelpUI ctrlHelperUI in base.CurEditorBus.EditorHelpUIList)
            {
                ctrlHelperUI.OperateResultMsg = "操作提示:先单击鼠标左键确定圆心,再移动鼠标调整圆的半径大小,最后双击鼠标左键确定并保存";
            }
        }

        #region Command属性

        /// <summary>
        /// 光标
        /// </summary>
        public override int Cursor
        {
            get { return ResIco.newico.Handle.ToInt32(); }
        }

        /// <summary>
        /// 位图句柄
        /// </summary>
        public override System.Drawing.Bitmap GetBitmap
        {
            get { return ResToolbarBmp.绘制圆形; }
        }

        /// <summary>
        /// 类名称
        /// </summary>
        public override string ClassName
        {
            get { return "MapDrawCircle"; }
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        public override string Caption
        {
            get { return "半径绘制圆形"; }
        }

        /// <summary>
        /// 命令索引
        /// </summary>
        public override int CmdIndex
        {
            get
            {
                return 8;
            }
        }

        #endregion

        #region Command重载函数

        /// <summary>
        /// 鼠标左键按下
        /// </summary>
        /// <param name="button"></param>
        /// <param name="shift"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                //编辑图层是否可构造新的图元及编辑图层的编辑类型
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    // Layers whose edit type is Normal or LayerNull cannot take new features, so
                    // the press is refused with a message before any feedback starts.
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:
                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";
                        MessageBox.Show("当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    default:
                        break;
                }
                //以下代码起点可以捕捉端点 
                IPoint pPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                //此处可以捕捉不可编辑图层端点
                GeometrySnapEventArgs pSnapEventArgs = null;
                // A snap hit replaces the raw point, so the center can land on an existing vertex.
                if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapEventArgs))
                {
                    pPoint = pSnapEventArgs.HitPoint;
                }

                // A missing height is replaced by 0.
                if (double.IsNaN(pPoint.Z))
                    pPoint.Z = 0;

                // Only the first press starts a circle; a press while one is in progress leaves
                // the center unchanged.
                if (m_pNewCircFeedback == null)
                {
                    m_pNewCircFeedback = new NewCircleFeedbackClass();
                    m_pNewCircFeedback.Display = m_pScreenDisplay;
                    m_pNewCircFeedback.Start(pPoint);
                }
            }
            catch (Exception pError)
            {
                // Errors are logged rather than shown, so a failed press simply leaves no circle
                // started.
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(pError);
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
            try
            {
                // Without a center there is nothing to resize.
                if (m_pNewCircFeedback == null) return;

                IPoint pPoint = m_pScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                //此处可以捕捉不可编辑图层端点
                GeometrySnapEventArgs pSnapEventArgs = null;
                if (base.CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapEventArgs))
                {
                    pPoint = pSnapEventArgs.HitPoint;
                }

                if (double.IsNaN(pPoint.Z))
                    pPoint.Z = 0;

                // The snapped pointer position sets the radius as its distance from the center.
                m_pNewCircFeedback.MoveTo(pPoint);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 鼠标左键弹起
        /// </summary>
        /// <param name="button"></param>
        /// <param name="shift"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            try
            {
                // A release with no circle in progress does nothing.
                if (m_pNewCircFeedback == null) return;

                //新建的圆
                IGeometry pNewGemotry = m_pNewCircFeedback.Stop();
                // A null result from Stop means nothing usable was drawn, so the tool resets.
                if (pNewGemotry == null)
                {
                    m_pNewCircFeedback = null;
                    return;
                }

                // The circle comes back as a single segment, so it is added to an empty polyline
                // to get a shape the polyline layer accepts.
                ISegmentCollection newPolyline = new PolylineClass();//临时存储产生的虚拟线
                object missing = System.Reflection.Missing.Value;
                newPolyline.AddSegment(pNewGemotry as ISegment, ref missing, ref missing);

                IPolyline pPolyline = newPolyline as IPolyline;

                // A zero-length polyline means a zero radius, as when the pointer ends where it
                // started. Such a circle is discarded without opening an edit operation.
                if (pPolyline.Length == 0)
                {
                    m_pNewCircFeedback = null;
                    return;
                }

                // newPolyline and pPolyline are the same object, so the Z settings and
                // simplification below all act on the shape that is stored.
                IZAware pZAware = newPolyline as IZAware;
                pZAware.ZAware = true;
                IZ pZ = newPolyline as IZ;
                pZ.SetConstantZ(0);

                // Clearing IsKnownSimple_2 makes Simplify actually check the geometry instead of
                // trusting a cached simple flag.
                ITopologicalOperator3 pTop = pPolyline as ITopologicalOperator3;
                pTop.IsKnownSimple_2 = false;
                pTop.Simplify();

                IFeatureLayer pEditFeatureLayer = base.CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                // One edit operation wraps creation, default values and Store; the catch block
                // aborts it on any failure.
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                IFeature feature = pEditFeatureLayer.FeatureClass.CreateFeature();
                feature.Shape = newPolyline as IGeometry;
                this.m_CurEditedFeature = feature;

                #region 属性赋默认值
                CommonUtil.SetFeatureDefaultValue(feature);
                #endregion

                #region 结束编辑
                feature.Store();
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                #endregion

                #region 存储更新Envelope
                IEnvelope pEvlp = new EnvelopeClass();
                // The refresh area is the feature's extent grown by the larger of the layer's
                // refresh size and the map size of a vertex. Example: sizes 3 and 1.5 grow it by
                // 3.
                double dLayerScreenScopeSize = CommonUtil.GetLayerRefreshExpandSize(pEditFeatureLayer as IGeoFeatureLayer, m_pMap);
                double dVertexMapSize = CommonUtil.GetVertexMapSize(m_pMap);
                pEvlp.Union(feature.Shape.Envelope);
                if (dLayerScreenScopeSize > dVertexMapSize)
                    pEvlp.Expand(dLayerScreenScopeSize, dLayerScreenScopeSize, false);
                else
                    pEvlp.Expand(dVertexMapSize, dVertexMapSize, false);

                m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, pEvlp);
                #endregion

                #region 创建要素后调用
                // Listeners are notified only after the feature is stored and the view refresh has
                // been requested.
                if (this.OnFeatureCreated != null)
                    this.OnFeatureCreated(feature);
                #endregion

                // Ready for the next circle.
                m_pNewCircFeedback = null;
            }
            catch (Exception pError)
            {
                // On failure the edit operation is abandoned, the drawing state is cleared and the
                // error is logged rather than shown.
                base.CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.AbortEditOperation();
                m_pNewCircFeedback = null;
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(pError);
            }
        }

        /// <summary>
        /// 键盘按下
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="shift"></param>
        public override void OnKeyDown(int keyCode, int shift)
        {
            if (keyCode == (int)System.Windows.Forms.Keys.Escape)
            {
                // Escape stops and drops a circle in progress without storing anything.
                if (m_pNewCircFeedback != null)
                {
                    m_pNewCircFeedback.Stop();
                    m_pNewCircFeedback = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Raised with each circle feature stored by OnMouseUp.
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;
    }
}
