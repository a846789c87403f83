// Stand-in for Rg.Plugins.Popup 1.x: PopupPage, the static PopupNavigation stack, PushPopupAsync and the
// animation settings (kept, not played). The stand-in device shows the top of PopupStack over the app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool IsAnimationEnabled { get; set; } = true;

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        // The user tapped the dimmed background around the popup.
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked()) PopupNavigation.Remove(this);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToArray(); } }

        public static Task PushAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            page.Parent = Application.Current?.MainPage;
            page.IsPlatformEnabled = true;
            // A page already on the stack is added again here, where the library refuses a second
            // push with an InvalidOperationException.
            lock (stack) stack.Add(page);
            page.SendAppearing();
        });

        // Throws at once (not through the task) when no popup is shown.
        public static Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (stack)
            {
                if (stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                top = stack[stack.Count - 1];
            }
            return Remove(top);
        }

        internal static Task Remove(PopupPage page) => OnMainThread(() =>
        {
            // A page that is not on the stack is ignored here; the library's RemovePageAsync
            // throws an InvalidOperationException for it.
            lock (stack) if (!stack.Remove(page)) return;
            page.SendDisappearing();
            page.Parent = null;
        });

        static Task OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired) return Device.InvokeOnMainThreadAsync(action);
            action();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page, animate);
    }
}
