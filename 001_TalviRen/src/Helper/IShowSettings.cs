/*
 * Contract with a single call that shows settings to the user.
 */
namespace TalviRen.Helper
{
    public interface IShowSettings
    {
        void ShowSettingsToUser();
    }
}
