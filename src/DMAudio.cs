using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace DungeonMans
{
/// <summary>
/// Class to manage the various cues. Cues encompass all interactive sound objects in a standard Microsoft cross-platform game
/// built with XACT. This includes SFX, music, etc.
/// To illustrate the point, here's a metaphor I created. SFX/music are the raindrops, rivers, and lakes in the great weather model
/// that is the game's audio system. Cues are the weather forecasters who provide me with cues to make these raindrops fall
/// from the sky (or streams cease to flow).
/// </summary>
public class dmCue
{
    /// <summary>
    /// Object for storing one of the game's soundtracks.
    /// </summary>
    public Cue track;
    private bool bActive;
    public float fCountdown;
    public float fTimerToPlayNextTrack;
    public float fMaxCount = 1.5f;
    private dmansSoundEvent nextEvent;
    private TrackListing nextTrackID;
    public float fFadeGoal;
    public float fFadeDelta;
    public string strTrackName;
    public bool bCheckForStopping;

    public dmCue(string strTrack)
    {
        strTrackName = strTrack;
        
        track = dmAudio.musicCues.GetCue(strTrackName);
        bActive = false;
    }
    /// <summary>
    /// Call to play/resume the music cue.
    /// </summary>
    public void Play()
    {
        // Only a paused cue is resumed. Any other state gets a fresh cue, so calling Play on a cue
        // that is already playing starts the track again from the beginning.
        if (track != null && track.IsPaused)
        {
            track.Resume();
        }
        else
        {
            // A new cue is fetched here because a cue that has been stopped cannot be played
            // again.
            if (track != null)
            {
                track.Stop(AudioStopOptions.Immediate);
                track.Dispose();
            }
            track = dmAudio.musicCues.GetCue(strTrackName);
            track.SetVariable("Volume", (float)dmAudio.musicVolume);
            track.Play();
        }
        bActive = true;
    }
    /// <summary>
    /// Call to stop playback of the soundtrack.
    /// </summary>
    public void Stop()
    {
        track.Stop(AudioStopOptions.AsAuthored);
        bActive = false;
        // Setting STOP also makes Update skip any pending PLAY_THEN_NEXT_TRACK hand-off.
        nextEvent = dmansSoundEvent.STOP;
    }
    /// <summary>
    /// Call to pause the track, fading it out first.
    /// </summary>
    public void FadeOutAndPause()
    {
        bActive = true;
        fCountdown = fMaxCount;
        nextEvent = dmansSoundEvent.FADE_OUT_THEN_PAUSE;
        // MAX_TRACKS clears any queued follow-up track.
        nextTrackID = TrackListing.MAX_TRACKS;
    }
    /// <summary>
    /// Call to stop the track, fading it out first.
    /// </summary>
    public void FadeOutAndStop(float fFadeTime)
    {
        bActive = true;
        if (fFadeTime > 0)
        {
            // A zero or negative time keeps the previous fMaxCount, so it never becomes a zero
            // divisor in Update.
            fMaxCount = fFadeTime;
        }
        fCountdown = fMaxCount;
        nextEvent = dmansSoundEvent.FADE_OUT_THEN_STOP;
    }
    /// <summary>
    /// Call to play and fade in the track until full volume. You may specify the fadeinCountdown
    /// to start the fade in.
    /// </summary>
    /// <param name="fSetCountAt">
    /// The point at which to start the fade in.
    /// </param>
    public void PlayAndFadeIn(float fSetCountAt)
    {
        Play();
        // The start point is clamped to fMaxCount so the fade-in ratio in Update never goes above
        // full volume.
        fCountdown = Math.Min(fSetCountAt, fMaxCount);
        // Play sets the cue to musicVolume; this overrides it to silence until the first Update
        // applies the fade.
        track.SetVariable("Volume", 0.0f);
        nextEvent = dmansSoundEvent.FADE_IN;
        bActive = true;
    }
    /// <summary>
    /// Call to play and fade in the track until full volume. Then when that track's time expires, go to the
    /// next track and restart immediately. By immediately, we mean there's like half a second's worth of silence,
    /// but not more.
    /// </summary>
    /// <param name="nextTrack">
    /// The track to play next.
    /// </param>
    public void PlayAndQueueUp(TrackListing nextTrack)
    {
        PlayAndFadeIn(0.5f);
        // This puts the volume back to full right after PlayAndFadeIn silenced it. The cue stays
        // on FADE_IN only until nextEvent is replaced below, so the queued track starts without a
        // fade.
        track.SetVariable("Volume", (float)dmAudio.musicVolume);
        nextEvent = dmansSoundEvent.PLAY_THEN_NEXT_TRACK;
        nextTrackID = nextTrack;
        bCheckForStopping = true;
        bActive = true;
    }
    /// <summary>
    /// Ditto above, but doesn't first start the CURRENT track playing.
    /// </summary>
    /// <param name="nextTrack"></param>
    public void QueueUp(TrackListing nextTrack)
    {
        nextEvent = dmansSoundEvent.PLAY_THEN_NEXT_TRACK;
        nextTrackID = nextTrack;
        // No stinger time here: the next track waits for this one to stop.
        fTimerToPlayNextTrack = float.MaxValue;
        bCheckForStopping = true;
        bActive = true;
    }
    /// <summary>
    /// Call to fade a track to its goal volume. This doesn't immediately start the fading process.
    /// </summary>
    /// <param name="fGoalVolume"></param>
    /// <param name="fTime"></param>
    public void FadeTo(float fGoalVolume, float fTime)
    {
        float fVolume = track.GetVariable("Volume");
        // The goal is a percentage of the music setting, not a raw volume. Example: goal 80 with
        // musicVolume 50 gives 40. fFadeDelta is volume per second, so the caller must pass a
        // nonzero fTime.
        float fActualVolume = fGoalVolume * (dmAudio.musicVolume /100.0f);

        fFadeGoal = fActualVolume;
        fFadeDelta = fActualVolume - fVolume;
        // Dividing by a zero fTime gives an infinite or NaN delta. DuckMusic and UnDuckMusic set
        // the volume directly when the time is zero, but other callers do not.
        fFadeDelta /= (fTime);
        nextEvent = dmansSoundEvent.FADE_TO_GOAL;
        bActive = true;
    }
    /// <summary>
    /// Call to directly set the actual current volume of the track.
    /// </summary>
    /// <param name="fVolume"></param>
    public void SetVolume(float fVolume )
    {
        track.SetVariable("Volume", fVolume);
    }
    /// <summary>
    /// Call each tick to update the cue's countdown timer. This will cause it to execute whatever nextEvent
    /// has been queued and respond to other timers.
    /// </summary>
    /// <param name="fDeltaTime">
    /// How much time has passed this frame.
    /// </param>
    public void Update(float fDeltaTime)
    {
        // Update the CUE's internal counter.
        if (fCountdown > 0.0f)
        {
            fCountdown -= fDeltaTime;
        }
        if (fTimerToPlayNextTrack >0.0f)
        {
            fTimerToPlayNextTrack -= fDeltaTime;
        }

        // If the track has started fading, tick the fade effects forward.
        if (bActive)
        {
            float fVolume;
            switch(nextEvent)
            {
                case dmansSoundEvent.FADE_TO_GOAL:
                    fVolume = track.GetVariable("Volume");
                    fVolume += fFadeDelta * fDeltaTime;
                    // The 0.05 snap absorbs the last partial step so the fade ends on the goal
                    // exactly; a fade that passes the goal or would go below zero also snaps to
                    // the goal. Example: goal 80, volume 79.97, within 0.05, so the volume becomes
                    // 80 and the cue goes back to PLAY and stops ticking.
                    if (Math.Abs(fVolume - fFadeGoal) < 0.05 || (fVolume) < 0.0f
                        || (fFadeDelta > 0.0f && fVolume > fFadeGoal)
                        || (fFadeDelta < 0.0f && fVolume < fFadeGoal))
                    {
                        fVolume = fFadeGoal;
                        nextEvent = dmansSoundEvent.PLAY;
                        bActive = false;
                    }
                    track.SetVariable("Volume", fVolume);
                    break;
                case dmansSoundEvent.FADE_OUT_THEN_PAUSE:
                    // The volume scales linearly from musicVolume down to 0 as the countdown goes
                    // from fMaxCount to 0. Example: halfway through a 1.5 s fade at musicVolume
                    // 100, the volume is 50.
                    track.SetVariable("Volume", dmAudio.musicVolume * (fCountdown/fMaxCount));
                    if (fCountdown <= 0.0f)
                    {
                        track.Pause();
                        bActive = false;
                    }
                    break;
                case dmansSoundEvent.FADE_OUT_THEN_STOP:
                    track.SetVariable("Volume", dmAudio.musicVolume * (fCountdown / fMaxCount));
                    if (fCountdown <= 0.0f)
                    {
                        track.Stop(AudioStopOptions.AsAuthored);
                        bActive = false;
                    }
                    break;
                case dmansSoundEvent.FADE_IN:
                    // The volume rises in step with the countdown. Example: fMaxCount 1.5 and
                    // fCountdown 0.5 give musicVolume * 1.0/1.5, about 67 when musicVolume is 100.
                    // Starting with a smaller countdown starts the fade partway up.
                    track.SetVariable("Volume", dmAudio.musicVolume * ((fMaxCount - fCountdown)/fMaxCount));
                    if (fCountdown <= 0.0f)
                    {
                        bActive = false;
                    }
                    
                    break;
            }
        }

        if (bCheckForStopping)
        {
            // The next track starts when the stinger timer runs out or the cue stops on its own,
            // whichever comes first. A timer left at zero makes this fire on the first tick.
            if (fTimerToPlayNextTrack <= 0.0f || track.IsStopped || track.IsStopping)
            {
                // Any other event set after queueing (a Stop, for example) cancels the hand-off,
                // but bCheckForStopping stays set.
                if (nextEvent == dmansSoundEvent.PLAY_THEN_NEXT_TRACK)
                {
                    dmAudio.PlayTrack(nextTrackID);
                    bCheckForStopping = false;
                }
            }
        }
    }
}
/// <summary>
/// Static Class to wrap the native Microsoft calls to the XACT cue subsystem. We break these out
/// purely for readability and subsequent debugging.
/// </summary>
public static class dmAudio
{
    public static int musicVolume = 100;
    public static int sfxVolume = 100;
    /// <summary>
    /// How many cues should we open up at minimum?
    /// </summary>
    private const int maxCues = 32;
    /// <summary>
    /// System level definition of the cue engine itself. Required for belt & braces.
    /// </summary>
    private static AudioEngine engine;
    /// <summary>
    /// Object of the entire music sound banks
    /// </summary>
    public static SoundBank musicCues;
    /// <summary>
    /// Object of the entire music sound list.
    /// </summary>
    public static WaveBank musicWaveBank;
    /// <summary>
    /// SFX Tracks are a different class of sound bank from dialog, music, etc.
    /// Music is considered "not very random" whereas SFX are much more random.
    /// </summary>
    private static SoundBank sfxCues;
    /// <summary>
    /// Object of the entire SFX sound bank
    /// </summary>
    private static WaveBank sfxWaveBank;

    /// <summary>
    /// Object array storing the entire music list for the current game.
    /// </summary>
    private static dmCue[] tracks;

    private static dmCue currentMusic;

    public static bool bInitialized = false;

    /// <summary>
    /// Cues correspond to specific SFX. We manage a list of a given cue and then 
    /// cycle through it round-robin style to ensure we have enough cues available to play
    /// all the effects at once... and then still have some left over. 
    /// </summary>
    private static Cue[] openCues;
    private static int openCueIndex;

    /// <summary>
    /// Initializes all the interfaces to the XACT cue subsystem.
    /// Call this method before using any audio in the game.
    /// </summary>
    /// <returns>
    /// If we initialized the audio subsystem properly, this method returns TRUE. Otherwise, if
    /// there didn't appear to be an audio subsystem present, it returns FALSE. Then the game
    /// knows it should just go play without audio.
    /// </returns>
    public static bool Initialize()
    {
        try
        {
            // Only creating the engine is guarded. If the bank files are missing, the constructors
            // below throw to the caller.
            engine = new AudioEngine(@"Content/Audio/dmans2013audio.xgs");
        }
        catch
        {
            bInitialized = false;
            return false;
        }

        musicCues = new SoundBank(engine, @"Content/Audio/Music.xsb");
        musicWaveBank = new WaveBank(engine, @"Content/Audio/Music.xwb");

        // The array has 20 fixed slots indexed by TrackListing, so every enum value used as an
        // index must be below 20. Slots with no cue registered stay null.
        tracks = new dmCue[20];
        
        tracks[(int)TrackListing.OVERWORLD] = new dmCue("overworld");
       
        // The INTRO entries are given the "loop" cues and the LOOP entries the "entry" cues. Track
        // behaviour follows these names, not the enum names.
        tracks[(int)TrackListing.DUNGEON_INTRO_1] = new dmCue("dungeon_loop_01");
        tracks[(int)TrackListing.DUNGEON_LOOP_1] = new dmCue("dungeon_entry_01");
        tracks[(int)TrackListing.DUNGEON_DANGER] = new dmCue("dungeon_danger_01");
       
        tracks[(int)TrackListing.DUNGEON_INTRO_2] = new dmCue("dungeon_loop_02");
        tracks[(int)TrackListing.DUNGEON_LOOP_2] = new dmCue("dungeon_entry_02");
        
        tracks[(int)TrackListing.DUNGEON_INTRO_3] = new dmCue("dungeon_loop_03");
        tracks[(int)TrackListing.DUNGEON_LOOP_3] = new dmCue("dungeon_entry_03");

        tracks[(int)TrackListing.DUNGEON_INTRO_4] = new dmCue("dungeon_loop_swamp");
        tracks[(int)TrackListing.DUNGEON_LOOP_4] = new dmCue("dungeon_entry_swamp");

        tracks[(int)TrackListing.DUNGEON_VICTORY] = new dmCue("dungeon_victory_01");
        tracks[(int)TrackListing.ACADEMY] = new dmCue("academy");
        tracks[(int)TrackListing.OUTDOOR_BATTLE_1] = new dmCue("outdoor_battle_01");
        tracks[(int)TrackListing.OUTDOOR_BATTLE_2] = new dmCue("outdoor_battle_02");
        tracks[(int)TrackListing.OUTDOOR_BATTLE_3] = new dmCue("outdoor_battle_03");
        tracks[(int)TrackListing.CRYPT] = new dmCue("crypt_loop_01");
        tracks[(int)TrackListing.DUNGEON_FINAL] = new dmCue("dungeon_loop_final");
        tracks[(int)TrackListing.PLAYER_DEATH] = new dmCue("player_died");
        tracks[(int)TrackListing.TITLE] = new dmCue("title");
        tracks[(int)TrackListing.TOWN] = new dmCue("town_01");
        // Register other cues here.

        InitSFX();

        bInitialized = true;
        return true; // audio was initialized, everything worked.
    }
    private static void InitSFX()
    {
        // SFX are... uh, random. So multiple tracks.
        openCues = new Cue[maxCues];
         sfxCues = new SoundBank(engine, @"Content/Audio/sfx.xsb");
         sfxWaveBank = new WaveBank(engine, @"Content/Audio/sfx.xwb");
    }
    private static float fFXPauseTimer = 0;

    public static bool PlayUIFX(string strFX)
    {
        // Each public entry point tries to initialize on first use. When there is no audio device,
        // it tries again on every later call and then returns quietly.
        if (!bInitialized && !Initialize())
        {
            return false;
        }
        // This limits UI sounds to at most one every 0.1 s. The timer counts down in Update, so
        // without calls to Update no further UI sounds play.
        if (fFXPauseTimer > 0)
        {
            return false;
        }

        fFXPauseTimer = 0.1f;
        return PlayFX(strFX);
    }
    public static bool PlayFX(string strFX)
    {
        if (!bInitialized && !Initialize())
        {
            return false;
        }

        // Actually play a sound effect.
        if (openCues[openCueIndex] != null)
        {
            if (openCues[openCueIndex].IsPlaying)
            {
                openCues[openCueIndex].Stop(AudioStopOptions.Immediate);
            }
            openCues[openCueIndex].Dispose();
        }

        // An unknown cue name throws in GetCue. That is reported as false, and openCueIndex does
        // not move.
        try
        {
            openCues[openCueIndex] = sfxCues.GetCue(strFX);
        }
        catch
        {
            return false;
        }
        openCues[openCueIndex].SetVariable("Volume", (float)sfxVolume);
        openCues[openCueIndex].Play();
        openCueIndex += 1;
        if (openCueIndex >= maxCues)
        {
            openCueIndex = 0;
        }
        return true;

    }

    /// <summary>
    /// Sets the overall music volume to the specified volume. Valid inputs are from 0 to 100.
    /// </summary>
    /// <param name="iNewVolume"></param>
    public static void SetMusicVolume(int iNewVolume)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        // The value is not clamped here. ChangeMusicVolume is the only path that keeps it within
        // 0..100.
        musicVolume = iNewVolume;
        if (currentMusic != null)
        {
            // This sets the raw cue volume straight away. A fade still running on this cue
            // overwrites it on the next Update.
            currentMusic.SetVolume(iNewVolume);
        }
    }
    /// <summary>
    /// Changes the overall volume of the music by the specified number. Positive numbers increase the
    /// volume, negative numbers reduce it. Valid values are 0...100.
    /// </summary>
    /// <param name="iDelta"></param>
    public static void ChangeMusicVolume(int iDelta)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        musicVolume += iDelta;
        if (musicVolume > 100)
        {
            musicVolume = 100;
        }
        if (musicVolume < 0)
        {
            musicVolume = 0;
        }

        SetMusicVolume(musicVolume);
    }
    /// <summary>
    /// Sets the overall SFX volume to the specified value. Valid values are 0...100.
    /// </summary>
    /// <param name="iNewVolume"></param>
    public static void SetSFXVolume(int iNewVolume)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        sfxVolume = iNewVolume;
    }
    /// <summary>
    /// Changes the overall volume of the SFX by the specified number. Positive numbers increase the
    /// volume, negative numbers reduce it. Valid values are 0...100.
    /// </summary>
    /// <param name="iDelta"></param>
    public static void ChangeSFXVolume(int iDelta)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        sfxVolume += iDelta;
        if (sfxVolume > 100)
        {
            sfxVolume = 100;
        }
        if (sfxVolume < 0)
        {
            sfxVolume = 0;
        }

        // This call re-applies the music volume, not the SFX volume. The new sfxVolume only
        // affects effects started later.
        SetMusicVolume(musicVolume);
    }
    /// <summary>
    /// Call every tick to update the cue system (primarily used for countdowns).
    /// </summary>
    /// <param name="fDeltaTime">
    /// Time elapsed this frame.
    /// </param>
    public static void Update(float fDeltaTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        engine.Update();
        // Update the music playback timer.
        for (int i = 0; i < tracks.Length; i++ )
        {
            if (tracks[i] != null)
            {
                tracks[i].Update(fDeltaTime);
            }
        }
        // Update the SFX playback timer.
        if (fFXPauseTimer > 0)
        {
            fFXPauseTimer -= fDeltaTime;
        }
    }
    /// <summary>
    /// Call when the player enters the overworld to start the overworld music.
    /// </summary>
    public static void TransitionToOverworld()
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        dmCue overWorld = tracks[(int)TrackListing.OVERWORLD];
        // The overworld cue is not stopped when it is already current, so PlayAndFadeIn can resume
        // it if it is paused.
        if ((currentMusic != null) && (currentMusic != overWorld))
        {
            currentMusic.Stop();
        }
        currentMusic = tracks[(int)TrackListing.OVERWORLD];
        tracks[(int)TrackListing.OVERWORLD].PlayAndFadeIn(3.0f);
    }
    /// <summary>
    /// Call when the player leaves the overworld to fade out the overworld music and/or pause it.
    /// </summary>
    /// <param name="fFadeTime"></param>
    public static void TransitionOutOfOverworld(float fFadeTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        // fMaxCount is the divisor in the fade-out ratio, so, as in FadeOutAndStop, a zero or
        // negative fFadeTime keeps the previous value.
        if (fFadeTime > 0)
        {
            tracks[(int)TrackListing.OVERWORLD].fMaxCount = fFadeTime;
        }
        tracks[(int)TrackListing.OVERWORLD].FadeOutAndPause();
    }
    /// <summary>
    /// Call any time you want the music playback to fade out and stop.
    /// </summary>
    /// <param name="fFadeTime"></param>
    public static void FadeOut(float fFadeTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        if (currentMusic != null)
        {
            currentMusic.FadeOutAndStop(fFadeTime);
        }
    }
    /// <summary>
    /// Call when you want the game to play a specific track that you know by its proper ID. Call
    /// this only if you know what you're doing and what track you wish to play.
    /// </summary>
    /// <param name="trackToPlay"></param>
    public static void PlayTrack(TrackListing trackToPlay)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        currentMusic = tracks[(int)trackToPlay];
        tracks[(int)trackToPlay].Play();
    }
    /// <summary>
    /// Call when you just want to stop all the music immediately.
    /// </summary>
    public static void StopMusic()
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        if (currentMusic != null)
        {
            currentMusic.Stop();
        }
    }
    /// <summary>
    /// Call when you want the game to auto-stop ALL audio.
    /// </summary>
    public static void StopEverything()
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        for (int i = 0; i < tracks.Length; i++)
        {
            if (tracks[i] != null)
            {
                tracks[i].Stop();
            }
        }
    }
    /// <summary>
    /// Call when you want the music to play at 80% volume without actually muting it.
    /// </summary>
    /// <param name="fDuckTime"></param>
    public static void DuckMusic(float fDuckTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        if (currentMusic != null)
        {
            if (fDuckTime == 0.0f)
            {
                // Ducking targets 80% of the current music setting. Example: musicVolume 50 gives
                // 40.
                currentMusic.track.SetVariable("Volume", 80.0f * (musicVolume / 100.0f));
            }
            else
            {
                currentMusic.FadeTo(80, fDuckTime);
            }
        }
    }
    /// <summary>
    /// Call when you want the music to return to 100% volume (from a 80% ducked state usually).
    /// </summary>
    /// <param name="fDuckTime"></param>
    public static void UnDuckMusic(float fDuckTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        if (currentMusic != null)
        {
            if (fDuckTime == 0.0f)
            {
                currentMusic.track.SetVariable("Volume", 100.0f * (musicVolume / 100.0f));
            }
            else
            {
                currentMusic.FadeTo(100, fDuckTime);
            }
        }
    }
    /// <summary>
    /// Used to start any music that plays when the user enters an area in the game (used by dungeon parser only).
    /// Input is a string version of what you'd use the other EnterArea method for. EXCEPT the input may also be null.
    /// In which case nothing plays, as you'd expect.
    /// </summary>
    /// <param name="strAreaMusic"></param>
    public static void EnterArea(string strAreaMusic, string strStartingStinger, float fStingerTime)
    {
        if (!bInitialized && !Initialize())
        {
            return; 
        }
        if (strAreaMusic == null)
        {
            return;
        }
        // Enum.Parse throws on a name that is not a TrackListing value. Parsing is case-sensitive.
        TrackListing eMusic = (TrackListing)Enum.Parse(typeof(TrackListing), strAreaMusic);
        // Without a stinger, the area music fades in over 1 second.
        if (strStartingStinger == null || strStartingStinger == "")
        {
            EnterArea(eMusic, 1.0f);
            return;
        }
        TrackListing eStartingStinger = (TrackListing)Enum.Parse(typeof(TrackListing), strStartingStinger);
        EnterArea(eMusic, eStartingStinger, fStingerTime);
    }
    /// <summary>
    /// Call this when the player enters an area to start the area music
    /// </summary>
    /// <param name="areaMusic">
    /// Which music clip to play.
    /// </param>
    /// <param name="fFadeInTime">
    /// How long the music will take to fade into placing remotely close to its proper volume.
    /// </param>
    public static void EnterArea(TrackListing areaMusic, float fFadeInTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }

        tracks[(int)areaMusic].PlayAndFadeIn(fFadeInTime);
        currentMusic = tracks[(int)areaMusic];
    }

    /// <summary>
    /// Another variant of the above. This one will not start playing the main music cue until the starting stinger plays
    /// through a couple times. Starting stinger can be set to nothing.
    /// </summary>
    /// <param name="areaMusic"></param>
    /// <param name="startingStinger"></param>
    public static void EnterArea(TrackListing areaMusic, TrackListing startingStinger, float fStingerTime)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }

        // The stinger plays first and hands off to areaMusic. currentMusic is not changed until
        // PlayTrack runs at the hand-off.
        tracks[(int)startingStinger].PlayAndQueueUp(areaMusic);
        // This is set after PlayAndQueueUp, so the stinger time counts from now. A value of zero
        // or less means the hand-off happens on the next Update.
        tracks[(int)startingStinger].fTimerToPlayNextTrack = fStingerTime;
    }
    /// <summary>
    /// Used by the dungeon parser ONLY. Only use this if you're really really sure you know what you're doing. 
    /// Have our cue play another track after it finishes.
    /// </summary>
    /// <param name="strQueue"></param>
    public static void QueueTrack(string strQueue)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }
        if (strQueue == null)
        {
            return;
        }
        TrackListing eMusic = (TrackListing)Enum.Parse(typeof(TrackListing), strQueue);
        QueueTrack(eMusic);

    }
    public static void QueueTrack(TrackListing queueThisTrack)
    {
        if (!bInitialized && !Initialize())
        {
            return;
        }

        if (currentMusic == null)
        {
            // With nothing current, the track starts at once instead of being queued.
            PlayTrack(queueThisTrack);
            return;
        }
        currentMusic.QueueUp(queueThisTrack);
    }
    /// <summary>
    /// Accessor. Call when you need to know which track the game is currently playing. Returns
    /// null if nothing is playing at the moment.
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentTrackName()
    {
        if (!bInitialized && !Initialize())
        {
            return null;
        }

        if (currentMusic == null)
        {
            return null;
        }
        // currentMusic stays set after a stop or fade-out, so this returns the last track that was
        // started, even when it is not playing.
        return currentMusic.strTrackName;
    }
}
}
