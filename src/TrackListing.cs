namespace DungeonMans
{
    /// <summary>
    /// Music tracks; each indexes dmAudio's cue array (20 slots), MAX_TRACKS means "no track".
    /// </summary>
    public enum TrackListing
    {
        OVERWORLD,
        DUNGEON_INTRO_1,
        DUNGEON_LOOP_1,
        DUNGEON_DANGER,
        DUNGEON_INTRO_2,
        DUNGEON_LOOP_2,
        DUNGEON_INTRO_3,
        DUNGEON_LOOP_3,
        DUNGEON_INTRO_4,
        DUNGEON_LOOP_4,
        DUNGEON_VICTORY,
        ACADEMY,
        OUTDOOR_BATTLE_1,
        OUTDOOR_BATTLE_2,
        OUTDOOR_BATTLE_3,
        CRYPT,
        DUNGEON_FINAL,
        PLAYER_DEATH,
        TITLE,
        TOWN,
        MAX_TRACKS
    }
}
