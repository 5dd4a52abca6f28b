/*
 * Weighted lookup table loaded from definition keys. Ordinary keys become members weighted by
 * their value, table_N keys fill numbered sub-table slots, and not_random switches from a random
 * roll to a lookup by number. RollOnTable either walks cumulative weights with a random roll
 * raised by a boost, or, for non-random tables, calls GetEntry to pick the highest weight not
 * above the boost. Values of the form 'table name' dive into another table, and other values go
 * through ParseFormula, which substitutes [sN] seed strings and [tN] rolls on the numbered slots.
 * Weights are compiled lazily on the first roll and recompiled after a load or a removal.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// DUNGEON MANS
	public class dmTable : dmObject
	{
		/// <summary>
		/// -1 means the weights have not been compiled; random tables sum into it, and non-random
		/// tables leave it at -1.
		/// </summary>
		protected int iTotalWeight;
		protected List<TableMember> members;
		/// <summary>
		/// Slot N-1 holds the table name given by a table_N key and read by a [tN] token, so the 32
		/// slots limit N to 1 through 32.
		/// </summary>
		protected string[] ListOfTables;

		public bool bNotRandom;
		/// <summary>
		/// Lets SortNonRandomList sort only once, unless a forced compile asks for another sort.
		/// </summary>
		protected bool bListHasBeenSorted;

		public dmTable()
		{
			iTotalWeight = -1;
			members = new List<TableMember>();

			ListOfTables = new string[32];

		}


		public dmTable GetCopy()
		{
			// The member list and the table array are new containers, so RemoveEntry on the copy
			// does not shrink the source's list.
			return new dmTable
			{
				ArchetypeName = this.ArchetypeName,
				Name = this.Name,
				iTotalWeight = this.iTotalWeight,
				members = new List<TableMember>(this.members),
				ListOfTables = (string[])ListOfTables.Clone(),
				bNotRandom = this.bNotRandom,
				bListHasBeenSorted = this.bListHasBeenSorted
			};
		}

		public int NumberOfEntries()
		{
			return members.Count;
		}

		public bool IsEmpty()
		{
			return (members == null || members.Count == 0);
		}

		public bool RemoveEntry(string strEntry)
		{
			// Every member with that value is removed, then the weights are recompiled so the
			// total matches the members that remain.
			int iNumRemoved = members.RemoveAll(delegate(TableMember tm) { return tm.value == strEntry; });
			if (iNumRemoved == 0)
			{
				return false;
			}

			this.CompileWeights(true);
			return true;
		}
		/*
		 Debug stuff
		 */
		public void DebugDisplayTableContents()
		{
			foreach (TableMember tm in members)
			{
			}
		}

		public override void WriteToSaveGame(System.Xml.XmlWriter w)
		{
			w.WriteStartElement("dmTable");
			w.WriteElementString("sortedList", this.bNotRandom.ToString().ToLowerInvariant());
			w.WriteElementString("nummembers", members.Count.ToString());
			foreach (TableMember member in members)
			{
				// Member values can contain spaces, as in 'table name', so they are encoded into
				// legal element names, and the read side decodes them.
				w.WriteElementString(XmlConvert.EncodeName(member.value), member.weight.ToString());
			}

			for (int i = 0; ListOfTables[i] != null && i < 32; i++)
			{
				w.WriteElementString("table", ListOfTables[i]);
			}
			w.WriteElementString("done", "withtables");

			w.WriteEndElement();
			base.WriteToSaveGame(w);
		}

		public override void ReadFromSaveGame(System.Xml.XmlReader r, dmGame theGame)
		{
			if (r.NodeType == System.Xml.XmlNodeType.Element && r.Name == "dmTable")
			{
				// Reads in the order they were written: bNotRandom, member count, the members, the
				// table names, then the done marker.
				r.Read();
				this.bNotRandom = r.ReadElementContentAsBoolean();
				int len = r.ReadElementContentAsInt();

				TableMember tm;
				for (int i = 0; i < len; i++)
				{
					tm = new TableMember();

					tm.value = XmlConvert.DecodeName(r.Name);
					// Each member is a start tag, text and end tag: this Read moves onto the
					// weight text, and the next two step past the text and the end tag onto the
					// following element.
					r.Read();

					tm.weight = Int32.Parse(r.Value);
					members.Add(tm);

					r.Read();
					r.Read();
				}

				int x = 0;

				// Table elements are stored into slots from 0 upward, in order, until the done
				// marker.
				while (r.Name != "done")
				{
					ListOfTables[x++] = r.ReadElementString();
					r.Read();
				}
				r.ReadElementString();
				r.ReadEndElement();
			}
			else
			{
				throw new Exception("Expected to read 'dmTable', instead got " + r.Name);
			}
			base.ReadFromSaveGame(r, theGame);
			// Forced so that the random total, or the non-random sort order, reflects the members
			// just read.
			this.CompileWeights(true);
		}


		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string val = null;

			def.ResetCounter();

			while (def.GetKeyAndValue(ref key, ref val))
			{
				// A key such as table_3 (at most 9 characters) goes to slot 2, which [t3] reads;
				// the text after the underscore must be a number or Int32.Parse throws.
				if (key.ToLowerInvariant().Contains("table_") && key.Length <= 9)
				{
					string t = key.ToLowerInvariant().Substring(6);
					ListOfTables[Int32.Parse(t) - 1] = val.ToLowerInvariant();
				}
				else if (key.ToLowerInvariant() == "not_random" || key.ToLowerInvariant() == "notrandom")
				{
					bNotRandom = true;
				}
				else
				{

					TableMember newTable = new TableMember();
					// The member value keeps the key's original case, while table names are
					// lowercased.
					newTable.value = key;
					newTable.weight = dmUtilities.GetIntValue(val);
					members.Add(newTable);
				}

				def.Advance();
			}
		}

		protected void CompileWeights(bool bForceCompile)
		{
			if (bNotRandom)
			{
				// GetEntry only needs non-random tables in ascending order, so no total is summed
				// for them.
				SortNonRandomList(bForceCompile);
				return;
			}

			iTotalWeight = 0;
			foreach (TableMember table1 in members)
			{
				iTotalWeight += table1.weight;
			}
		}

		private void SortNonRandomList(bool bForceSort)
		{
			if (!bListHasBeenSorted || bForceSort)
			{
				bListHasBeenSorted = true;
				// Sorts by ascending weight; List.Sort is not stable, so members with equal
				// weights may change their relative order.
				members.Sort(SortMembersByWeight);
			}
		}

		private int SortMembersByWeight(TableMember x, TableMember y)
		{
			if (x.weight < y.weight)
				return -1;
			if (x.weight > y.weight)
				return 1;
			return 0;
		}

		/// <summary>
		/// Returns the member with the highest weight not above iEntryNumber: with weights 1, 5 and
		/// 10 and a number of 7, the loop reaches 10, sees it is larger and takes the previous
		/// entry, 5. A number below every weight gives the first member, a number above all of them
		/// gives the last, and on an empty table the last-member lookup throws.
		/// </summary>
		public string GetEntry(int iEntryNumber, string[] seedStrings)
		{
			SortNonRandomList(false);

			int oEntry = 0;
			string str = "";
			for (int i = 0; i < members.Count && str == ""; i++)
			{
				if (members[i].weight == iEntryNumber)
				{
					str = members[i].value;
				}
				else if (members[i].weight > iEntryNumber)
				{
					// the previous entry was the last in the sequence.
					str = members[oEntry].value;
				}
				oEntry = i;
			}

			if (str == "")
			{
				str = members[members.Count - 1].value; // this should be non-null
			}

			// A value containing 'table ' is replaced by a fresh roll with no boost on the named
			// table, and the seed strings are passed on.
			if (str.Contains("table "))
			{
				string[] split = str.Split(' ');
				dmTable nextNestedTable = dmUtilities.GetTableIfExists(split[1]);
				return nextNestedTable.RollOnTable(0, seedStrings);
			}
			else
			{
				return ParseFormula(str, seedStrings);
			}
		}

		public string RollOnTable(int iBoost)
		{
			return RollOnTable(iBoost, null);
		}

		public string RollOnTable(int iBoost, string[] seedStrings)
		{
			if (iTotalWeight == -1)
			{
				CompileWeights(false);
			}


			// When table diving is switched off, non-random tables also take the random path
			// below.
			if (bNotRandom && !dmUtilities.bNoTableDiving)
			{
				string str = GetEntry(iBoost, seedStrings);

				string[] splitNext = str.Split(' ');
				if (splitNext.Length > 1 && splitNext[0].ToLowerInvariant() == "table")
				{
					return dmUtilities.RollOnTable(splitNext[1], iBoost);
				}

				return str;
			}

			// Clamping keeps randSpace from going negative.
			if (iBoost > iTotalWeight)
			{
				iBoost = iTotalWeight;
			}

			int roll = -1;
			while (roll < 0 || roll > iTotalWeight)
			{
				int randSpace = iTotalWeight - iBoost;
				//This accounts for tiny tables whose weights are all equal to
				// the iBoost
				if (randSpace <= 0)
				{
					roll = iTotalWeight;
				}
				else
				{
					// The roll lands between iBoost+1 and iTotalWeight: with weights 3, 5 and 2
					// (total 10) and a boost of 4, randSpace is 6 and the roll is 5 to 10, so the
					// first member, which covers 1 to 3, can never be picked. The loop retries any
					// roll outside 0 to the total.
					roll = dmUtilities.RandomInt() % randSpace + 1;
					roll += iBoost;
				}
			}
			for (int i = 0; i < members.Count; i++)
			{
				// Each member covers the next weight-sized span of the cumulative range: a roll of
				// 7 passes the first member's 3, drops to 4, and falls within the second member's
				// 5.
				if (roll <= members[i].weight)
				{
					string[] split = members[i].value.Split(' ');
					if (!dmUtilities.bNoTableDiving &&
						split.Length > 1 && split[0].ToLowerInvariant() == "table")
					{
						// The boost is carried into the roll on the nested table.
						return dmUtilities.RollOnTable(split[1], iBoost);
					}

					return ParseFormula(members[i].value, seedStrings);
				}
				roll -= members[i].weight;
			}

			throw new SystemException("");
		}

		public string ParseFormula(string formula, string[] seedStrings)
		{

			string returnString = formula;
			for (int i = 0; i < returnString.Length; i++)
			{
				//dumb way is to see if it's [sXX] or [tXX]
				if (returnString[i] == '[')
				{
					int seedRefNum = 0;
					char seedRoll = ' ';
					// Only one digit follows the letter, so tokens run from [s1] to [s9] or [t1]
					// to [t9]; the character after '[' chooses between a seed string and a table.
					seedRefNum = Int32.Parse(returnString[i + 2].ToString());
					seedRoll = returnString[i + 1];
					string seedRollRes = null;
					if (seedRoll == 't')
					{
						// The name in a [tN] slot is expanded first, so it can contain seed
						// tokens, and the expanded name is then rolled with no boost.
						seedRollRes = dmUtilities.RollOnTable(ParseFormula(ListOfTables[seedRefNum - 1], seedStrings), 0);
					}
					else if (seedRoll == 's')
					{
						seedRollRes = seedStrings[seedRefNum - 1];
					}
					string strToReplace = "[" + seedRoll.ToString() + seedRefNum.ToString() + "]";
					// Every copy of the token is replaced at once, and the scan restarts on the
					// new string because the replacement shifts positions.
					returnString = returnString.Replace(strToReplace, seedRollRes);
					i = 0;
				}
			}

			return returnString;
		}
	}
}
