/*
 * Loads the current customer's orders from the server and sorts them by descending ID. Each order
 * becomes an OrderHistoryView row that holds its status, date, an amount-and-items summary and any
 * existing rating. The rows list is shared by the load loop, the tap handler and a MessagingCenter
 * subscription, so a "FeedbackAdded" message from AddFeedbackView updates the matching row in
 * place. Tapping a row always offers "Order again", which re-adds items through OrderHelper and
 * broadcasts each one. A completed, unrated order also offers "Rate this order", which opens the
 * feedback popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviRen.APIPost;
using TalviRen.CustomModels;
using TalviRen.Helper;
using TalviRen.TrialPages;
using OD.Data;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviRen.UserPages
{
    /// <summary>
    /// The customer's orders, newest first, with their rating; a tapped order can be ordered again
    /// or rated.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderHistoryPage : ContentPage
    {
        /// <summary>
        /// Kept next to rows so a tapped row's OrderId can be mapped back to the full Order with
        /// its items.
        /// </summary>
        List<Order> orders = new List<Order>();
        List<OrderHistoryView> rows = new List<OrderHistoryView>();

        public OrderHistoryPage()
        {
            InitializeComponent();
            // The row is looked up by OrderId when the message arrives, so a new rating updates
            // its row without a reload.
            MessagingCenter.Subscribe<AddFeedbackView, OrderFeedback>(this, "FeedbackAdded", (sender, feedback) => ShowFeedback(rows.FirstOrDefault(x => x.OrderId == feedback.OrderId), feedback));
            // LoadOrders is async void, so the constructor returns before any order arrives; the
            // list is filled only after the whole loop has finished.
            LoadOrders();
        }

        async void LoadOrders()
        {
            var customer = await new CustomerPostHelper().GetCustomer(StaticFields.CurrentCustomer.ID);
            // A null customer or a null Orders collection becomes an empty list, which later shows
            // lblEmpty. Orders with higher IDs come first.
            orders = customer?.Orders?.OrderByDescending(x => x.ID).ToList() ?? new List<Order>();
            var feedbackHelper = new DailyOffersHelper();
            foreach (var order in orders)
            {
                // Status uses PrinterStatus and falls back to Status when that is null. Amount is
                // the subtotal with two decimals followed by the items. For example, SubTotal 250
                // with 2 Naan and 1 Dal gives "₹250.00 · 2 x Naan, 1 x Dal". A null SubTotal shows
                // as 0.00.
                var row = new OrderHistoryView
                {
                    OrderId = order.ID,
                    PaymentType = order.PaymentType,
                    Status = order.PrinterStatus ?? order.Status,
                    OrderItems = order.OrderItems.ToList(),
                    OrderDate = order.OrderDate?.ToString("dd MMM yyyy"),
                    Amount = "₹" + (order.SubTotal ?? 0).ToString("F2") + " · " + string.Join(", ", order.OrderItems.Select(x => x.Qta + " x " + x.Name))
                };
                // Feedback is awaited one order at a time, so loading takes longer as the number
                // of orders grows. ShowFeedback must run after Status is set, because the rating
                // button depends on Status.
                ShowFeedback(row, await feedbackHelper.GetOrderFeedback(order.ID));
                rows.Add(row);
            }
            listOrders.ItemsSource = rows;
            lblEmpty.IsVisible = rows.Count == 0;
            Loader.IsVisible = false;
        }

        /// <summary>
        /// Sets a row's four feedback fields from one feedback object. With feedback, the rating
        /// text shows and the button hides. Without feedback, the button shows only when Status is
        /// exactly "Completed". For example, RatingStart 4 with the comment "Good" gives "Your
        /// rating: 4/5 Good".
        /// </summary>
        void ShowFeedback(OrderHistoryView row, OrderFeedback feedback)
        {
            row.orderFeedback = feedback;
            row.ShowFeedback = feedback != null;
            row.ShowFeedbackButton = feedback == null && row.Status == "Completed";
            row.FeedbackText = feedback == null ? "" : "Your rating: " + feedback.RatingStart + "/5 " + feedback.Comments;
        }

        async void listOrders_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var row = e.Item as OrderHistoryView;
            // Rows are built from orders, so every row's OrderId has a matching order here.
            var order = orders.First(x => x.ID == row.OrderId);
            // The action sheet returns the chosen button label as a string, and the checks below
            // compare against those labels, so the two sets of strings must stay identical.
            var action = row.ShowFeedbackButton
                ? await DisplayActionSheet("Order #" + row.OrderId, "Cancel", null, "Order again", "Rate this order")
                : await DisplayActionSheet("Order #" + row.OrderId, "Cancel", null, "Order again");
            if (action == "Rate this order")
            {
                await Navigation.PushPopupAsync(new TransparentModel(new AddFeedbackView(order.ID)));
            }
            else if (action == "Order again")
            {
                // AddOrderAgain returns the menu items it added, and each one is broadcast as
                // "AddOrderItem".
                var added = new OrderHelper().AddOrderAgain(order);
                foreach (var menuItem in added)
                {
                    MessagingCenter.Send(this, "AddOrderItem", menuItem);
                }
                // If nothing was added, the page stays open and shows an explanation; otherwise
                // the modal is popped.
                if (added.Count == 0)
                {
                    await DisplayAlert("Order again", "None of these items is on the menu now", "Ok");
                    return;
                }
                await Navigation.PopModalAsync();
            }
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
