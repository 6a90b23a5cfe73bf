/*
 * Builds a demo editing window. It creates an in-memory workspace with polygon, line and point
 * feature classes and starts an edit session on it. It then builds an EditorBus that carries the
 * map control, the workspace edit, this form as a message sink and a property panel. Each editing
 * tool is created in CmdIndex order, receives the bus through OnCreate, and has its feature and
 * vertex events routed to the panel, which rebuilds its vertex list. Each tool also gets a toolbar
 * button whose click calls that tool's OnClick. The bus is filled with its help UI and property
 * panel before any tool's OnCreate receives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using IXVOTEC.TELVOZO.EditorCommandLib;
using IXVOTEC.TELVOZO.EditorFramework;

namespace IXVOTEC.TELVOZO.EditorHost
{
    /// <summary>
    /// 编辑器窗口示例:内存工作区的点、线、面三个图层,加载全部编辑工具
    /// </summary>
    public class FrmEditorHost : Form, IEditorHelpUI
    {
        /// <summary>
        /// Backing store for OperateResultMsg, so the messages the tools write through
        /// IEditorHelpUI appear in the status strip.
        /// </summary>
        private readonly ToolStripStatusLabel m_StatusLabel = new ToolStripStatusLabel();
        public readonly AxMapControl MapControl = new AxMapControl();
        public readonly GeoPropEditPanel PropertyPanel = new GeoPropEditPanel();
        public readonly IWorkspaceEdit WorkspaceEdit;
        public readonly IFeatureLayer PointLayer, LineLayer, PolygonLayer;
        public readonly EditorBus EditorBus;
        public readonly List<EditorCmdToolBase> Tools;

        public FrmEditorHost()
        {
            Text = "矿图编辑";
            Width = 1100;
            Height = 760;
            Controls.Add(MapControl);
            MapControl.CreateControl();

            //内存工作区及三个图层
            IWorkspaceFactory pFactory = new InMemoryWorkspaceFactoryClass();
            // Create returns a workspace name, and opening it through IName gives the feature
            // workspace that every layer below is created in.
            IFeatureWorkspace pWorkspace = (IFeatureWorkspace)((IName)pFactory.Create("", "矿图", null, 0)).Open();
            // Each layer is added to the map at index 0, so the last one added, the point layer,
            // ends up first in the map's layer order.
            PolygonLayer = AddLayer(pWorkspace, "面", esriGeometryType.esriGeometryPolygon);
            LineLayer = AddLayer(pWorkspace, "线", esriGeometryType.esriGeometryPolyline);
            PointLayer = AddLayer(pWorkspace, "点", esriGeometryType.esriGeometryPoint);
            WorkspaceEdit = (IWorkspaceEdit)pWorkspace;
            // The edit session starts without undo/redo before any tool exists, and the same
            // IWorkspaceEdit is handed to the bus, so tools write into an already-open session.
            WorkspaceEdit.StartEditing(false);
            IEnvelope pExtent = new EnvelopeClass();
            // The initial view is 0..1000 on both axes, well inside the ±100000 domain that
            // AddLayer gives each feature class.
            pExtent.PutCoords(0, 0, 1000, 1000);
            MapControl.Extent = pExtent;

            //编辑总线
            EditorBus = new EditorBus(MapControl, WorkspaceEdit);
            // Registers this form as a help UI, so a tool's OperateResultMsg text lands in
            // m_StatusLabel.
            EditorBus.EditorHelpUIList.Add(this);
            // Tools reach the panel through the bus, and the panel raises the vertex and extend
            // events that they can subscribe to.
            EditorBus.CurGeoPropEditUI = PropertyPanel;

            //窗口布局
            ToolStrip pToolbar = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
            StatusStrip pStatus = new StatusStrip();
            pStatus.Items.Add(m_StatusLabel);
            // MapControl was added first, so it is frontmost and WinForms docks it last; Fill then
            // takes only the space that the right panel, toolbar and status strip leave.
            MapControl.Dock = DockStyle.Fill;
            PropertyPanel.Dock = DockStyle.Right;
            Controls.Add(PropertyPanel);
            Controls.Add(pToolbar);
            Controls.Add(pStatus);

            //加载编辑工具
            Tools = new List<EditorCmdToolBase>
            {
                new MapDrawPoint(), new MapEditPoint(), new MapDrawPolyline(), new MapEditPolyline(),
                new MapDrawPolygon(), new MapEditPolygon(), new MapDrawArc(), new MapDrawArcFCPointDis(),
                new MapDrawCircle(), new MapDrawCircleTwoPoint(), new MapDrawCircleThreePoint(), new MapDrawBezierCurve(),
                new MapExtent(), new MapMerge(), new MapTrim(), new MapSmoothFeature(), new MapDensifyFeature()
            };
            // Sorting by CmdIndex sets the left-to-right order of the buttons, not the order of
            // the list above.
            foreach (EditorCmdToolBase pTool in Tools.OrderBy(t => t.CmdIndex))
            {
                pTool.OnCreate(EditorBus);
                // Only the newly edited feature is shown; the old one is ignored, and a null new
                // feature empties the vertex list.
                pTool.OnEditedFeatureChanged += (pNew, pOld) => PropertyPanel.ShowFeature(pNew);
                pTool.OnFeatureCreated += PropertyPanel.ShowFeature;
                // A deleted feature clears the panel instead of showing a feature that no longer
                // exists.
                pTool.OnFeatureDeleted += pFeature => PropertyPanel.ShowFeature(null);
                pTool.OnEditEntityModifyGeometry += (pFeature, pGeometry) => PropertyPanel.ShowFeature(pFeature);
                pTool.OnEditEntityAddVertexNode += (pPoint, i) => PropertyPanel.RefreshVertices();
                pTool.OnEditEntityInsertVertexNode += (pPoint, i) => PropertyPanel.RefreshVertices();
                pTool.OnEditEntityDeleteVertexNode += (pPoint, i) => PropertyPanel.RefreshVertices();
                pTool.OnEditEntityModifyVertexNode += (pPoint, i) => PropertyPanel.RefreshVertices();
                pTool.OnEditEntityBreakPolyline += (pPoint, i) => PropertyPanel.RefreshVertices();
                pTool.OnEditEntitySelectVertexNode += PropertyPanel.SelectVertex;
                // Each button's click lambda holds its own tool reference, so a button activates
                // the tool it was built for.
                EditorCmdToolBase pClickedTool = pTool;
                ToolStripButton pButton = new ToolStripButton(pTool.Caption, pTool.GetBitmap, (s, e) => pClickedTool.OnClick());
                pButton.Name = pTool.ClassName;
                pToolbar.Items.Add(pButton);
                // Tools flagged IsFlowSeparator end a group, and the separator goes right after
                // their button.
                if (pTool.IsFlowSeparator) pToolbar.Items.Add(new ToolStripSeparator());
            }
        }

        public string OperateResultMsg
        {
            get { return m_StatusLabel.Text; }
            set { m_StatusLabel.Text = value; }
        }

        /// <summary>
        /// Creates a Z-enabled feature class named strName, with an unknown coordinate system and
        /// an XY domain of -100000..100000, plus OBJECTID, SHAPE, NAME and CODE fields. It wraps
        /// the class in a layer of the same name and adds it to the map.
        /// </summary>
        private IFeatureLayer AddLayer(IFeatureWorkspace pWorkspace, string strName, esriGeometryType GeometryType)
        {
            ISpatialReference pSpatialReference = new UnknownCoordinateSystemClass();
            pSpatialReference.SetDomain(-100000, 100000, -100000, 100000);
            IGeometryDefEdit pGeometryDef = new GeometryDefClass();
            pGeometryDef.GeometryType_2 = GeometryType;
            // With HasZ set, stored geometries carry Z, which the property panel lists and edits
            // as a fourth column.
            pGeometryDef.HasZ_2 = true;
            pGeometryDef.SpatialReference_2 = pSpatialReference;

            IFieldsEdit pFields = new FieldsClass();
            pFields.AddField(NewField("OBJECTID", esriFieldType.esriFieldTypeOID, null));
            pFields.AddField(NewField("SHAPE", esriFieldType.esriFieldTypeGeometry, pGeometryDef));
            pFields.AddField(NewField("NAME", esriFieldType.esriFieldTypeString, null));
            pFields.AddField(NewField("CODE", esriFieldType.esriFieldTypeInteger, null));

            IFeatureLayer pLayer = new FeatureLayerClass();
            pLayer.Name = strName;
            // The shape field name passed here must match the geometry field added as "SHAPE"
            // above.
            pLayer.FeatureClass = pWorkspace.CreateFeatureClass(strName, pFields, null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
            MapControl.AddLayer(pLayer, 0);
            return pLayer;
        }

        /// <summary>
        /// Non-geometry fields get a null geometry definition; only SHAPE receives one.
        /// </summary>
        private static IField NewField(string strName, esriFieldType FieldType, IGeometryDef pGeometryDef)
        {
            IFieldEdit pField = new FieldClass();
            pField.Name_2 = strName;
            pField.Type_2 = FieldType;
            pField.GeometryDef_2 = pGeometryDef;
            return pField;
        }
    }
}
