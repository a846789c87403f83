/*
 * A popup view collects a star rating, a feedback-or-complaint choice and comments for one order,
 * then submits them. The star handlers store the rating in the shared Feedback object and recolor
 * the stars. Button_Clicked checks the input, fills in the remaining fields, closes the popup,
 * broadcasts "FeedbackAdded" through MessagingCenter, posts the feedback through
 * DailyOffersHelper, and asks for a store review when the rating is high. Tapping the close frame
 * only pops the popup and sends nothing.
 */
using TalviRen.CustomModels;
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using TalviRen.APIPost;
using Plugin.StoreReview;

namespace TalviRen.UserPages
{
    public partial class AddFeedbackView : ContentView
    {
        private int _orderId;
        DailyOffersHelper Helper = new DailyOffersHelper();
        /// <summary>
        /// Filled in two stages: RatingStart by the star handlers, everything else in
        /// Button_Clicked. RatingStart stays 0 until a star is tapped, and 0 is read as no rating
        /// chosen.
        /// </summary>
        OrderFeedback Feedback = new OrderFeedback();
        public AddFeedbackView(int orderId)
        {
            InitializeComponent();
            _orderId = orderId;
            // Dismisses the popup without saving any input.
            CloseFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    closePopup();
                })
            });
        }
        private async void closePopup()
        {
            await PopupNavigation.PopAsync(true);
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Feedback.RatingStart == 0)
                {
                    lblError.Text = "Please choose your rating.";
                    lblError.IsVisible = true;
                    return;
                }
                // Any state other than rdoFeedback being checked is recorded as a complaint,
                // including when neither option was picked.
                if (rdoFeedback.IsChecked)
                {
                    Feedback.Feedbacktype = "Feedback";
                }
                else
                {
                    Feedback.Feedbacktype = "Complaint";
                }
                // Comments are required for every complaint and for ratings 1 to 3. For example, a
                // 4-star Feedback may be empty, but a 4-star Complaint may not.
                if (Feedback.Feedbacktype == "Complaint" || Feedback.RatingStart < 4)
                {
                    if (string.IsNullOrEmpty(entrycomments.Text))
                    {
                        lblError.Text = "Please enter your comments.";
                        entrycomments.Focus();
                        lblError.IsVisible = true;
                        return;
                    }
                }
                Feedback.Comments = entrycomments.Text;
                Feedback.CustomerId = StaticFields.CurrentCustomer.ID;
                Feedback.OrderId = _orderId;
                Feedback.Publish = false;
                // TimeAt takes the device's local clock, not UTC.
                Feedback.TimeAt = DateTime.Now;
                // The popup closes and subscribers get the message before the post finishes. They
                // therefore receive the feedback even if PostOrderFeedback later returns 0, in
                // which case the user only sees an alert.
                await PopupNavigation.PopAsync(true);
                MessagingCenter.Send(this, "FeedbackAdded", Feedback);
                if (await Helper.PostOrderFeedback(Feedback) == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Something went wrong", "Your feedback was not saved, please try again", "Ok");
                }
                // Only ratings 4 and 5 reach the review request. Any exception it throws is
                // swallowed so the submission still ends quietly.
                if (Feedback.RatingStart > 3)
                {
                    try
                    {
                        await CrossStoreReview.Current.RequestReview(false);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each star handler paints stars 1 to n blue and the rest gray, then sets RatingStart to
        /// n. For example, tapping the third star gives three blue stars and a rating of 3.
        /// </summary>
        private void start1_Clicked(object sender, EventArgs e)
        {
            start1.Source = ImageSource.FromFile("starBlue");
            start2.Source = ImageSource.FromFile("starGray");
            start3.Source = ImageSource.FromFile("starGray");
            start4.Source = ImageSource.FromFile("starGray");
            start5.Source = ImageSource.FromFile("starGray");
            Feedback.RatingStart = 1;
        }

        private void start2_Clicked(object sender, EventArgs e)
        {
            start1.Source = ImageSource.FromFile("starBlue");
            start2.Source = ImageSource.FromFile("starBlue");
            start3.Source = ImageSource.FromFile("starGray");
            start4.Source = ImageSource.FromFile("starGray");
            start5.Source = ImageSource.FromFile("starGray");
            Feedback.RatingStart = 2;
        }

        private void start3_Clicked(object sender, EventArgs e)
        {
            start1.Source = ImageSource.FromFile("starBlue");
            start2.Source = ImageSource.FromFile("starBlue");
            start3.Source = ImageSource.FromFile("starBlue");
            start4.Source = ImageSource.FromFile("starGray");
            start5.Source = ImageSource.FromFile("starGray");
            Feedback.RatingStart = 3;
        }

        private void start4_Clicked(object sender, EventArgs e)
        {
            start1.Source = ImageSource.FromFile("starBlue");
            start2.Source = ImageSource.FromFile("starBlue");
            start3.Source = ImageSource.FromFile("starBlue");
            start4.Source = ImageSource.FromFile("starBlue");
            start5.Source = ImageSource.FromFile("starGray");
            Feedback.RatingStart = 4;
        }

        /// <summary>
        /// All five stars turn blue. This rating needs no comment unless Complaint is selected.
        /// </summary>
        private void start5_Clicked(object sender, EventArgs e)
        {
            start1.Source = ImageSource.FromFile("starBlue");
            start2.Source = ImageSource.FromFile("starBlue");
            start3.Source = ImageSource.FromFile("starBlue");
            start4.Source = ImageSource.FromFile("starBlue");
            start5.Source = ImageSource.FromFile("starBlue");
            Feedback.RatingStart = 5;
        }
    }
}
