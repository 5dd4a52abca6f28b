/*
 * Holds the statistics of one run, with per-level data kept in arrays of 30 slots.
 */
using System.Collections.Generic;

namespace DungeonMans
{
	public class dmStoredRecord
	{
		public long stepsTaken;

		public long[] stepsTakenPerLevel;

		public string strPlayerName;

		public Dictionary<string, List<AttackRecord>>[] heroAttackMonsterCollection;

		public Dictionary<string, List<AttackRecord>>[] monsterAttackHeroCollection;

		public Dictionary<string, int>[] monsterKills;

		public int iTotalMoneyEarned;

		public int[] iMoneyPerLevel;

		public int iFinalLevel;

		public int iFinalXPTotal;

		public string strClass;

		public bool bVictory;

		public string strMonsterThatKilledYou;

		public Dictionary<string, int> masteryPoints;

		public List<string> perksSelected;

		public dmStoredRecord()
		{
			// Every per-level array has 30 slots, indices 0 to 29, so a level index outside that
			// range throws IndexOutOfRangeException.
			stepsTakenPerLevel = new long[30];

			heroAttackMonsterCollection = new Dictionary<string, List<AttackRecord>>[30];
			monsterAttackHeroCollection = new Dictionary<string, List<AttackRecord>>[30];

			monsterKills = new Dictionary<string, int>[30];

			iMoneyPerLevel = new int[30];

			masteryPoints = new Dictionary<string, int>();

			perksSelected = new List<string>();

			// Each slot gets an empty dictionary up front, so callers can add entries for any of
			// the 30 levels without null checks. The long and int arrays start at zero.
			for (int i = 0; i < 30; ++i)
			{
				heroAttackMonsterCollection[i] = new Dictionary<string, List<AttackRecord>>();
				monsterAttackHeroCollection[i] = new Dictionary<string, List<AttackRecord>>();

				monsterKills[i] = new Dictionary<string, int>();
			}
		}
	}
}
