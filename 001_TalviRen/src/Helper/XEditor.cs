/*
 * Subclass of Editor with no added behaviour; it only introduces a separate type.
 */
using Xamarin.Forms;

namespace TalviRen.Helper
{
    public class XEditor: Editor
    {
        public XEditor():base()
        {

        }
    }
}
