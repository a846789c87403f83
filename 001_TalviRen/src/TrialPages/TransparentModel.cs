/*
 * Wraps a given view in a popup page that animates in and out from the chosen edge (the bottom by
 * default) over a translucent black backdrop, closing when that backdrop is tapped.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace TalviRen.TrialPages
{
    public class TransparentModel : Rg.Plugins.Popup.Pages.PopupPage
    {
        public TransparentModel(View view, MoveAnimationOptions moveAnimationOptions = MoveAnimationOptions.Bottom)
        {

            IsAnimationEnabled = true;
            CloseWhenBackgroundIsClicked = true;
            double padding = 0;
            double topMargin = 0;
            Content = view;
            // Both offsets are zero, so this margin is zero on all sides; nonzero values would
            // pull the view past its top and bottom edges.
            Content.Margin = new Thickness(0, -topMargin,0,-padding);
            Animation = new ScaleAnimation
            {
                PositionIn = moveAnimationOptions,
                PositionOut = moveAnimationOptions
            };
            BackgroundColor = new Color(0, 0, 0, 0.4);
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
