// Stand-in for the Lottie.Forms package (not served here): the animation view with the properties the
// app's XAML sets. It plays nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum AnimationSource { AssetOrBundle, Url, Json, Stream, EmbeddedResource }

    public enum RepeatMode { Restart, Reverse, Infinite }

    public class AnimationView : View
    {
        public string Animation { get; set; }
        public AnimationSource AnimationSource { get; set; }
        public int RepeatCount { get; set; }
        public bool AutoPlay { get; set; }
        public RepeatMode RepeatMode { get; set; }
    }
}
