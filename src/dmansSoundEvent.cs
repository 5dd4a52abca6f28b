/*
 * Sound playback commands; STOP is first, so default(dmansSoundEvent) is STOP.
 */
namespace DungeonMans {
    enum dmansSoundEvent {
        STOP, PLAY, PAUSE, FADE_OUT_THEN_PAUSE, 
		FADE_OUT_THEN_STOP, FADE_IN, FADE_OUT_THEN_NEXT, PLAY_THEN_NEXT_TRACK,
        FADE_TO_GOAL
     };
}
