/*
 * Reports, on every read, whether the bus's current edit layer can be edited, judged from the
 * controller's current layer and workspace edit state.
 */
using ESRI.ArcGIS.Geodatabase;
using IXVOTEC.TELVOZO.SubSystemManager;

namespace IXVOTEC.TELVOZO.EditorFramework
{
    /// <summary>
    /// 当前编辑图层能否编辑的判断
    /// </summary>
    public class LayerCanBeEditedControl
    {
        private EditorBus m_CurEditorBus;

        public LayerCanBeEditedControl(EditorBus pEditorBus)
        {
            m_CurEditorBus = pEditorBus;
        }

        public LayerEditType LayerEditTypeValue
        {
            get
            {
                // The checks run in order. No layer gives LayerNull even while editing is on. A
                // missing workspace, or one not in an edit session, gives Normal. Anything else
                // gives LayerEditable.
                EditorControllerUI pController = m_CurEditorBus.CurEditorControllerUI;
                if (pController.CurEditedFeatLayer == null)
                    return LayerEditType.LayerNull;
                if (pController.CurWorkspaceEdit == null || !pController.CurWorkspaceEdit.IsBeingEdited())
                    return LayerEditType.Normal;
                return LayerEditType.LayerEditable;
            }
        }

        public bool IsInputFeatureCanBeEdited(IFeature pFeature)
        {
            // A null feature gives false whatever the layer state is.
            return pFeature != null && LayerEditTypeValue == LayerEditType.LayerEditable;
        }
    }
}
