// Stand-in for ArcGIS Engine (ESRI.ArcGIS.esriSystem): only the members EditorCommandLib calls.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public interface IClone
    {
        /// <summary>
        /// Only Clone is declared here; the ArcGIS IClone also has Assign, IsEqual and IsIdentical.
        /// </summary>
        IClone Clone();
    }

    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object unk);
        void Remove(int index);
        void RemoveAll();
    }

    public class ArrayClass : IArray
    {
        private readonly List<object> m_Elements = new List<object>();
        public int Count { get { return m_Elements.Count; } }
        public object get_Element(int index) { return m_Elements[index]; }
        public void Add(object unk) { m_Elements.Add(unk); }
        public void Remove(int index) { m_Elements.RemoveAt(index); }
        public void RemoveAll() { m_Elements.Clear(); }
    }
}

namespace ESRI.ArcGIS.esriSystem
{
    public interface IName
    {
        object Open();
    }

    public interface IPropertySet { }

    public interface UID { }
}
