/*
 * MAX comes last, so its value 4 equals the preceding member count.
 */
namespace DungeonMans {
    public enum UpgradeHammerType {
        weapon, armor, shield, any, MAX

    }
}
