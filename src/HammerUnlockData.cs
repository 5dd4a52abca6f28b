/*
 * Plain record of fields: archetype and display strings, a hammer type, an unlocked flag and a
 * tier.
 */
namespace DungeonMans
{
    public class HammerUnlockData
    {
        public string strArchetype;
        public string strFriendlyName;
        public string strDescription;
        public UpgradeHammerType hammerType;

        public bool bUnlocked;
        public int iTier;
    }
}
