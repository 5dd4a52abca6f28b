// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Audio, XACT): silent, but cue state and variables follow the calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// Nothing is read from the settings or bank files beyond their existence, and each cue keeps
    /// its own play state and variable table.
    /// </summary>
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile)
        {
            if (settingsFile == null) throw new ArgumentNullException("settingsFile");
            if (!File.Exists(settingsFile)) throw new FileNotFoundException("The audio engine settings file was not found.", settingsFile);
        }
        public bool IsDisposed { get; private set; }
        public void Update() { }
        public void Dispose() { IsDisposed = true; }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            if (audioEngine == null) throw new ArgumentNullException("audioEngine");
            if (!File.Exists(nonStreamingWaveBankFilename)) throw new FileNotFoundException("The wave bank file was not found.", nonStreamingWaveBankFilename);
        }
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            if (audioEngine == null) throw new ArgumentNullException("audioEngine");
            if (!File.Exists(filename)) throw new FileNotFoundException("The sound bank file was not found.", filename);
        }
        public bool IsDisposed { get; private set; }
        // The bank's cue table is not read, so every name gives a cue.
        public Cue GetCue(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            return new Cue(name);
        }
        public void PlayCue(string name) { GetCue(name).Play(); }
        public void Dispose() { IsDisposed = true; }
    }

    public class Cue : IDisposable
    {
        private enum State { Prepared, Playing, Paused, Stopped }
        private State state = State.Prepared;
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>();
        internal Cue(string name) { Name = name; }
        public string Name { get; private set; }
        public bool IsPrepared { get { return state == State.Prepared; } }
        public bool IsPlaying { get { return state == State.Playing || state == State.Paused; } }
        public bool IsPaused { get { return state == State.Paused; } }
        public bool IsStopped { get { return state == State.Stopped; } }
        public bool IsStopping { get { return false; } }
        public bool IsDisposed { get; private set; }
        public void Play() { state = State.Playing; }
        public void Pause() { if (state == State.Playing) state = State.Paused; }
        public void Resume() { if (state == State.Paused) state = State.Playing; }
        /// <summary>
        /// The options argument is ignored here, and the cue stops at once, so IsStopping never
        /// becomes true. In XNA, AsAuthored lets the cue's authored release play out before it
        /// stops.
        /// </summary>
        public void Stop(AudioStopOptions options) { state = State.Stopped; }
        public void SetVariable(string name, float value) { variables[name] = value; }
        public float GetVariable(string name)
        {
            float v;
            return variables.TryGetValue(name, out v) ? v : 0f;
        }
        public void Dispose() { IsDisposed = true; state = State.Stopped; }
    }
}
