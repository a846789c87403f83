// Stand-in for the Plugin.StoreReview app-store review prompt (not rebuilt here): it counts requests.
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        int Requests { get; }
        Task RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new DeviceStoreReview();

        class DeviceStoreReview : IStoreReview
        {
            public int Requests { get; private set; }

            public Task RequestReview(bool testMode)
            {
                Requests++;
                return Task.CompletedTask;
            }
        }
    }
}
