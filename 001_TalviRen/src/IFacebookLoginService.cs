/*
 * Contract exposing an access token, a two-string change callback and logout.
 */
using System;

namespace TalviRen
{
    public interface IFacebookLoginService
    {
        string AccessToken { get; }

        Action<string, string> AccessTokenChanged { get; set; }

        void Logout();
    }
}
