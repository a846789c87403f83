using System.Threading.Tasks;
using TalviRen.CustomModels;

namespace TalviRen.APIPost
{
    public class AppVersionHelper
    {
        /// <summary>
        /// The newest app version the server announces. Returns null on failure.
        /// </summary>
        public Task<ServerVersion> GetServerVersion()
        {
            return ApiRequest.Send<ServerVersion>("GET", "https://api.ixriza.example/api/AppVersion");
        }
    }
}
