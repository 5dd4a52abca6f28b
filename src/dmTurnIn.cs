/*
 * Turn-in items carried back to the academy. dmAcademyItem adds an unlock type, a rank, reward
 * text and an optional monster-knowledge kind, read from a definition or copied from an archetype.
 * When the hero picks up one that names a knowledge kind, the matching academy knowledge entry is
 * raised to the item's rank if it is lower. Base pickup logic then runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    public class dmTurnIn : dmItem
    {
        public dmTurnIn()
        {
        }
    }

	public class dmAcademyItem : dmTurnIn
	{
		public string strTurnInText;
		public AcademyProgressData.AcademyUnlocksEnum academyUnlockType;
		public int iItemRank;
		public MonsterKnowledgeEnum knowledgeType;
		public dmAcademyItem()
		{
			// MAX marks "no knowledge kind", and OnPickedUp skips knowledge handling for it.
			knowledgeType = MonsterKnowledgeEnum.MAX;
		}

        public override string GetFlavorText()
        {
            return base.flavorText;
        }

        public override string GetName()
        {
            // The name is wrapped in the ^o and ^7 markup codes that the dialog text elsewhere
            // also uses.
            return "^o" + Name + "^7";
        }

		/// <summary>
		/// Leaves the type and data strings empty and returns 0; strBigNumber is not touched.
		/// </summary>
		protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
	    {
            strType = "";

		    strData = "";


		    return 0;
    	}

		// When assigning an archetype, make sure we copy over all relevant actor info
		public override void InitFromArchetype(dmObject _arc)
		{
			dmAcademyItem arc = (dmAcademyItem)_arc;
			strTurnInText = arc.strTurnInText;
			academyUnlockType = arc.academyUnlockType;
			iItemRank = arc.iItemRank;
			knowledgeType = arc.knowledgeType;
			base.InitFromArchetype(_arc);	// call parent
		}

		// Initialize a static instance of this actor based on the provided entity definition
		public override void BuildFromEntityDef(dvDefInfo def)
		{ 
			//  stringKey, strValue

            string strEntityKey = null;
			string strEntityValue = null;
			def.ResetCounter();
			while (def.GetKeyAndValue(ref strEntityKey, ref strEntityValue) == true)
			{
                strEntityKey = strEntityKey.ToLowerInvariant();
				switch (strEntityKey)
				{
					case "upgrade":
						// Enum.Parse gets the upper-cased value, so the case used in the
						// definition does not matter; an unknown name throws.
						academyUnlockType = (AcademyProgressData.AcademyUnlocksEnum)System.Enum.Parse(typeof(AcademyProgressData.AcademyUnlocksEnum), strEntityValue.ToUpperInvariant());
						break;
					case "knowledge":
						// Knowledge names are lower-cased before the case-sensitive parse, so they
						// have to match lower-case enum member names.
						knowledgeType = (MonsterKnowledgeEnum)System.Enum.Parse(typeof(MonsterKnowledgeEnum), strEntityValue.ToLowerInvariant());
						break;
					case "rank":
						iItemRank = dmUtilities.GetIntValue(strEntityValue);
						break;
					case "rewardtext":
						strTurnInText = strEntityValue;
						break;
				}
				def.Advance();
			} // end while
			base.BuildFromEntityDef(def);
		}

		public override bool OnPickedUp(dmCreature pickerUpper)
		{
			if (knowledgeType != MonsterKnowledgeEnum.MAX && pickerUpper is dmHero)
			{
				dmMonsterKnowledge knowledge = dmGazetteer.academyMonsterKnowledge[(int)knowledgeType];
				// Knowledge only goes up: a rank 2 item raises rank 1 to 2 and sets the points to
				// iRequiredKnowledgeForRank[1], while a hero already at rank 3 is left unchanged.
				if (knowledge.iHero_KnowledgeRank < iItemRank)
				{
					knowledge.iHero_KnowledgeRank = iItemRank;
					knowledge.iHero_KnowledgePoints = knowledge.iRequiredKnowledgeForRank[iItemRank - 1]; // held rank should be next afters
				}
			}
			return base.OnPickedUp(pickerUpper);
		}
	}
}
