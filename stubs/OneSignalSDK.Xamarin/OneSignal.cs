// Stand-in for the OneSignalSDK.Xamarin push service (not rebuilt here): it keeps what the app tells it and says so
// on standard error, as the phone's log would.
using System;
using System.Threading.Tasks;

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public string AppId { get; private set; }
        public bool PushPrompted { get; private set; }
        public string ExternalUserId { get; private set; }

        public void Initialize(string appId)
        {
            AppId = appId;
            Console.Error.WriteLine("push: initialised for app " + appId);
        }

        public Task<bool> PromptForPushNotificationsWithUserResponse()
        {
            PushPrompted = true;
            return Task.FromResult(true);
        }

        public void SetExternalUserId(string externalId)
        {
            ExternalUserId = externalId;
            Console.Error.WriteLine("push: this device is customer " + externalId);
        }
    }
}
