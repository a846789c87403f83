/*
 * Shows a given view as a popup on an opaque white background, animating it in and out from the
 * chosen edge and closing it when the backdrop is tapped.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace TalviRen.TrialPages
{
    public class WhiteModel : Rg.Plugins.Popup.Pages.PopupPage
    {
        public WhiteModel(View view, MoveAnimationOptions moveAnimationOptions = MoveAnimationOptions.Bottom)
        {
            IsAnimationEnabled = true;
            CloseWhenBackgroundIsClicked = true;
            Content = view;
            Title = "Settings";

            // Entry and exit use the same edge but different cubic easings.
            var transAnimation = new ScaleAnimation
            {
                PositionIn = moveAnimationOptions,
                PositionOut = moveAnimationOptions,
                EasingIn = Easing.CubicIn,
                EasingOut = Easing.CubicOut
            };
            Animation = transAnimation;
            BackgroundColor = Color.White;
        }


    }
}
