namespace DungeonMans
{
#if INCLUDE_EXPANSION_PRIMORDIAL
    public class RecurringDamage
    {
        public dmDamageModifier damage;
        public int iRepeatEveryAP;
        public int iCountdown;
    }
#endif
}
