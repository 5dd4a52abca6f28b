// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Media): silent, but player state follows the calls.
using System;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Song : IDisposable
    {
        public string Name { get; private set; }
        private Song(string name) { Name = name; }
        /// <summary>
        /// The uri is ignored and nothing is loaded, so a Song only keeps its name.
        /// </summary>
        public static Song FromUri(string name, Uri uri) { return new Song(name); }
        public void Dispose() { }
    }

    public static class MediaPlayer
    {
        public static MediaState State { get; private set; }
        public static float Volume { get; set; } = 1f;
        public static bool IsMuted { get; set; }
        public static bool IsRepeating { get; set; }
        public static void Play(Song song) { State = MediaState.Playing; }
        public static void Pause() { if (State == MediaState.Playing) State = MediaState.Paused; }
        public static void Resume() { if (State == MediaState.Paused) State = MediaState.Playing; }
        public static void Stop() { State = MediaState.Stopped; }
    }
}
