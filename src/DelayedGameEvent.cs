/*
 * Plain data record for a deferred event, holding a caster, a power, start and end locations, a
 * remaining time and an optional item to drop.
 */
namespace DungeonMans
{
    public class DelayedGameEvent
    {
        public dmCreature caster;
        public LocValue startLoc;
        public LocValue endLoc;
        public dmSpecialPower power;
        public float fRemainingTime;
        public bool bSendDeathFlagToActors;
        public dmItem treasureToDrop;
    }
}
