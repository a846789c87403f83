/*
 * A map pin that adds an optional heading value, null when unset.
 */
using Xamarin.Forms.Maps;

namespace TalviRen.Helper
{
    public class CustomPin:Pin
    {
        public double? heading { get; set; }

    }
}
