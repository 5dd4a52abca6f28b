using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
	public class dmAllegiance: dmObject
	{
		public List<string> friendlies;
		public List<string> enemies;
		public List<string> neutral; // allegiance to none

		public dmAllegiance()
		{
			friendlies = new List<string>();
			enemies = new List<string>();
			neutral = new List<string>();
		}

		// When assigning an archetype, make sure we copy over all relevant actor info
		public override void InitFromArchetype(dmObject _arc)
		{
			dmAllegiance arc = (dmAllegiance)_arc;
			friendlies = arc.friendlies;
			enemies = arc.enemies;
			neutral = arc.neutral;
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

				if (strEntityKey.Length >= 6 && strEntityKey.Substring(0, 6) == "friend")
				{
					friendlies.Add(strEntityValue.ToLowerInvariant());
				}
				if (strEntityKey.Length >= 5 && strEntityKey.Substring(0, 5) == "enemy")
				{
					enemies.Add(strEntityValue.ToLowerInvariant());
				}
				if (strEntityKey.Length >= 7 && strEntityKey.Substring(0, 7) == "neutral")
				{
					neutral.Add(strEntityValue.ToLowerInvariant());
				}
				def.Advance();
			} // end while
			base.BuildFromEntityDef(def);
		}
	}

}
