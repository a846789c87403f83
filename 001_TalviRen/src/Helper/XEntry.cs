/*
 * Subclass of Entry with no added behaviour; it only introduces a separate type.
 */
using Xamarin.Forms;

namespace TalviRen.Helper
{
    public class XEntry : Entry
    {
        public XEntry(): base()
        {
            
        }
    }
}
