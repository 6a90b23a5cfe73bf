/*
 * A map tool merges two polyline features, picked with two left clicks, into one new feature. The
 * first click finds and highlights a feature and keeps its geometry in m_FstPLine; while that
 * field is set, the next click picks the second feature. ConnectMode finds the nearest pair of
 * endpoints and rejects pairs farther apart than a fixed tolerance. A dialog then chooses how
 * attributes are carried over. ConnectLine joins the two point sequences, MergeFieldValue copies
 * attributes, and the new feature replaces both originals inside one edit operation. After each
 * merge attempt the highlights are cleared and the picked geometries are reset.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using IXVOTEC.TELVOZO.EditorFramework;
using IXVOTEC.TELVOZO.SubSystemManager;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
    /// <summary>
    /// 合并
    /// </summary>
    public class MapMerge : EditorCmdToolBase
    {
        #region  数据成员
        /// <summary>
        /// Layer cached by CreateMore; features are searched in it and the merged feature is
        /// created in its feature class.
        /// </summary>
        private IFeatureLayer m_Layer;
        /// <summary>
        /// First picked feature; its OID is compared with the second pick, and it is deleted after
        /// a merge.
        /// </summary>
        private IFeature m_FstFeature;
        private IFeature m_SndFeature;
        /// <summary>
        /// Geometry of the first pick's highlight element. Null means the next left click picks the
        /// first feature; non-null means it picks the second.
        /// </summary>
        private IPolyline m_FstPLine;
        /// <summary>
        /// Geometry of the second pick's highlight element, joined after m_FstPLine by ConnectLine.
        /// </summary>
        private IPolyline m_SndPLine;

        #endregion

        #region 构造函数
        public MapMerge()
            : base()
        {
            // Limits the tool to polyline layers, which the endpoint logic below relies on.
            m_SupportFeatLayerType = EnumAllowEditFeatLayerType.POLYLINELAYER;
        }
         #endregion

        /// <summary>
        /// Caches the edited layer that OnMouseDown searches, and posts the usage hint to every
        /// help UI.
        /// </summary>
        public override void CreateMore()
        {
            m_Layer = m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
            foreach (IEditorHelpUI curEditorHelp in m_CurEditorBus.EditorHelpUIList)
            {
                curEditorHelp.OperateResultMsg = "操作提示:先选中要编辑的两个图元,按不同要求进行合并";
            }
        }
 
        public override int Cursor
        {
            // Cursor handle of the resource icon, passed as an int.
            get { return ResIco.wsnormal.Handle.ToInt32(); }
        }

        public override Bitmap GetBitmap
        {
            get { return IXVOTEC.TELVOZO.EditorCommandLib.ResToolbarBmp.合并; }
        }

        public override string Caption
        {
            get { return "合并"; }
        }

        public override int CmdIndex
        {
            get
            {
                return 15;
            }
        }

        public override string ClassName
        {
            get { return "MapMerge"; }
        }

        /// <summary>
        /// Turns the screen position into a map point, replaces it with the snapped hit point when
        /// snapping succeeds, and makes it Z-aware.
        /// </summary>
        public override void OnMouseMove(int button, int shift, int x, int y)
        {
            IPoint pmPoint = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
            GeometrySnapEventArgs pGeoSnapEvent = null;
            if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(pmPoint, out pGeoSnapEvent))
            {
                pmPoint = pGeoSnapEvent.HitPoint;
            }
            // A NaN Z is replaced by 0 so the point has a defined height once it is marked
            // Z-aware.
            if (double.IsNaN(pmPoint.Z)) pmPoint.Z = 0;
            IZAware iZ = (IZAware)pmPoint;
            iZ.ZAware = true;
        }

        public override void OnMouseDown(int button, int shift, int x, int y)
        {
            // Normal and LayerNull reject the click with a message. LayerEditable and any other
            // value fall through to picking.
            switch (m_LayerCanBeEditedControl.LayerEditTypeValue)
            {
                case LayerEditType.Normal:
                case LayerEditType.LayerNull:
                    // Only the first help UI gets the message; the Count check keeps an empty list
                    // from throwing.
                    if (m_CurEditorBus.EditorHelpUIList.Count > 0)
                        m_CurEditorBus.EditorHelpUIList[0].OperateResultMsg = "当前图层不能修改图元";
                    MessageBox.Show("当前图层不能修改图元!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case LayerEditType.LayerEditable:
                default:
                    IPoint point = m_pActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(x, y);
                    GeometrySnapEventArgs pGeoSnapEvent = null;
                    if (m_CurEditorBus.CurSnappingUIControl.CurDefaultSnapAgentEnvironment.SnapPoint(point, out pGeoSnapEvent))
                    {
                        point = pGeoSnapEvent.HitPoint;
                    }
                    if (double.IsNaN(point.Z)) point.Z = 0;
                    IZAware iZ = (IZAware)point;
                    iZ.ZAware = true;
                    // Only the left button (1) picks; other buttons do nothing beyond preparing
                    // the point.
                    if (button == 1)//按左键
                    {
                        // The search tolerance scales with zoom: a view 1000 map units wide gives
                        // 1000 / 200 = 5.
                        double tol = m_pActiveView.Extent.Width / 200;
                        IElement curElement = null;
                        if (m_FstPLine == null)
                        {
                            m_FstFeature = CommonUtil.FindFeatureByLayer(tol, m_pActiveView, point, m_Layer);
                            curElement = CommonUtil.CreateFeatureElement(m_FstFeature, point, m_pActiveView, false);
                            m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, curElement, null);
                            //判断此图元能否编辑
                            if (!(m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_FstFeature)))
                            {
                                // The break leaves m_FstPLine null, so the next click again picks
                                // a first feature.
                                MessageBox.Show("此图元不能修改!", "系统提示", MessageBoxButtons.OK); break;
                            }
                            // The highlight geometry becomes the first line; "as" yields null if
                            // it is not a polyline.
                            m_FstPLine = curElement.Geometry as IPolyline;
                        }
                        else
                        {
                            m_SndFeature = CommonUtil.FindFeatureByLayer(tol, m_pActiveView, point, m_Layer);
                            curElement = CommonUtil.CreateFeatureElement(m_SndFeature, point, m_pActiveView, false);
                            m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, curElement, null);
                            //判断此图元能否编辑
                            if (!(m_LayerCanBeEditedControl.IsInputFeatureCanBeEdited(m_SndFeature)))
                            {
                                // The break keeps m_FstPLine, so the next click retries only the
                                // second pick.
                                MessageBox.Show("此图元不能修改!", "系统提示", MessageBoxButtons.OK); break;
                            }
                            m_SndPLine = curElement.Geometry as IPolyline;
                            // Clicking the same feature twice clears the graphics, redraws both
                            // areas and resets the picks without merging.
                            if (m_FstFeature.OID == m_SndFeature.OID)
                            {
                                System.Windows.Forms.MessageBox.Show("对不起，你选择了同一个图元，不符合合并条件，请重选！");
                                m_pActiveView.GraphicsContainer.DeleteAllElements();
                                // The redraw area is the line's envelope grown by a layer-specific
                                // size, so symbols drawn beyond the bare geometry are repainted
                                // too.
                                IEnvelope pEnv = new EnvelopeClass();
                                IGeoFeatureLayer pGLayer = (IGeoFeatureLayer)m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                                double expandSize = CommonUtil.GetLayerRefreshExpandSize(pGLayer, m_pMap);
                                pEnv.Union(m_FstPLine.Envelope);
                                pEnv.Expand(expandSize, expandSize, false);
                                m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pEnv);

                                // The second line's area is redrawn in a separate call rather than
                                // merged into one envelope.
                                pEnv = m_SndPLine.Envelope;
                                pEnv.Expand(expandSize, expandSize, false);
                                m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pEnv);

                                m_FstPLine = null;
                                m_SndPLine = null;
                                return;
                            }

                            //节点捕捉之后，判断两线段端点距离,确定合并类型
                            if (null != m_SndPLine)
                            {
                                // The endpoint tolerance is a fixed 5 map units, unlike the pick
                                // tolerance, which scales with the view.
                                double tol1 = 5;
                                string connMode = ConnectMode(m_FstPLine, m_SndPLine, tol1);
                                // "NO" means no endpoint pair lies within tol1; any other value is
                                // the code that ConnectLine understands.
                                if (connMode != "NO")
                                {
                                    // The mode stays -1 unless the dialog returns OK, so
                                    // cancelling skips the merge but still runs the cleanup below.
                                    int iMergeMode = -1;
                                    FrmSelectFea pFrm = new FrmSelectFea(m_FstFeature, m_SndFeature, m_pMap);
                                    if (pFrm.ShowDialog() == DialogResult.OK)
                                    {
                                        iMergeMode = pFrm.m_ReturnModel;
                                    }
                                    pFrm.Dispose();

                                    if (iMergeMode != -1)
                                    {
                                        if (DialogResult.Yes == MessageBox.Show("你确信要这两个图元吗？", "系统提示！", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
                                        {
                                            // This new Z-aware polyline is replaced at once by the
                                            // result of ConnectLine.
                                            IPolyline pLine = new PolylineClass();
                                            IZAware zAware = pLine as IZAware;
                                            zAware.ZAware = true;
                                            // ConnectLine may reverse m_FstPLine and m_SndPLine in
                                            // place. Their envelopes, used for the redraw below,
                                            // are not changed by that.
                                            pLine = ConnectLine(m_FstPLine, m_SndPLine, connMode);
                                            // Creating the new feature and deleting both originals
                                            // fall between Start and StopEditOperation, so they
                                            // form one edit operation.
                                            m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StartEditOperation();
                                            IFeature pNewFea = m_Layer.FeatureClass.CreateFeature();
                                            // Attributes are copied before the shape is set, and
                                            // Store writes both together.
                                            MergeFieldValue(m_FstFeature, m_SndFeature, pNewFea, iMergeMode);
                                            pNewFea.Shape = pLine;
                                            pNewFea.Store();

                                            m_FstFeature.Delete();
                                            m_SndFeature.Delete();
                                            m_CurEditorBus.CurEditorControllerUI.CurWorkspaceEdit.StopEditOperation();
                                        }
                                    }
                                }
                                else System.Windows.Forms.MessageBox.Show("对不起，两图元相距太远，不符合合并条件，请重选！");

                                // The cleanup runs after a merge, a cancel or a too-far rejection
                                // alike: graphics are cleared, both areas redrawn and the picks
                                // reset.
                                m_pActiveView.GraphicsContainer.DeleteAllElements();
                                IEnvelope pEnv = new EnvelopeClass();
                                IGeoFeatureLayer pGLayer = (IGeoFeatureLayer)m_CurEditorBus.CurEditorControllerUI.CurEditedFeatLayer;
                                double expandSize = CommonUtil.GetLayerRefreshExpandSize(pGLayer, m_pMap);
                                pEnv.Union(m_FstPLine.Envelope);
                                pEnv.Expand(expandSize, expandSize, false);
                                m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pEnv);

                                pEnv = m_SndPLine.Envelope;
                                pEnv.Expand(expandSize, expandSize, false);
                                m_pActiveView.PartialRefresh(ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGeography | ESRI.ArcGIS.Carto.esriViewDrawPhase.esriViewGraphics, null, pEnv);

                                // Resetting both geometries makes the next click start a new pair;
                                // the feature fields are simply overwritten by later picks.
                                m_FstPLine = null;
                                m_SndPLine = null;
                            }
                        }
                    }
                    break;
            }
        }
 
        /// <summary>
        /// 判断两线端点的关系
        /// </summary>
        /// <param name="pLine1"></param>
        /// <param name="pLine2"></param>
        /// <returns></returns>
        private string ConnectMode(IPolyline pLine1, IPolyline pLine2, double pDis)
        {
            string returnResult="NO";
            double d;
            // Four endpoint distances are stored in the order FF, TF, TT, FT; the index of the
            // smallest maps to the switch below.
            ArrayList al = new ArrayList();
            // The distance is planar, using X and Y only; Z is ignored.
            d = Math.Sqrt(Math.Pow((pLine1.FromPoint.X - pLine2.FromPoint.X), 2) + Math.Pow((pLine1.FromPoint.Y - pLine2.FromPoint.Y), 2));
            al.Add(d);
            d = Math.Sqrt(Math.Pow((pLine1.ToPoint.X - pLine2.FromPoint.X), 2) + Math.Pow((pLine1.ToPoint.Y - pLine2.FromPoint.Y), 2));
            al.Add(d);
            d = Math.Sqrt(Math.Pow((pLine1.ToPoint.X - pLine2.ToPoint.X), 2) + Math.Pow((pLine1.ToPoint.Y - pLine2.ToPoint.Y), 2));
            al.Add(d);
            d = Math.Sqrt(Math.Pow((pLine1.FromPoint.X - pLine2.ToPoint.X), 2) + Math.Pow((pLine1.FromPoint.Y - pLine2.ToPoint.Y), 2));
            al.Add(d);

            int min = 0;
            double dis1 = (double)al[0];
            // The loop uses <=, so on a tie the later index wins. For distances [2, 2, 7, 9], min
            // becomes 1, giving "TF".
            for (int i = 0; i < al.Count; i++)
            {
                d = (double)al[i];
                if (d <= dis1)
                {
                    dis1 = d;
                    min = i;
                }
            }

            // Only a distance greater than pDis is rejected. With pDis 5, a nearest distance of
            // exactly 5 is still accepted.
            if (dis1 > pDis)
            {
                return "NO";
            }

            switch (min)
            {
                case 0: returnResult = "FF"; break;
                case 1: returnResult = "TF"; break;
                case 2: returnResult = "TT"; break;
                case 3: returnResult = "FT"; break;
            }
            return returnResult;
        }

        /// <summary>
        /// 给属性赋值
        /// </summary>
        /// <param name="pFea1"></param>
        /// <param name="pFea2"></param>
        /// <param name="pNewFea"></param>
        /// <param name="pMergeMode">合并类型</param>
        private void MergeFieldValue(IFeature pFea1, IFeature pFea2, IFeature pNewFea, int pMergeMode)
        {
            // Mode 2 copies nothing, so the new feature keeps the feature class's default
            // attribute values.
            if (pMergeMode == 2) //属性不合并
            {
                return;
            }

            IFeature tempFea;
            // Mode 0 takes attributes from the first feature; any other mode, 1 included, takes
            // them from the second.
            if (pMergeMode == 0)
            {
                tempFea = pFea1;
            }
            else
            {
                tempFea = pFea2;
            }
            try
            {
                // Values are copied by field index. This lines up because the new feature comes
                // from the same feature class, m_Layer.FeatureClass, in which both originals were
                // found.
                for (int i = 0; i < tempFea.Fields.FieldCount; i++)
                {
                    string fieldName = tempFea.Fields.get_Field(i).Name;
                    fieldName = fieldName.ToUpper();
                    // Uppercasing makes the name check case-insensitive. The object id and shape
                    // fields are skipped because the shape is set separately; all other fields are
                    // copied.
                    if (fieldName == "OBJECTID" || fieldName == "SHAPE" || fieldName == "SHAPE.LEN") //ID不赋值
                    {
                        continue;
                    }
                    pNewFea.set_Value(i, tempFea.get_Value(i));
                }
            }
            catch (Exception ex)
            {
                // An exception stops copying the remaining fields. It is logged and not rethrown,
                // so the merge goes on with the attributes copied so far.
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
            }
        }

        /// <summary>
        /// 两线连接处理
        /// </summary>
        /// <param name="pLine1"></param>
        /// <param name="pLine2"></param>
        /// <param name="pConnMode"></param>
        /// <returns></returns>
        private IPolyline ConnectLine(IPolyline pLine1, IPolyline pLine2, string pConnMode)
        {
            IPolyline pLine = new PolylineClass();//最终返回
            IPolyline pTempLine1 = new PolylineClass();//保存pLine1
            IPolyline pTempLine2 = new PolylineClass();//保存pLine2

            IPointCollection pPnts = new PolylineClass();
            IPointCollection pPnts1;
            IZAware zAware = pLine as IZAware;
            zAware.ZAware = true;
            zAware = pPnts as IZAware;
            zAware.ZAware = true;

            IPoint pPnt1 = new PointClass();
            IPoint pPnt2 = new PointClass();
            zAware = pPnt1 as IZAware;
            zAware.ZAware = true;
            zAware = pPnt2 as IZAware;
            zAware.ZAware = true;
            zAware = pTempLine1 as IZAware;
            zAware.ZAware = true;
            zAware = pTempLine2 as IZAware;
            zAware.ZAware = true;

            if (pConnMode == "FF")
            {
                pPnt1 = pLine1.FromPoint;
                pPnt2 = pLine2.FromPoint;
                // Assignment shares the reference, so ReverseOrientation changes the caller's
                // polyline itself.
                pTempLine1 = pLine1;
                pTempLine1.ReverseOrientation();
                pTempLine2 = pLine2;
            }
            else if (pConnMode == "FT")
            {
                pPnt1 = pLine1.FromPoint;
                pPnt2 = pLine2.ToPoint;
                pTempLine1 = pLine1;
                pTempLine1.ReverseOrientation();
                pTempLine2 = pLine2;
                pTempLine2.ReverseOrientation();
            }
            else if (pConnMode == "TF")
            {
                pPnt1 = pLine1.ToPoint;
                pPnt2 = pLine2.FromPoint;
                pTempLine1 = pLine1;
                pTempLine2 = pLine2;
            }
            else if (pConnMode == "TT")
            {
                pPnt1 = pLine1.ToPoint;
                pPnt2 = pLine2.ToPoint;
                pTempLine1 = pLine1;
                pTempLine2 = pLine2;
                pTempLine2.ReverseOrientation();
            }
            // Type.Missing fills the "before" argument, so only the "after" index places each
            // point.
            object missing = Type.Missing;

            pPnts1 = pTempLine1 as IPointCollection;
            int i;
            for (i = 0; i < pPnts1.PointCount; i++)
            {
                object objAfter = i - 1;
                pPnts.AddPoint(pPnts1.get_Point(i), ref missing, ref objAfter);
            }
            int index = i - 1;
            pPnts1 = pTempLine2 as IPointCollection;
            for (i = 1; i < pPnts1.PointCount; i++)
            {
                object objAfter = index + i - 1;
                pPnts.AddPoint(pPnts1.get_Point(i), ref missing, ref objAfter);
            }
            // The accumulated point collection is returned as the merged polyline.
            pLine = pPnts as IPolyline;
           
            return pLine;
        }
    }
}
