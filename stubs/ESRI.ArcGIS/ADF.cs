// Stand-in for ArcGIS Engine (ESRI.ArcGIS.ADF, in ESRI.ArcGIS.ADF.Connection.Local): only the members EditorCommandLib calls.
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.ADF
{
    public class ComReleaser
    {
        /// <summary>Takes the reference count of a COM object's runtime callable wrapper to zero; the stand-in's own objects are managed and hold nothing to release.</summary>
        public static void ReleaseCOMObject(object o)
        {
            if (o != null && Marshal.IsComObject(o)) Marshal.FinalReleaseComObject(o);
        }
    }
}
