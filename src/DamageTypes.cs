using System;

namespace DungeonMans
{
    [Flags]
    public enum DamageTypes
    {
        NONE = 0,
        DMG_NONE = 0,
        DMG_MELEE = 1 << 0,
        DMG_RANGED = 1 << 1,
        DMG_SPELL = 1 << 2,
        DMG_FIRE = 1 << 3,
        DMG_ICE = 1 << 4,
        DMG_POISON = 1 << 5,
        DMG_STARLIGHT = 1 << 6,
        DMG_PURPLE = 1 << 7,
        DMG_BLEED = 1 << 8,
        DMG_RANDOMELEMENT = 1 << 9,
        DMG_TYPELESS = 1 << 10,
        DMG_MAX = 1 << 11,
        // marker bit, not a damage type: the armor has already been passed
        HAS_BEEN_ARMOR_PENETRATED = 1 << 12,
    }
}
