namespace DungeonMans
{
    /// <summary>
    /// Music tracks; each indexes dmAudio's cue array (20 slots), MAX_TRACKS means "no track". The
    /// lower-case names are the cue names: area data (track_bgm, lower-cased) is parsed into them.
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
        MAX_TRACKS,

        overworld = OVERWORLD, dungeon_loop_01 = DUNGEON_INTRO_1, dungeon_entry_01 = DUNGEON_LOOP_1, dungeon_danger_01 = DUNGEON_DANGER,
        dungeon_loop_02 = DUNGEON_INTRO_2, dungeon_entry_02 = DUNGEON_LOOP_2, dungeon_loop_03 = DUNGEON_INTRO_3, dungeon_entry_03 = DUNGEON_LOOP_3,
        dungeon_loop_swamp = DUNGEON_INTRO_4, dungeon_entry_swamp = DUNGEON_LOOP_4, dungeon_victory_01 = DUNGEON_VICTORY, academy = ACADEMY,
        outdoor_battle_01 = OUTDOOR_BATTLE_1, outdoor_battle_02 = OUTDOOR_BATTLE_2, outdoor_battle_03 = OUTDOOR_BATTLE_3, crypt_loop_01 = CRYPT,
        dungeon_loop_final = DUNGEON_FINAL, player_died = PLAYER_DEATH, title = TITLE, town_01 = TOWN
    }
}
