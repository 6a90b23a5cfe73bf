// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Geodatabase, ESRI.ArcGIS.DataSourcesGDB): an in-memory
// workspace with only the members EditorCommandLib and its example host call. Search tests the geometry
// for a true intersection.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriSpatialRelEnum { esriSpatialRelIntersects = 1 }
    public enum esriFeatureType { esriFTSimple = 1 }
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0, esriFieldTypeInteger = 1, esriFieldTypeSingle = 2, esriFieldTypeDouble = 3,
        esriFieldTypeString = 4, esriFieldTypeDate = 5, esriFieldTypeOID = 6, esriFieldTypeGeometry = 7
    }

    #region interfaces
    public interface IWorkspaceFactory
    {
        IWorkspaceName Create(string parentDirectory, string Name, IPropertySet ConnectionProperties, int hWnd);
    }

    public interface IWorkspaceName : IName { }

    public interface IWorkspace { }

    public interface IFeatureWorkspace
    {
        IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID,
            esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword);
    }

    public interface IWorkspaceEdit
    {
        void StartEditing(bool withUndoRedo);
        void StopEditing(bool saveEdits);
        bool IsBeingEdited();
        void StartEditOperation();
        void StopEditOperation();
        void AbortEditOperation();
    }

    public interface IGeometryDef
    {
        esriGeometryType GeometryType { get; }
        bool HasZ { get; }
        ISpatialReference SpatialReference { get; }
    }

    public interface IGeometryDefEdit : IGeometryDef
    {
        esriGeometryType GeometryType_2 { set; }
        bool HasZ_2 { set; }
        ISpatialReference SpatialReference_2 { set; }
    }

    public interface IField
    {
        string Name { get; }
        esriFieldType Type { get; }
        IGeometryDef GeometryDef { get; }
    }

    public interface IFieldEdit : IField
    {
        string Name_2 { set; }
        esriFieldType Type_2 { set; }
        IGeometryDef GeometryDef_2 { set; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int Index);
        int FindField(string Name);
    }

    public interface IFieldsEdit : IFields
    {
        void AddField(IField Field);
    }

    public interface IFeature
    {
        int OID { get; }
        IFields Fields { get; }
        IGeometry Shape { get; set; }
        IGeometry ShapeCopy { get; }
        IEnvelope Extent { get; }
        object get_Value(int Index);
        void set_Value(int Index, object Value);
        void Store();
        void Delete();
    }

    public interface IFeatureClass
    {
        IFields Fields { get; }
        string ShapeFieldName { get; }
        esriGeometryType ShapeType { get; }
        IFeature CreateFeature();
        IFeatureCursor Search(IQueryFilter filter, bool Recycling);
    }

    public interface IFeatureCursor
    {
        IFeature NextFeature();
    }

    public interface IQueryFilter { }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }
        string GeometryField { get; set; }
        esriSpatialRelEnum SpatialRel { get; set; }
        void set_OutputSpatialReference(string FieldName, ISpatialReference OutputSpatialReference);
    }
    #endregion

    internal class Workspace : IWorkspace, IFeatureWorkspace, IWorkspaceEdit
    {
        private bool m_IsBeingEdited;
        private readonly List<FeatureClass> m_Classes = new List<FeatureClass>();
        private Dictionary<FeatureClass, List<Feature>> m_RowsAtOperationStart;

        public IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID,
            esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword)
        {
            FeatureClass featureClass = new FeatureClass(Fields, ShapeFieldName);
            m_Classes.Add(featureClass);
            return featureClass;
        }

        public void StartEditing(bool withUndoRedo) { m_IsBeingEdited = true; }
        /// <summary>
        /// saveEdits is ignored in this stub, so edits stay stored either way, whereas ArcObjects
        /// discards the edit session's edits when it is false.
        /// </summary>
        public void StopEditing(bool saveEdits) { m_IsBeingEdited = false; }
        public bool IsBeingEdited() { return m_IsBeingEdited; }

        public void StartEditOperation()
        {
            if (!m_IsBeingEdited) throw new InvalidOperationException("The workspace is not being edited.");
            m_RowsAtOperationStart = m_Classes.ToDictionary(c => c, c => c.Rows.Select(r => r.Snapshot()).ToList());
        }

        public void StopEditOperation() { m_RowsAtOperationStart = null; }

        /// <summary>Puts back the rows as they were stored when the operation started.</summary>
        public void AbortEditOperation()
        {
            if (m_RowsAtOperationStart == null) return;
            foreach (KeyValuePair<FeatureClass, List<Feature>> rows in m_RowsAtOperationStart)
            {
                rows.Key.Rows.Clear();
                rows.Key.Rows.AddRange(rows.Value);
            }
            m_RowsAtOperationStart = null;
        }
    }

    public class GeometryDefClass : IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; private set; }
        public bool HasZ { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public bool HasZ_2 { set { HasZ = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
    }

    public class FieldClass : IFieldEdit
    {
        public string Name { get; private set; }
        public esriFieldType Type { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }
        public string Name_2 { set { Name = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }
    }

    public class FieldsClass : IFieldsEdit
    {
        private readonly List<IField> m_Fields = new List<IField>();
        public int FieldCount { get { return m_Fields.Count; } }
        public IField get_Field(int Index) { return m_Fields[Index]; }
        public int FindField(string Name) { return m_Fields.FindIndex(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)); }
        public void AddField(IField Field) { m_Fields.Add(Field); }
    }

    internal class FeatureClass : IFeatureClass
    {
        private int m_NextOID = 1;
        internal readonly List<Feature> Rows = new List<Feature>();

        internal FeatureClass(IFields fields, string shapeFieldName)
        {
            Fields = fields;
            ShapeFieldName = shapeFieldName;
        }

        public IFields Fields { get; private set; }
        public string ShapeFieldName { get; private set; }

        public esriGeometryType ShapeType
        {
            get { return Fields.get_Field(Fields.FindField(ShapeFieldName)).GeometryDef.GeometryType; }
        }

        public IFeature CreateFeature()
        {
            Feature feature = new Feature(this, m_NextOID++);
            Rows.Add(feature);
            return feature;
        }

        /// <summary>Features whose stored shape intersects the filter geometry (all features without a filter).</summary>
        public IFeatureCursor Search(IQueryFilter filter, bool Recycling)
        {
            ISpatialFilter spatial = filter as ISpatialFilter;
            // Rows with no stored shape, or an empty one, are left out even when there is no
            // filter, whereas ArcObjects with a null filter returns every row. SpatialRel is not
            // read, so every filter acts as an intersects test.
            List<IFeature> found = Rows.Where(r => r.StoredShape != null && !r.StoredShape.IsEmpty
                && (spatial == null || spatial.Geometry == null || Intersects(r.StoredShape, spatial.Geometry)))
                .Select(r => (IFeature)r.Snapshot()).ToList();
            return new FeatureCursor(found);
        }

        private static bool Intersects(IGeometry a, IGeometry b)
        {
            return ((IProximityOperator)a).ReturnDistance(b) == 0;
        }

        private class FeatureCursor : IFeatureCursor
        {
            private readonly Queue<IFeature> m_Features;
            internal FeatureCursor(IEnumerable<IFeature> features) { m_Features = new Queue<IFeature>(features); }
            public IFeature NextFeature() { return m_Features.Count == 0 ? null : m_Features.Dequeue(); }
        }
    }

    /// <summary>A row: values set on it are kept by Store; a created row has null values until stored.</summary>
    internal class Feature : IFeature
    {
        private readonly FeatureClass m_Class;
        private readonly object[] m_Values;
        internal IGeometry StoredShape;

        internal Feature(FeatureClass featureClass, int oid)
        {
            m_Class = featureClass;
            OID = oid;
            m_Values = new object[featureClass.Fields.FieldCount];
            int oidIndex = featureClass.Fields.FindField("OBJECTID");
            if (oidIndex >= 0) m_Values[oidIndex] = oid;
        }

        public int OID { get; private set; }
        public IFields Fields { get { return m_Class.Fields; } }
        private int ShapeIndex { get { return Fields.FindField(m_Class.ShapeFieldName); } }

        public IGeometry Shape
        {
            get { return (IGeometry)m_Values[ShapeIndex]; }
            set { m_Values[ShapeIndex] = value == null ? null : (IGeometry)((IClone)value).Clone(); }
        }

        public IGeometry ShapeCopy
        {
            get { return Shape == null ? null : (IGeometry)((IClone)Shape).Clone(); }
        }

        public IEnvelope Extent
        {
            get { return Shape.Envelope; }
        }

        public object get_Value(int Index) { return m_Values[Index]; }

        public void set_Value(int Index, object Value)
        {
            if (Index == ShapeIndex) Shape = (IGeometry)Value;
            else m_Values[Index] = Value;
        }

        /// <summary>A fresh row object, as a search reads it: the stored shape, not unstored changes.</summary>
        internal Feature Snapshot()
        {
            Feature copy = new Feature(m_Class, OID);
            Array.Copy(m_Values, copy.m_Values, m_Values.Length);
            copy.Shape = StoredShape;
            copy.StoredShape = StoredShape;
            return copy;
        }

        public void Store()
        {
            StoredShape = ShapeCopy;
            Feature row = m_Class.Rows.Find(r => r.OID == OID);
            if (row != null && row != this)
            {
                Array.Copy(m_Values, row.m_Values, m_Values.Length);
                row.StoredShape = StoredShape;
            }
        }

        public void Delete()
        {
            m_Class.Rows.RemoveAll(r => r.OID == OID);
        }

        /// <summary>The row as stored now; null once deleted.</summary>
        internal Feature StoredRow
        {
            get { return m_Class.Rows.Find(r => r.OID == OID); }
        }
    }

    public class SpatialFilterClass : ISpatialFilter
    {
        public IGeometry Geometry { get; set; }
        public string GeometryField { get; set; }
        public esriSpatialRelEnum SpatialRel { get; set; }
        /// <summary>
        /// This does nothing in the stub, so shapes come back in their stored coordinates, whereas
        /// ArcObjects returns them projected into the given spatial reference.
        /// </summary>
        public void set_OutputSpatialReference(string FieldName, ISpatialReference OutputSpatialReference) { }
    }
}

namespace ESRI.ArcGIS.DataSourcesGDB
{
    using ESRI.ArcGIS.Geodatabase;

    public class InMemoryWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspaceName Create(string parentDirectory, string Name, IPropertySet ConnectionProperties, int hWnd)
        {
            return new WorkspaceName();
        }

        private class WorkspaceName : IWorkspaceName
        {
            /// <summary>
            /// Each Open call gives a new, empty workspace here, and the directory and name passed
            /// to Create are not kept, whereas ArcObjects opens the workspace that Create made
            /// under that name.
            /// </summary>
            public object Open() { return new Workspace(); }
        }
    }
}
