/*
 * Pairs a postcode with a distance; no unit is fixed here.
 */
namespace TalviRen.Helper
{
    public class LocationHelp
    {
        public string postcode { get; set; }
        public double distance { get; set; }
    }
}
