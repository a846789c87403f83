/*
 * Registers the given user ID as the external user ID with OneSignal's default instance.
 */
using System;
using Newtonsoft.Json.Linq;

namespace TalviRen.PushNotification
{
    public class NotificationService
    {
        public static void CreateExternalUserId(String UserId)
        {
            OneSignalSDK.Xamarin.OneSignal.Default.SetExternalUserId(UserId);
        }
    }
}
