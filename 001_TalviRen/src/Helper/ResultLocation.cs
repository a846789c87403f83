/*
 * Response shape holding a status string and a list of postcode-distance pairs.
 */
using System.Collections.Generic;

namespace TalviRen.Helper
{
    public class ResultLocation
    {
        public string status { get; set; }
        public List<LocationHelp> result { get; set; }
    }
}
