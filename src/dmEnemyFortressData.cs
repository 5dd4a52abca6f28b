/*
 * Holds a fortress level's layout room name plus its commander and guard creature types, filled
 * either from a definition's key/value pairs or by copying an archetype of this same class. Both
 * paths end by calling the base class, so the shared dungeon settings are set as well.
 */
using System;

namespace DungeonMans
{
	public class dmEnemyFortressData : dmDungeonData
	{

		public string strLayoutBakedRoom;

		public string strMeleeType;
		public string strRangedType;
		public string strWizardType;
		public string strWallArcherType;

		public string strCommanderType;

		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string k = null;
			string v = null;
			def.ResetCounter();
			while ( def.GetKeyAndValue( ref k, ref v ) )
			{
				// Keys match case-insensitively, and values are lowercased too. Keys not listed
				// below are skipped here.
				k = k.ToLowerInvariant();
				switch (k)
				{
					case "fortresslayout":
						{
							strLayoutBakedRoom = v.ToLowerInvariant();
						} break;
					case "commander":
						{
							strCommanderType = v.ToLowerInvariant();
						} break;
					case "guard_melee":
						{
							strMeleeType = v.ToLowerInvariant();
						} break;
					case "guard_ranged":
						{
							strRangedType = v.ToLowerInvariant();
						} break;
					case "guard_wizard":
						{
							strWizardType = v.ToLowerInvariant();
						} break;
					case "guard_wall":
						{
							strWallArcherType = v.ToLowerInvariant();
						} break;
				}

				def.Advance();
			}

			base.BuildFromEntityDef(def);
		}
		public override void InitFromArchetype(dmGeneratorData _arc)
		{
			// This cast throws InvalidCastException if the archetype is not fortress data.
			dmEnemyFortressData ef_arc = (dmEnemyFortressData)_arc;
			strLayoutBakedRoom = ef_arc.strLayoutBakedRoom;
			strCommanderType = ef_arc.strCommanderType;

			strMeleeType = ef_arc.strMeleeType;
			strRangedType = ef_arc.strRangedType;
			strWizardType = ef_arc.strWizardType;
			strWallArcherType = ef_arc.strWallArcherType;

			base.InitFromArchetype(_arc);
		}
	}
}
