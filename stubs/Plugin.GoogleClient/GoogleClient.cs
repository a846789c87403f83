// Stand-in for the Plugin.GoogleClient sign-in service (not rebuilt here). The device's Google account
// comes from the DEVICE_GOOGLE_ACCOUNT setting ("id;name;email"); LoginAsync signs it in, or reports
// Canceled when the device has none.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public class GoogleUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public Uri Picture { get; set; }
    }
}

namespace Plugin.GoogleClient
{
    public enum GoogleActionStatus { Canceled, Unauthorized, Completed, Error }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, GoogleActionStatus status)
        {
            Data = data;
            Status = status;
        }

        public T Data { get; }
        public GoogleActionStatus Status { get; }
    }

    public class GoogleClientErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public interface IGoogleClientManager
    {
        bool IsLoggedIn { get; }
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        event EventHandler<GoogleClientErrorEventArgs> OnError;
        Task LoginAsync();
        void Logout();
    }

    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new DeviceGoogleClient();

        class DeviceGoogleClient : IGoogleClientManager
        {
            public bool IsLoggedIn { get; private set; }
            public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
            public event EventHandler<GoogleClientErrorEventArgs> OnError;

            public Task LoginAsync()
            {
                var account = Environment.GetEnvironmentVariable("DEVICE_GOOGLE_ACCOUNT")?.Split(';');
                if (account == null || account.Length < 3)
                {
                    OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(null, GoogleActionStatus.Canceled));
                    return Task.CompletedTask;
                }
                IsLoggedIn = true;
                // The picture address is built here from the account id, where the library takes
                // the photo from the signed-in Google profile.
                var user = new GoogleUser { Id = account[0], Name = account[1], Email = account[2], Picture = new Uri("https://accounts.google.com/photo/" + account[0]) };
                OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(user, GoogleActionStatus.Completed));
                return Task.CompletedTask;
            }

            /// <summary>
            /// Logout only clears IsLoggedIn here; the library also signs the account out of the
            /// Google SDK.
            /// </summary>
            public void Logout() => IsLoggedIn = false;
        }
    }
}
