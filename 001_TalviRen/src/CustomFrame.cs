/*
 * Frame subclass with only an empty constructor and no added behavior.
 */
using Xamarin.Forms;

namespace TalviRen
{
    public class CustomFrame : Frame
    {
        public CustomFrame() { }
    }
}
