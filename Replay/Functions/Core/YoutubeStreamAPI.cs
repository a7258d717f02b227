namespace Replay.Functions.Core
{
    /// <summary>
    /// The state of another mod's streamed-song loader, read while a replay waits for its song. That
    /// mod sets it; left unset, Enabled is false and no song is waited for.
    /// </summary>
    public static class YoutubeStreamAPI
    {
        public static bool Enabled;
        /// <summary>
        /// The key of the song the loader has loaded last.
        /// </summary>
        public static string newSongKey;
    }
}
