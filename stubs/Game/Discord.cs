// Stand-in for the host game's Discord binding: the rich presence activity that the game shows.
using System.Runtime.CompilerServices;

namespace Discord
{
    public struct ActivityAssets
    {
        public string LargeImage;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityAssets Assets;
    }

    public class ActivityManager
    {
        /// <summary>The activity shown now (the stand-in sends it nowhere).</summary>
        public Activity Current { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateActivity(Activity activity)
        {
            Current = activity;
        }
    }
}
