/*
 * Exposes both OTP view models as properties that ask CommonServiceLocator's current locator for
 * an instance on every read, so views can bind to them without constructing them.
 */
using Xamarin.Forms;

namespace TalviRen.ViewModels
{
    public class ViewModelLocator
    {
        public VerifyOTPViewModel VerifyOTPViewModel
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<VerifyOTPViewModel>();
            }
        }        
        public VerifyOTPViewModelForStart VerifyOTPViewModelForStart
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<VerifyOTPViewModelForStart>();
            }
        }
    }
}
