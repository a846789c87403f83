/*
 * Adds a settable LargeTab property, holding one Tab, to the Xamarin.Forms TabBar.
 */
using Xamarin.Forms;

namespace TalviRen.Renderer
{
    public class CustomTabBar : TabBar
    {
        public Tab LargeTab { get; set; }
    }
}
