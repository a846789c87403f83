/*
 * Holds the display state for one past order (its id, payment and status text, date and amount
 * already formatted as strings, the item list with a height for its list view, and the feedback
 * values and flags), with every setter storing into its backing field through the inherited
 * SetProperty and no value computed here.
 */
using TalviRen.CustomModels;
using TalviRen.Services;
using TalviRen.ViewModels;
using Newtonsoft.Json;
using OD.Data;
using System.Collections.Generic;
using Xamarin.Forms;
namespace TalviRen.UserPages
{
    public class OrderHistoryView : BaseViewModel
    {
        int _OrderId;
        public int OrderId { get => _OrderId; set { SetProperty(ref _OrderId, value); } }

        string _PaymentType;
        public string PaymentType { get => _PaymentType; set { SetProperty(ref _PaymentType, value); } }
        string _Status;
        public string Status { get => _Status; set { SetProperty(ref _Status, value); } }

        /// <summary>
        /// Nothing in this class ties this height to OrderItems, so it must be set separately
        /// whenever the item list changes.
        /// </summary>
        double _OrderItemListViewHeight;
        public double OrderItemListViewHeight { get => _OrderItemListViewHeight; set { SetProperty(ref _OrderItemListViewHeight, value); } }

        List<OrderItem> _OrderItems;
        public List<OrderItem> OrderItems { get => _OrderItems; set { SetProperty(ref _OrderItems, value); } }

        /// <summary>
        /// Date and amount are kept as strings, so any formatting happens before assignment.
        /// </summary>
        string _OrderDate;
        public string OrderDate { get => _OrderDate; set { SetProperty(ref _OrderDate, value); } }

        string _Amount;
        public string Amount { get => _Amount; set { SetProperty(ref _Amount, value); } }

        private string _FeedbackText;
        public string FeedbackText { get => _FeedbackText; set { SetProperty(ref _FeedbackText, value); } }

        /// <summary>
        /// orderFeedback and FeedbackText are independent; setting one does not update the other.
        /// </summary>
        private OrderFeedback _orderFeedback;

        public OrderFeedback orderFeedback { get => _orderFeedback; set { SetProperty(ref _orderFeedback, value); } }

        /// <summary>
        /// ShowFeedback and ShowFeedbackButton are separate flags, and no logic here keeps them
        /// consistent.
        /// </summary>
        bool _ShowFeedback;
        public bool ShowFeedback { get => _ShowFeedback; set { SetProperty(ref _ShowFeedback, value); } }


        bool _ShowFeedbackButton;
        public bool ShowFeedbackButton { get => _ShowFeedbackButton; set { SetProperty(ref _ShowFeedbackButton, value); } }
    }
}
