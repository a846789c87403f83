/*
 * Xamarin.Forms map that also holds a settable list of custom pins.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace TalviRen.Helper
{
    public class CustomMap:Map
    {
        public List<CustomPin> CustomPins { get; set; }
    }
}
