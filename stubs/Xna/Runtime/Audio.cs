// Stand-in for the XNA Framework 3.1: sound effects, songs and the media player; playing records a sound on the text screen.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// A sound effect loaded from a WAV file; playing it is recorded, not heard.
    /// </summary>
    public class SoundEffect
    {
        internal SoundEffect(string name, TimeSpan duration)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Play() { return Play(1, 0, 0); }

        public bool Play(float volume, float pitch, float pan)
        {
            TextScreen.Sound("sound", Name);
            return true;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// A song loaded from a WAV file, named by its asset name.
    /// </summary>
    public class Song
    {
        internal Song(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    /// <summary>
    /// Plays one song at a time; starting one is recorded on the text screen.
    /// </summary>
    public static class MediaPlayer
    {
        public static bool IsRepeating { get; set; }
        public static float Volume { get; set; }

        public static void Play(Song song) { TextScreen.Sound("song", song.Name); }

        public static void Stop() { }

        internal static void Reset()
        {
            IsRepeating = false;
            Volume = 1;
        }
    }
}
