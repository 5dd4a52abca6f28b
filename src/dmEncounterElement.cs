using System.Linq;

namespace DungeonMans {
    //stores a string that was read in from a line. It's just one constraint or encounter element.
    public struct dmEncounterElement {
        public string monster;
        /// <summary>
        /// Kept as raw text from the line, not parsed to a number.
        /// </summary>
        public string quantity;

    }
}
