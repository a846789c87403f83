using System;
using System.Threading.Tasks;
using OD.Data;

namespace TalviRen.APIPost
{
    /// <summary>
    /// Orders on the order API. Failures give null.
    /// </summary>
    public class OrderPostHelper
    {
        const string Url = "https://api.orderhub.example/api/AOrder";

        /// <summary>
        /// Returns the id the server gave the new order.
        /// </summary>
        public Task<string> PostOrder(Order order)
        {
            return ApiRequest.SendText("POST", Url, order);
        }

        public Task<string> UpdatedOrder(int orderId, string status, string paymentId)
        {
            return ApiRequest.SendText("GET", Url + "/UpdateStatus?id=" + orderId + "&status=" + Uri.EscapeDataString(status ?? "") + "&paymentId=" + Uri.EscapeDataString(paymentId ?? ""));
        }

        public Task<Order> GetOrder(int orderId)
        {
            return ApiRequest.Send<Order>("GET", Url + "/" + orderId);
        }
    }
}
