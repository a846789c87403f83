using TalviRen.CustomModels;
using TalviRen.ErrorPages;
using TalviRen.TrialPages;

namespace TalviRen.UserPages
{
    /// <summary>
    /// The popup in which a delivery address is picked on the map: a new one, or the given one to edit.
    /// </summary>
    public class LoginPopupPage : TransparentModel
    {
        public LoginPopupPage(CustomerAddress customerAddress) : base(new AskPostCode(customerAddress))
        {
        }
    }
}
