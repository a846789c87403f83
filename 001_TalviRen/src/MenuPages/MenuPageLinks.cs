using System.Collections.Generic;
using TalviRen.TrialPages;
using Xamarin.Forms;

namespace TalviRen.MenuPages
{
    /// <summary>
    /// The notices waiting for the side menu; HomeCount of them are unread. The app receives none yet.
    /// </summary>
    public static class MyCart
    {
        public static int HomeCount;
        public static List<Notification> notificationListGlobal = new List<Notification>();
    }

    public class Notification
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
    }

    /// <summary>
    /// A notice shown over the side menu.
    /// </summary>
    public class NotificationPopPage : TransparentModel
    {
        public NotificationPopPage(string title, string subTitle)
            : base(new StackLayout { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.End, Children = { new Label { Text = title, FontFamily = "Inter-Bold" }, new Label { Text = subTitle } } })
        {
        }
    }

    /// <summary>
    /// Pages the side menu links to; this app has no content of its own for them.
    /// </summary>
    public class ForexPage : ContentPage
    {
    }

    public class NotificationsPage : ContentPage
    {
    }

    public class Promotions : ContentPage
    {
    }
}

namespace TalviRen
{
    public static class AppResources
    {
        public const string NavigationMenu = "Menu";
    }
}
