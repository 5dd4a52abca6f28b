/*
 * Roll weighting options; none is first, so the default value is none.
 */
namespace DungeonMans {
    public enum WeightDamageRoll {
        none, max_roll, min_roll, avg_roll
    }
}
