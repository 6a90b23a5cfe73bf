/*
 * Static helpers for map editing tools. They build named graphic elements from geometries and add
 * them to the view's graphics container, and flash or highlight geometries directly on the screen
 * display. They also preview a geometry's vertices on a printed page, find the first feature that
 * intersects a small box around a point, fill a feature's non-system fields with defaults, and
 * convert symbol sizes in points to map distances. DrawGraphic is the shared builder:
 * CreateFeatureElement and DrawVertex go through it, so its colour, size and style arguments
 * decide how those temporary graphics look. The two size conversions share one formula and prefer
 * the reference scale over the current scale.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.SystemUI;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
	///  <summary>
	///  Editor模块公共方法
	///  </summary>
	public static class CommonUtil
    {
        /// <summary>
        /// Format pattern with three zero placeholders, so an integer is padded to at least three
        /// digits, e.g. 7.ToString("000") gives "007".
        /// </summary>
        public const string CPointCoorFormat = "000";

        /// <summary>
        /// SetFeatureDefaultValue compares upper-cased field names against these four exactly, so a
        /// length or area field spelled another way, e.g. SHAPE_LENGTH, is not skipped.
        /// </summary>
        public const string CObjectFieldName = "OBJECTID";
        public const string CShapeFieldName = "SHAPE";
        public const string CShapeLenFieldName = "SHAPE.LEN";
        public const string CShapeAreaFieldName = "SHAPE.AREA";

        /// <summary>
        /// Vertex marker size in points: DrawVertex passes it straight to DrawGraphic, and
        /// GetVertexMapSize converts it to a map distance.
        /// </summary>
        public const int CVertexSize = 10;

        ///  <summary>
        ///  创建要素临时成图对象
        ///  </summary>        
        ///  <param name="pFeature">正在编辑的要素</param>
        ///  <param name="pPoint">正在捕捉中的鼠标位置点</param> 
        ///  <param name="pActiveView">当前地图视图</param> 
        ///  <param name="IsNew">是否新创建要素</param> 
        public static IElement CreateFeatureElement(IFeature pFeature, IPoint pPoint, IActiveView pActiveView, bool IsNew)
        {
            // A new feature has no shape yet, so only the snapped point is drawn. An existing
            // feature is drawn from its shape copy. Both use orange (255,125,0), size 1 and style
            // code 4, which DrawGraphic casts to the style enum for the geometry type.
            IElement elem = null;
            if (IsNew == true)
            {
                //用传入的点生成一个符号
                elem = CommonUtil.DrawGraphic(pActiveView, pPoint, null, 255, 125, 0, 1, 4, "NewElement");
            }
            else
            {
                // The element name is "ele" plus the OID, e.g. OID 42 gives "ele42", so each
                // feature's element can be told apart in the graphics container.
                IGeometry geo = pFeature.ShapeCopy;
                if (geo != null)
                {
                    //根据当前要素的几何图形生成一个成图对象
                    elem = CommonUtil.DrawGraphic(pActiveView, geo, null, 255, 125, 0, 1, 4, "ele" + pFeature.OID);
                }
                else
                {
                    // After this message the method returns null, so callers must handle a null
                    // element.
                    MessageBox.Show("当前选中要素的几何图形为空！");
                }
            }

            return elem;
        }

        ///  <summary>
        ///  地图闪烁要素
        ///  </summary>        
        ///  <param name="pGeo">几何对象</param>   
        ///  <param name="pAView">当前地图视图</param> 
        public static void FlashGeometry(IGeometry pGeo, IActiveView pAView)
        {
            // All drawing goes to the view's live screen display, because the new object is
            // replaced on the next line.
            IScreenDisplay screenDis = new ScreenDisplayClass();
            screenDis = pAView.ScreenDisplay;

            IRgbColor rgbColor = new RgbColorClass();
            // Only the green channel is set to 150. This one colour object is shared by all three
            // branches below.
            rgbColor.Green = 150;

            // Milliseconds to wait between the draw and the erase. The width is the line width
            // and, times 3, the point marker size (6).
            long delayed = 500;
            long width = 2;

            // The current cache is saved and drawing bypasses all caches, so the flash reaches the
            // window without being stored. The saved value is restored after FinishDrawing.
            short iOldActiveCache = screenDis.ActiveCache;
            screenDis.ActiveCache = (short)esriScreenCache.esriNoScreenCache;

            screenDis.StartDrawing(screenDis.hDC, (short)esriScreenCache.esriNoScreenCache);

            // Every symbol below uses the NotXOrPen raster op. Drawing the same geometry twice
            // with it restores the original pixels, so the second draw after the sleep erases the
            // first. Other geometry types draw nothing but still get the refresh at the end.
            if (pGeo.GeometryType == esriGeometryType.esriGeometryPolyline)
            {
                ICartographicLineSymbol pCarLineSymbol = new CartographicLineSymbolClass();

                //创建箭头，以便查看起始坐标方向
                IArrowMarkerSymbol pArrowMarker = new ArrowMarkerSymbolClass();
                // The arrow shares the flash colour and the same raster op, so the arrowheads are
                // also erased by being drawn a second time.
                pArrowMarker.Style = esriArrowMarkerStyle.esriAMSPlain;
                pArrowMarker.Size = 12;
                pArrowMarker.Color = rgbColor;

                ISymbol symbol = (ISymbol)pArrowMarker;
                symbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;

                ILineProperties lineProperties = (ILineProperties)pCarLineSymbol;
                ILineDecoration linedecoration = new LineDecorationClass();
                ISimpleLineDecorationElement simpleLine = new SimpleLineDecorationElementClass();
                // Rotate aligns the arrow with the line direction. Position 1 is the end of the
                // line on a 0 to 1 scale, so the arrow shows which way the line runs from its
                // start.
                simpleLine.Rotate = true;
                simpleLine.MarkerSymbol = (IMarkerSymbol)pArrowMarker;
                simpleLine.AddPosition(1);
                linedecoration.AddElement((ILineDecorationElement)simpleLine);

                //符号也进行相应设置
                symbol = (ISymbol)pCarLineSymbol;
                symbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                pCarLineSymbol.Width = width;   //线宽
                pCarLineSymbol.Color = rgbColor;   //设置颜色
                // Only the line symbol is set on the display. The arrow decoration is drawn
                // separately through the device context and display transformation on the next
                // calls.
                screenDis.SetSymbol(symbol);   //附加

                //绘出选中线
                screenDis.DrawPolyline(pGeo);

                //设置箭头符号并画出
                linedecoration.Draw(screenDis.hDC, screenDis.DisplayTransformation, pGeo);

                //暂停一段时间
                System.Threading.Thread.Sleep((int)delayed);   //延时
                // This second pass of the line and arrows with the same XOR op undoes the first,
                // ending the flash.
                screenDis.DrawPolyline(pGeo);

                linedecoration.Draw(screenDis.hDC, screenDis.DisplayTransformation, pGeo);
            }
            else if (pGeo.GeometryType == esriGeometryType.esriGeometryPolygon)
            {
                ISimpleFillSymbol fillPolygonSymbol = new SimpleFillSymbolClass();

                ISymbol symbol = (ISymbol)fillPolygonSymbol;
                symbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                fillPolygonSymbol.Color = rgbColor;
                screenDis.SetSymbol((ISymbol)fillPolygonSymbol);
                screenDis.DrawPolygon(pGeo);

                //暂停一段时间
                System.Threading.Thread.Sleep((int)delayed);   //延时
                screenDis.DrawPolygon(pGeo);
            }
            else if (pGeo.GeometryType == esriGeometryType.esriGeometryPoint)
            {
                ISimpleMarkerSymbol markerSymbol = new SimpleMarkerSymbolClass();

                ISymbol symbol = (ISymbol)markerSymbol;
                symbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                markerSymbol.Color = rgbColor;
                // 2 * 3 gives a 6-point marker.
                markerSymbol.Size = width * 3;
                screenDis.SetSymbol((ISymbol)markerSymbol);
                screenDis.DrawPoint(pGeo);

                //暂停一段时间
                System.Threading.Thread.Sleep((int)delayed);
                screenDis.DrawPoint(pGeo);
            }

            // Refresh repaints the whole view after the cache is restored, which also clears any
            // pixels the XOR passes left behind.
            screenDis.FinishDrawing();
            screenDis.ActiveCache = iOldActiveCache;
            pAView.Refresh();
        }


        ///  <summary>
        ///  在视图中画一个地物对象
        ///  </summary>        
        ///  <param name="onAView">当前地图视图</param>   
        ///  <param name="inGeometry">几何对象</param>   
        ///  <param name="setSymbol">要格式化的符号(默认为空，传入将不会根据下面输入的颜色等设置符号)</param>  
        ///  <param name="colorR">生成成图对象的颜色R值</param> 
        ///  <param name="colorG">生成成图对象的颜色G值</param> 
        ///  <param name="colorB">生成成图对象的颜色B值</param> 
        ///  <param name="symbolSize">生成成图对象的大小</param> 
        ///  <param name="symbolStyle">生成成图对象的样式</param> 
        ///  <param name="symbolElementName">生成成图对象的名称</param>
        ///  <returns>返回要素的成图对象（IElement）</returns>        
        public static IElement DrawGraphic(IActiveView onAView, IGeometry inGeometry, ISymbol setSymbol,
            int colorR, int colorG, int colorB, double symbolSize, long symbolStyle, string symbolElementName)
        {
            // A null geometry returns null and nothing is added to the container.
            if (inGeometry == null)
                return null;
            IElement element = null;
            ISymbol sSymbol;
            // This colour is only used when no ready-made symbol is passed in.
            IRgbColor sColor = new RgbColorClass();
            sColor.Red = colorR;
            sColor.Green = colorG;
            sColor.Blue = colorB;

            // Only point, polyline and polygon build an element. Any other type leaves the element
            // null, and the method returns null at the check below without adding anything.
            switch (inGeometry.GeometryType)
            {
                case esriGeometryType.esriGeometryPoint:
                    if (setSymbol == null)
                    {
                        ISimpleMarkerSymbol pSMS = new SimpleMarkerSymbolClass();
                        pSMS.Color = sColor;
                        pSMS.Size = symbolSize;
                        // The same numeric style code is cast to a different enum per geometry
                        // type, so a single code such as 4 means a different style for markers,
                        // lines and fills.
                        pSMS.Style = (esriSimpleMarkerStyle)symbolStyle;
                        sSymbol = (ISymbol)pSMS;
                    }
                    else
                        sSymbol = setSymbol;

                    element = new MarkerElementClass();
                    IMarkerElement markerEle = (IMarkerElement)element;
                    // A passed-in symbol must match the geometry: a marker symbol for points, a
                    // line symbol for polylines, a fill symbol for polygons. Otherwise the cast
                    // throws InvalidCastException.
                    markerEle.Symbol = (IMarkerSymbol)sSymbol;
                    element.Geometry = inGeometry;
                    break;
                case esriGeometryType.esriGeometryPolyline:
                    if (setSymbol == null)
                    {
                        ISimpleLineSymbol pSLS = new SimpleLineSymbolClass();
                        pSLS.Color = sColor;
                        pSLS.Width = symbolSize;
                        pSLS.Style = (esriSimpleLineStyle)symbolStyle;
                        sSymbol = (ISymbol)pSLS;
                    }
                    else
                        sSymbol = setSymbol;

                    element = new LineElementClass();
                    ILineElement lineEle = (ILineElement)element;
                    lineEle.Symbol = (ILineSymbol)sSymbol;
                    element.Geometry = inGeometry;
                    break;
                case esriGeometryType.esriGeometryPolygon:
                    if (setSymbol == null)
                    {
                        ISimpleFillSymbol pSFS = new SimpleFillSymbolClass();
                        pSFS.Color = sColor;
                        // For polygons, symbolSize sets the outline width, and the outline takes
                        // the same colour as the fill.
                        pSFS.Outline.Width = symbolSize;
                        pSFS.Outline.Color = sColor;
                        pSFS.Style = (esriSimpleFillStyle)symbolStyle;
                        sSymbol = (ISymbol)pSFS;
                    }
                    else
                        sSymbol = setSymbol;

                    element = new PolygonElementClass();
                    IFillShapeElement fillEle = (IFillShapeElement)element;
                    fillEle.Symbol = (IFillSymbol)sSymbol;
                    element.Geometry = inGeometry;
                    break;
            }

            if (element == null)
                return null;

            // The name is what CreateFeatureElement and DrawVertex pass in ("NewElement",
            // "ele"+OID, "TEMP_Vertext").
            IElementProperties ep = (IElementProperties)element;
            ep.Name = symbolElementName;

            IGraphicsContainer graphics = onAView.GraphicsContainer;
            // The element is added at z-order 0 with no refresh, so the caller must redraw the
            // view to see it.
            graphics.AddElement(element, 0);

            return element;
        }

        ///  <summary>
        ///  高亮显示点
        ///  </summary>        
        ///  <param name="InPoint">要显示的点</param>   
        ///  <param name="InAview">当前地图视图</param>   
        ///  <returns>执行情况</returns>
        public static bool DrawPoint(IPoint InPoint, IActiveView InAview)
        {
            // The marker is pure green, 5 points wide.
            IScreenDisplay screenDisplay = InAview.ScreenDisplay;
            ISimpleMarkerSymbol pSimpleMarkerSymbol = new SimpleMarkerSymbolClass();
            IRgbColor pColor = new RgbColorClass();
            pColor.Green = 255;
            pSimpleMarkerSymbol.Color = pColor;
            pSimpleMarkerSymbol.Size = 5;
            // This draws into the screen-recording cache, unlike FlashGeometry, which bypasses
            // caches. The marker is not added to the graphics container, so it lives only on the
            // display.
            screenDisplay.StartDrawing(screenDisplay.hDC, Convert.ToInt16(esriScreenCache.esriScreenRecording));
            screenDisplay.SetSymbol((ISymbol)pSimpleMarkerSymbol);
            screenDisplay.DrawPoint(InPoint);
            screenDisplay.DrawPoint(InPoint);
            screenDisplay.FinishDrawing();

            // The result is true whenever the method returns. Failures surface only as exceptions.
            return true;
        }

        ///  <summary>
        ///  根据几何图形，绘制顶点临时图形
        ///  </summary>
        ///  <param name="pActiveView">当前地图视图</param> 
        ///  <param name="pGeometry">几何图形</param>
        public static void DrawVertex(IActiveView pActiveView, IGeometry pGeometry)
        {
            IPointCollection pPointColl;
            IGraphicsContainer pGraphicsContainer = pActiveView.GraphicsContainer;
            // The geometry must be a point collection such as a polyline, polygon or multipoint. A
            // single point does not implement it and throws InvalidCastException.
            pPointColl = (IPointCollection)pGeometry;//获取几何图形顶点

            // Every element in the container is removed, not just earlier vertex markers,
            // including elements added through CreateFeatureElement.
            pGraphicsContainer.DeleteAllElements();

            // Each vertex becomes its own element and the last one is marked in red. For example,
            // a 4-vertex polyline gets green markers at vertices 0 to 2 and red at 3. A closed
            // polygon repeats its first point at the end, so its start gets both a green and a red
            // marker. No refresh is issued.
            for (int i = 0; i <= pPointColl.PointCount - 1; i++)
            {
                if (i != (pPointColl.PointCount - 1))
                {
                    //绿色的点(非结束点)
                    CommonUtil.DrawGraphic(pActiveView, pPointColl.get_Point(i), null, 0, 150, 0, CVertexSize, 4, "TEMP_Vertext");
                }
                if (i == (pPointColl.PointCount - 1))
                {
                    //红色的点(结束点)
                    CommonUtil.DrawGraphic(pActiveView, pPointColl.get_Point(i), null, 255, 0, 0, CVertexSize, 4, "TEMP_Vertext");
                }
            }

        }

        ///  <summary>
        ///  打印预览几何图形:按顶点连线绘制，外接矩形缩放到页面边距范围内(Y轴向上)
        ///  </summary>
        ///  <param name="pGeometry">几何图形</param>
        public static void PrintPreviewGeometry(IGeometry pGeometry)
        {
            IPointCollection pPointColl = (IPointCollection)pGeometry;
            IEnvelope pEnvelope = pGeometry.Envelope;
            System.Drawing.Printing.PrintDocument pPrintDoc = new System.Drawing.Printing.PrintDocument();
            // The handler captures the point collection and envelope and draws on one page, since
            // HasMorePages is never set.
            pPrintDoc.PrintPage += delegate(object sender, System.Drawing.Printing.PrintPageEventArgs e)
            {
                Rectangle pBounds = e.MarginBounds;
                // The smaller of the two ratios fits the envelope inside the margins while keeping
                // its aspect ratio. For example, margins of 650×900 and an envelope of 1300×600
                // give min(0.5, 1.5) = 0.5. The int sizes divided by double envelope sizes give a
                // double result.
                double dScale = Math.Min(pBounds.Width / pEnvelope.Width, pBounds.Height / pEnvelope.Height);
                PointF[] pPagePoints = new PointF[pPointColl.PointCount];
                for (int i = 0; i < pPointColl.PointCount; i++)
                {
                    IPoint pPoint = pPointColl.get_Point(i);
                    // Page Y grows downward, so map Y is measured up from the bottom margin. A
                    // point at YMin lands on the bottom edge and one at XMin on the left edge.
                    pPagePoints[i] = new PointF((float)(pBounds.Left + (pPoint.X - pEnvelope.XMin) * dScale),
                        (float)(pBounds.Bottom - (pPoint.Y - pEnvelope.YMin) * dScale));
                }
                // Points are joined in stored order. A multi-part geometry is drawn as one
                // continuous line, so its parts are linked to each other.
                e.Graphics.DrawLines(Pens.Black, pPagePoints);
            };
            PrintPreviewDialog pPreviewDialog = new PrintPreviewDialog();
            pPreviewDialog.Document = pPrintDoc;
            // ShowDialog blocks until the preview closes. The dialog and the document are then
            // disposed.
            pPreviewDialog.ShowDialog();
            pPreviewDialog.Dispose();
            pPrintDoc.Dispose();
        }

        ///  <summary>
        ///  从一个图层中查询离坐标点最近的联通查询范围内的要素 
        ///  </summary>   
        ///  <param name="SEARCHTOL">查询范围的外接矩形拉伸的倍数</param>   
        ///  <param name="activeView">当前地图视图</param>   
        ///  <param name="pPoint">坐标点</param>   
        ///  <param name="pFeaturelayer">要素图层</param>
        ///  <returns>找到的离该坐标点最近的要素</returns>  
        public static IFeature FindFeatureByLayer(double SEARCHTOL, IActiveView activeView, IPoint pPoint, IFeatureLayer pFeaturelayer)
        {
            try
            {
                if (pFeaturelayer == null)
                    return null;

                // The active view must be a map. A page layout is not one, so the cast throws and
                // the catch returns null.
                IMap pMap = (IMap)activeView;
                // A point's envelope has zero size. With asRatio false the Expand amount is an
                // absolute distance in map units. A ratio would leave a zero-size box unchanged.
                IEnvelope pEnvelop = pPoint.Envelope;
                //按查询范围容差进行拉伸
                pEnvelop.Expand(SEARCHTOL, SEARCHTOL, false);

                //do a spatial Query
                ISpatialFilter pSpatiallFilter = new SpatialFilterClass();
                pSpatiallFilter.Geometry = pEnvelop;
                pSpatiallFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;

                //带地理查询的游标
                IFeature pFeature = null;
                //设置输出空间参考坐标为当前地图的参考坐标
                pSpatiallFilter.set_OutputSpatialReference(pFeaturelayer.FeatureClass.ShapeFieldName, pMap.SpatialReference);
                pSpatiallFilter.GeometryField = pFeaturelayer.FeatureClass.ShapeFieldName;
                IFeatureClass pFeatureClass = pFeaturelayer.FeatureClass;
                //查询获取要素类型中的游标
                IFeatureCursor pFeatureCursor = pFeatureClass.Search(pSpatiallFilter, false);
                //返回游标指向的要素
                pFeature = pFeatureCursor.NextFeature();
                // The cursor is released right away. The feature object fetched from it is still
                // returned.
                ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFeatureCursor);
                if (pFeature != null)
                    return pFeature;
                pSpatiallFilter = null;
                return null;
            }
            catch (Exception ex)
            {
                // Any exception is logged through the first event logger and null is returned, so
                // null means either no hit or a failure.
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                return null;
            }
        }

        ///  <summary>
        ///  从图层集合中查询离坐标点最近的联通查询范围内的要素 
        ///  </summary>   
        ///  <param name="SEARCHTOL">查询范围的外接矩形拉伸的倍数</param>   
        ///  <param name="activeView">当前地图视图</param>   
        ///  <param name="pPoint">坐标点</param>   
        ///  <param name="LayerArray">要素图层集合</param>
        ///  <returns>找到的离该坐标点最近的要素</returns>  
        public static IFeature FindFeatureByLayerArray(double SEARCHTOL, IActiveView activeView, IPoint pPoint, IArray LayerArray)
        {
            try
            {
                // An empty array returns null. A null array throws, and the catch below returns
                // null.
                if (LayerArray.Count == 0)
                    return null;

                IMap pMap = (IMap)activeView;
                IEnvelope pEnvelop = pPoint.Envelope;
                //按查询范围容差进行拉伸
                pEnvelop.Expand(SEARCHTOL, SEARCHTOL, false);

                //do a spatial Query
                ISpatialFilter pSpatiallFilter = new SpatialFilterClass();
                pSpatiallFilter.Geometry = pEnvelop;
                pSpatiallFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;

                // Layers are searched in array order and the first layer with any hit wins. The
                // one filter is reused, with only its geometry field and output spatial reference
                // reset per layer.
                for (int i = 0; i < LayerArray.Count; i++)
                {
                    // Each element must be a feature layer. A non-layer element throws, and the
                    // whole search returns null even if a later layer would match.
                    IFeatureLayer pFeaturelayer = (IFeatureLayer)LayerArray.get_Element(i);
                    //带地理查询的游标
                    IFeature pFeature = null;
                    //设置输出空间参考坐标为当前地图的参考坐标
                    pSpatiallFilter.set_OutputSpatialReference(pFeaturelayer.FeatureClass.ShapeFieldName, pMap.SpatialReference);
                    pSpatiallFilter.GeometryField = pFeaturelayer.FeatureClass.ShapeFieldName;
                    IFeatureClass pFeatureClass = pFeaturelayer.FeatureClass;
                    //查询获取要素类型中的游标
                    IFeatureCursor pFeatureCursor = pFeatureClass.Search(pSpatiallFilter, false);
                    //返回游标指向的要素
                    pFeature = pFeatureCursor.NextFeature();
                    ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFeatureCursor);
                    if (pFeature != null)
                        return pFeature;
                }

                pSpatiallFilter = null;
                return null;
            }
            catch(Exception ex)
            {
                EventLoggerFactory.GetLoggerFactory().FirstEventLogger.LogEvent(ex);
                return null;
            }
        }

        ///  <summary>
        ///  设置要素属性字段的默认值
        ///  </summary>
        ///  <param name="pCurFeat">当前要素</param>
        ///  <returns>执行情况</returns>
        public static bool SetFeatureDefaultValue(IFeature pCurFeat)
        {
            try
            {
                for (int i = 0; i < pCurFeat.Fields.FieldCount; i++)
                {
                    IField pField = pCurFeat.Fields.get_Field(i);
                    // Names are upper-cased, so the system-field check ignores case, e.g. "Shape"
                    // is skipped.
                    string strName = pField.Name.ToUpper();

                    //系统字段不处理
                    if (strName == CObjectFieldName || strName == CShapeFieldName
                        || strName == CShapeLenFieldName || strName == CShapeAreaFieldName)
                        continue;

                    // Strings get an empty string, dates a fixed timestamp, and the four numeric
                    // types get 0. Fields of any other type, such as GUID, blob or geometry under
                    // another name, are left unchanged.
                    if (pField.Type == esriFieldType.esriFieldTypeString)
                    {
                        pCurFeat.set_Value(i, "");
                    }
                    else if (pField.Type == esriFieldType.esriFieldTypeDate)
                    {
                        pCurFeat.set_Value(i, Convert.ToDateTime("1999-12-31 23:59:59"));
                    }
                    else if (pField.Type == esriFieldType.esriFieldTypeDouble
                        || pField.Type == esriFieldType.esriFieldTypeInteger
                        || pField.Type == esriFieldType.esriFieldTypeSingle
                        || pField.Type == esriFieldType.esriFieldTypeSmallInteger)
                    {
                        // Values are only set on the feature object; nothing here stores it. If a
                        // set fails, false is returned and fields already set keep their new
                        // values.
                        pCurFeat.set_Value(i, 0);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //重画时查找要刷新的图层范围时，拉伸值要结合图层符号大小和当前比例尺计算，这样可以避免符号被切割造成变形
        ///  <summary>
        ///  获取刷新扩张范围大小--需要根据实际情况处理--结合当前地图比例尺和图层本身的符号大小进行计算
        ///  </summary>
        ///  <param name="pFeatLayer">图层</param>
        ///  <param name="pMap">地图</param>
        ///  <returns>扩展范围值</returns>
        public static double GetLayerRefreshExpandSize(IGeoFeatureLayer pFeatLayer, IMap pMap)
        {
            double dExpandSize = 0;

            try
            {
                // A simple renderer contributes its one symbol's size in points. Other renderer
                // types, such as class breaks, leave the size at 0.
                if (pFeatLayer.Renderer is ISimpleRenderer)
                {
                    ISimpleRenderer pSSR = (ISimpleRenderer)pFeatLayer.Renderer;
                    dExpandSize += GetSymbolExpandSize(pSSR.Symbol);
                }
                else if (pFeatLayer.Renderer is IUniqueValueRenderer)
                {
                    IUniqueValueRenderer pUVR = (IUniqueValueRenderer)pFeatLayer.Renderer;

                    // The default symbol's size is the starting value only when the default symbol
                    // is in use, and the largest value symbol then replaces it. For example, a
                    // default of 4 with value symbols of 6 and 8 gives 8.
                    if (pUVR.UseDefaultSymbol)
                    {
                        ISymbol pSym = pUVR.DefaultSymbol;
                        dExpandSize = GetSymbolExpandSize(pSym);
                    }

                    for (int i = 0; i < pUVR.ValueCount; i++)
                    {
                        string strValue = pUVR.get_Value(i);
                        ISymbol pSym = pUVR.get_Symbol(strValue);

                        double dTmp = GetSymbolExpandSize(pSym);

                        if (dTmp > dExpandSize)
                            dExpandSize = dTmp;
                    }
                }

                // Points become ground metres: /72 to inches, ×25.4 to millimetres, /1000 to
                // metres, then × the scale denominator. For example, 8 pt at 1:10000 gives about
                // 28.22. This matches map units only when the map is in metres. The reference
                // scale is used when set, because symbols are then sized relative to it.
                if (pMap.ReferenceScale != 0)
                    dExpandSize = dExpandSize / 72 * 25.4 / 1000 * pMap.ReferenceScale;

                else
                    dExpandSize = dExpandSize / 72 * 25.4 / 1000 * pMap.MapScale;

                return dExpandSize;
            }
            catch (Exception)
            {
                // On an exception the value is returned as accumulated so far, still in points and
                // not scaled.
                return dExpandSize;
            }
        }


        /// <summary>
        /// Returns the symbol's size in points: a marker's Size, a line's Width, or a fill's
        /// outline width. Marker is tested first, so a symbol that implements several of these
        /// interfaces is measured as a marker. A null or other symbol gives 0, as does a fill whose
        /// missing outline throws.
        /// </summary>
        public static double GetSymbolExpandSize(ISymbol pDestSymbol)
        {
            try
            {
                if (pDestSymbol is IMarkerSymbol)
                {
                    IMarkerSymbol pMarkerSym = (IMarkerSymbol)pDestSymbol;
                    return pMarkerSym.Size;
                }
                else if (pDestSymbol is ILineSymbol)
                {
                    ILineSymbol pLineSym = (ILineSymbol)pDestSymbol;
                    return pLineSym.Width;
                }
                else if (pDestSymbol is IFillSymbol)
                {
                    IFillSymbol pFillSym = (IFillSymbol)pDestSymbol;
                    return pFillSym.Outline.Width;
                }

                return 0.0;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        ///  <summary>
        ///  获取顶点显示大小--需要根据实际情况处理--考虑了当前地图比例尺
        ///  </summary>
        ///  <param name="pMap">地图</param>
        ///  <returns>扩展范围值</returns>
        public static double GetVertexMapSize(IMap pMap)
        {
            // This uses the same points-to-metres formula as GetLayerRefreshExpandSize. For
            // example, 10 pt at 1:5000 gives 10/72×25.4/1000×5000 ≈ 17.64.
            double dVertexSize = CVertexSize;
            try
            {
                if (pMap.ReferenceScale != 0)
                    dVertexSize = dVertexSize / 72 * 25.4 / 1000 * pMap.ReferenceScale;
                else
                    dVertexSize = dVertexSize / 72 * 25.4 / 1000 * pMap.MapScale;

                return dVertexSize;
            }
            catch (Exception)
            {
                // If the scale lookup throws, e.g. for a null map, the unconverted 10 is returned.
                return dVertexSize;
            }
        }
    }


}
