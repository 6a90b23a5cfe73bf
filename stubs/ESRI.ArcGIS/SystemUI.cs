// Stand-in for ArcGIS Engine (ESRI.ArcGIS.SystemUI): the command and tool interfaces that the map control calls.
namespace ESRI.ArcGIS.SystemUI
{
    public interface ICommand
    {
        void OnCreate(object hook);
        void OnClick();
    }

    public interface ITool
    {
        void OnMouseDown(int button, int shift, int x, int y);
        void OnMouseMove(int button, int shift, int x, int y);
        void OnMouseUp(int button, int shift, int x, int y);
        void OnDblClick();
        void OnKeyDown(int keyCode, int shift);
        bool Deactivate();
    }
}
