/*
 * Contract with calls to hide and to show the status bar.
 */
namespace TalviRen.CustomModels
{
    public interface IStatusBar
    {
        void HideStatusBar();

        void ShowStatusBar();
    }
}
