/*
 * Subclass of ListView with no added behaviour; it only introduces a separate type.
 */
using Xamarin.Forms;

namespace TalviRen.Helper
{
    public class XListView : ListView
    {
        public XListView() : base()
        {
            
        }
    }
}
