// Stands in for gong-wpf-dragdrop (not served by any registry here): own code written from NorroRa's callers.
namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Decides whether and with what data a drag starts from a drag source.</summary>
    public interface IDragSource
    {
        bool CanStartDrag(IDragInfo dragInfo);

        void StartDrag(IDragInfo dragInfo);
    }
}
