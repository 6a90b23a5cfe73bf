/*
 * Lets the user draw a circular-arc polyline feature in the edited polyline layer. Two clicks fix
 * the arc's end points. Then either a third click or the coordinate form's OK button fixes a point
 * the arc passes through. OnMouseDown collects snapped, Z-aware points in m_pArrayPoint. Once two
 * points are held, OnMouseMove rebuilds the arc through the cursor on every move, shows it with
 * m_pArcLineFeedback and copies the cursor position into m_frmPointCoor. A third click stores the
 * preview's current line, while OKBUTTON_Click builds the arc from the typed coordinates; both
 * insert the feature inside one edit operation, raise OnFeatureCreated and reset the point list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
//EditorFramework类库的路径
using IXVOTEC.TELVOZO.EditorFramework;

using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 根据输入的点绘制一个弧线对象
    /// </summary>
    public class MapDrawArc : EditorCmdToolBase
    {

        /*帮助类对象*/
        #region "帮助类对象"

        //用来存放鼠标点击后生成的点
        private IArray m_pArrayPoint = null;
        //画圆过程中的弧线的过程，用来画过程图示使用。
        private IMoveLineFeedback m_pArcLineFeedback = null;

        /// <summary>
        /// Created with the tool so the OK button can be wired in the constructor; OnMouseDown
        /// replaces it with a fresh, rewired instance at each second point, and Deactivate sets it
        /// to null.
        /// </summary>
        private frmPointCoor m_frmPointCoor = new frmPointCoor();

        #endregion

        #region "属性及方法及方法注释"

        /// <summary>
        /// 新构建的图元达到要求之后,触发给外部调用
        /// </summary>
        public override event CreateFeatureDele OnFeatureCreated;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MapDrawArc()
            : base()
        {
            // Declares polyline layers as the layer type this tool supports.
            this.m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;

            // Only this first instance is wired here; replacement forms are wired where
            // OnMouseDown creates them.
            m_frmPointCoor.OKBUTTON.Click += new EventHandler(OKBUTTON_Click);
        }

        private void OKBUTTON_Click(object sender, EventArgs e)
        {
            try
            {
                // Both typed coordinates must be at least 0.00001, so zero or negative values such
                // as X = -12.5 are rejected with a message and the form stays open for correction.
                if (m_frmPointCoor.CoorX < 0.00001)
                {
                    MessageBox.Show("X坐标输入有误！", Application.ProductName, MessageBoxButtons.OK);
                    return;
                }
                if (m_frmPointCoor.CoorY < 0.00001)
                {
                    MessageBox.Show("Y坐标输入有误！", Application.ProductName, MessageBoxButtons.OK);
                    return;
                }

                IPoint vPoint = new PointClass();
                vPoint.X = m_frmPointCoor.CoorX;
                vPoint.Y = m_frmPointCoor.CoorY;

                // The typed point is the middle argument, so the arc runs from the first clicked
                // point through (X, Y) to the second clicked point.
                IConstructCircularArc vConstructArc = new CircularArcClass();
                vConstructArc.ConstructThreePoints((IPoint)m_pArrayPoint.get_Element(0), vPoint, (IPoint)m_pArrayPoint.get_Element(1), true);

                ICircularArc pCircularArc = (ICircularArc)vConstructArc;

                ISegmentCollection vSegColl = new PolylineClass();

                // Passing Missing.Value for both optional position arguments appends the arc as
                // the only segment of the new polyline.
                object o = System.Reflection.Missing.Value;

                vSegColl.AddSegment((ISegment)pCircularArc, ref o, ref o);

                // The insert goes ahead only when both end points exist and a preview is running;
                // the preview is stopped so the rubber-band drawing ends before the feature is
                // stored.
                if (m_pArrayPoint.Count < 2) return;
                if (this.m_pArcLineFeedback == null) return;

                m_pArcLineFeedback.Stop();
                IPolyline vLine = (IPolyline)vSegColl;

                if (vLine == null)
                {
                    return;
                }

                // The line is made Z-aware with every vertex at Z = 0, matching the Z handling of
                // clicked points in OnMouseDown.
                IZAware pZAware = (IZAware)vLine;
                pZAware.ZAware = true;

                IZ vLineZ = (IZ)vLine;
                vLineZ.SetConstantZ(0);

                // Creating the feature, setting its shape and default attributes and storing it
                // are grouped into one edit operation, so the insert forms a single undoable step.
                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                IFeature vFeature = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer.FeatureClass.CreateFeature();
                vFeature.Shape = vLine;

                CommonUtil.SetFeatureDefaultValue(vFeature);

                vFeature.Store();

                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                // Listeners receive the feature only after it is stored and the edit operation is
                // closed.
                if (this.OnFeatureCreated != null) this.OnFeatureCreated(vFeature);

                // With the feedback cleared, the next preview in OnMouseMove creates a new
                // MoveLineFeedback instead of stopping an old one.
                this.m_pArcLineFeedback = null;

                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, vLine.Envelope);

                // Closing the form and replacing the point list return the tool to its zero-point
                // state; the next second click creates a new form.
                m_frmPointCoor.Close();
                m_pArrayPoint = new ArrayClass();
            }
            catch (Exception ex)
            {
                // On any failure the collected points are dropped and the form closed, so drawing
                // restarts from the first click; the exception is logged, not rethrown.
                m_pArrayPoint = new ArrayClass();
                if (m_frmPointCoor != null)
                {
                    m_frmPointCoor.Close();
                }
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        /// <summary>
        /// Each session starts with an empty point list, and the usage hint is written to every
        /// registered help panel.
        /// </summary>
        public override void CreateMore()
        {
            m_pArrayPoint = new ArrayClass();

            foreach (IEditorHelpUI vHelp in m_CurEditorBus.EditorHelpUIList)
            {
                vHelp.OperateResultMsg = "操作提示:先单击鼠标左键确定弧的两个点,再移动鼠标调整弧的大小,最后双击鼠标左键确定并保存";
            }
        }
        #endregion

        #region "公共类属性"

        /// <summary>
        /// 光标位图
        /// </summary>
        public override int Cursor
        {
            get
            {
                // The cursor is given as the native handle of an icon resource, converted to int.
                return ResIco.newico.Handle.ToInt32();
            }
        }

        /// <summary>
        /// 按钮位图
        /// </summary>
        public override Bitmap GetBitmap
        {
            get
            {
                return ResToolbarBmp.绘制弧线;
            }
        }

        /// <summary>
        /// 按钮文字
        /// </summary>
        public override string Caption
        {
            get
            {
                return "绘制弧线";
            }
        }

        /// <summary>
        /// 命令类名
        /// </summary>
        public override string ClassName
        {
            get
            {
                return "MapDrawArc";
            }
        }

        public override int CmdIndex
        {
            get
            {
                return 5;
            }
        }
        #endregion

        #region "方法重载"

        /// <summary>
        /// 鼠标点击响应事件
        /// </summary>
        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            try
            {
                // The Normal and LayerNull edit states reject drawing with a message; every other
                // state handles the click.
                switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
                {
                    case LayerEditType.Normal:
                    case LayerEditType.LayerNull:

                        if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                            this.m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能新建图元";

                        MessageBox.Show(@"当前图层不能新建图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    default:
                        // The screen position is converted to map coordinates and replaced by the
                        // snap hit point whenever the snapping environment finds one.
                        IPoint pPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                        GeometrySnapEventArgs pSnapArg = null;

                        if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapArg))
                            pPoint = pSnapArg.HitPoint;

                        // A missing (NaN) Z becomes 0 and the point is made Z-aware, so it fits
                        // the Z-aware arc built later.
                        if (double.IsNaN(pPoint.Z)) pPoint.Z = 0;

                        IZAware pZAware = (IZAware)pPoint;
                        pZAware.ZAware = true;

                        // At most three points are held. When a third point is left behind by an
                        // aborted store, clicks are ignored until OnMouseMove removes it.
                        if (m_pArrayPoint.Count < 3)
                        {
                            m_pArrayPoint.Add(pPoint);
                            CommonUtil.DrawPoint(pPoint, m_pActiveView);

                            // At the second point, any old form is disposed and a new one is
                            // created, wired to OKBUTTON_Click and shown owned by the parent form;
                            // OnMouseMove then keeps its X and Y fields filled with the cursor
                            // position.
                            if (m_pArrayPoint.Count == 2)
                            {
                                if (m_frmPointCoor != null) m_frmPointCoor.Dispose();
                                m_frmPointCoor = new frmPointCoor();
                                m_frmPointCoor.OKBUTTON.Click += new EventHandler(OKBUTTON_Click);
                                m_frmPointCoor.Show(this.m_ParentForm);
                            }
                            // The third click's own position does not shape the feature: the
                            // stored line is the arc last built in OnMouseMove and returned by
                            // Stop. If no preview exists yet (no mouse move since the second
                            // click), nothing is stored and the three points stay until the next
                            // move drops the third.
                            if (m_pArrayPoint.Count == 3)
                            {

                                IPolyline vLine = m_pArcLineFeedback == null ? null : m_pArcLineFeedback.Stop();

                                if (vLine == null)
                                {
                                    m_pArcLineFeedback = null;
                                    return;
                                }

                                pZAware = (IZAware)vLine;
                                pZAware.ZAware = true;

                                IZ vLineZ = (IZ)vLine;
                                vLineZ.SetConstantZ(0);

                                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();

                                IFeature vFeature = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer.FeatureClass.CreateFeature();
                                vFeature.Shape = vLine;

                                CommonUtil.SetFeatureDefaultValue(vFeature);

                                vFeature.Store();

                                m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();

                                if (this.OnFeatureCreated != null)
                                    this.OnFeatureCreated(vFeature);

                                IEnvelope vEnv = new EnvelopeClass();

                                IFeatureLayer vEditLayer = this.m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                                // The refresh area grows by the larger of the layer's refresh
                                // margin and half the vertex size in map units; for example, a
                                // margin of 2 and a half vertex size of 5 expand each side by 5.
                                double vExpandSize = CommonUtil.GetLayerRefreshExpandSize(vEditLayer as IGeoFeatureLayer, m_pMap);

                                double vVertexMapSize = CommonUtil.GetVertexMapSize(this.m_pMap) / 2;

                                vEnv.Union(vFeature.Shape.Envelope);

                                if (vExpandSize > vVertexMapSize)
                                    vEnv.Expand(vExpandSize, vExpandSize, false);
                                else
                                    vEnv.Expand(vVertexMapSize, vVertexMapSize, false);
                                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, vEnv);

                                this.m_pArcLineFeedback = null;

                                // The form is hidden rather than closed, and the point list is
                                // replaced so the next click starts a new arc.
                                m_frmPointCoor.Hide();
                                m_pArrayPoint = new ArrayClass();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                m_pArrayPoint = new ArrayClass();
                if (m_frmPointCoor != null)
                {
                    m_frmPointCoor.Close();
                }
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }

        }

        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            try
            {
                ESRI.ArcGIS.Geometry.IPoint pPoint = this.m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);

                GeometrySnapEventArgs pSnapArg = null;

                if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pPoint, out pSnapArg))
                {

                    pPoint = pSnapArg.HitPoint;

                }

                // A third point left by OnMouseDown is dropped, so the cursor again serves as the
                // arc's middle point and the next click can complete the arc.
                if (m_pArrayPoint.Count == 3)
                    m_pArrayPoint.Remove(2);
                if (m_pArrayPoint.Count == 2)
                {
                    IConstructCircularArc vConstructArc = new CircularArcClass();
                    // The form mirrors the live cursor position and is shown again if it was
                    // hidden, letting the user overwrite the values and press OK instead of
                    // clicking.
                    m_frmPointCoor.CoorX = pPoint.X;
                    m_frmPointCoor.CoorY = pPoint.Y;
                    if (!m_frmPointCoor.Visible) m_frmPointCoor.Show(this.m_ParentForm);
                    // The arc runs from the first click through the cursor to the second click.
                    vConstructArc.ConstructThreePoints((IPoint)m_pArrayPoint.get_Element(0), pPoint, (IPoint)m_pArrayPoint.get_Element(1), true);

                    ICircularArc pCircularArc = (ICircularArc)vConstructArc;

                    ISegmentCollection vSegColl = new PolylineClass();

                    object o = System.Reflection.Missing.Value;

                    vSegColl.AddSegment((ISegment)pCircularArc, ref o, ref o);

                    IPolyline vPolyline = (IPolyline)vSegColl;

                    // The first preview creates a feedback bound to the screen display; later
                    // moves stop it and restart it with the new polyline, anchored at the first
                    // click.
                    if (this.m_pArcLineFeedback == null)
                    {
                        this.m_pArcLineFeedback = new MoveLineFeedbackClass();
                        this.m_pArcLineFeedback.Display = this.m_pActiveView.ScreenDisplay;
                    }
                    else
                    {
                        this.m_pArcLineFeedback.Stop();
                    }
                    IPoint pFromPoint = (IPoint)m_pArrayPoint.get_Element(0);
                    this.m_pArcLineFeedback.Start(vPolyline, pFromPoint);
                }

            }
            catch (Exception ex)
            {
            }

        }

        public override void OnKeyDown(int keyCode, int shift)
        {
            // Escape clears every graphics element, refreshes the whole view, stops the preview,
            // hides the form and empties the point list, so drawing restarts from the first click.
            if (keyCode == (int)Keys.Escape)
            {
                this.m_pActiveView.GraphicsContainer.DeleteAllElements();
                this.m_pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, null);
                if (this.m_pArcLineFeedback != null) this.m_pArcLineFeedback.Stop();
                if (m_frmPointCoor != null) m_frmPointCoor.Hide();
                this.m_pArcLineFeedback = null;
                this.m_pArrayPoint = new ArrayClass();
            }
        }

        public override bool Deactivate()
        {
            // Once the reference is dropped, OnMouseDown creates a new form at the next second
            // point.
            if (m_frmPointCoor != null) m_frmPointCoor.Close();
            m_frmPointCoor = null;
            return true;
        }
        #endregion

    }
}
