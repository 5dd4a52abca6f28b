/*
 * Ranged weapon item: it copies its ranged damage string and hit bonus from an archetype or reads
 * them from definition keys, reports the ranged damage type, and passes everything else to
 * dmWeapon. Each override handles its own fields first and then calls the base, so the subclass
 * data is set before dmWeapon's handling runs.
 */
namespace DungeonMans
{
	// DUNGEON MANS

	public class dmRangedWeapon : dmWeapon
	{
		public string rangedDamageString;
		public int rangedHitBonus;

		public dmRangedWeapon()
		{

		}

		public override void InitFromArchetype(dmObject _arc)
		{
			// The cast throws if the archetype is not a dmRangedWeapon, so only archetypes of this
			// class may be passed in.
			dmRangedWeapon a = (dmRangedWeapon)_arc;
			rangedDamageString = a.rangedDamageString;
			rangedHitBonus = a.rangedHitBonus;
			base.InitFromArchetype(_arc);
		}

		public override void WriteItemToSaveGame(System.Xml.XmlWriter writer)
		{
			// The two ranged fields are not written; the element holds one dummy child so that
			// ReadItemFromSaveGame can consume a fixed shape before the base data.
			writer.WriteStartElement("dmRangedWeapon");
			writer.WriteElementString("nullValue", "s");
			writer.WriteEndElement();
			base.WriteItemToSaveGame(writer);
		}


		public override void ReadItemFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{
			// If this element is absent, the reader is left where it is and the base reader takes
			// over.
			if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmRangedWeapon")
			{
				reader.Read();				// read the node
				reader.ReadElementContentAsString();
				reader.ReadEndElement();

			} // if

			base.ReadItemFromSaveGame(reader, theGame);
		}


		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string val = null;
			def.ResetCounter();

			while (def.GetKeyAndValue(ref key, ref val))
			{
				// Keys are matched case-insensitively, and unknown keys are ignored here.
				key = key.ToLowerInvariant();
				switch (key)
				{
					// This is the 'damage' of the weapon
					case "rangeddamage":
						rangedDamageString = val.ToLowerInvariant();
						break;

					// How many points to add to player's ranged hit chance if using this weapon
					case "rangedhitbonus":
						rangedHitBonus = dmUtilities.GetIntValue(val.ToLowerInvariant());
						break;

					// default
					default:
						break;
				}
				def.Advance();
			}
			base.BuildFromEntityDef(def);
		}

		public override string GetDamageString()
		{
			return damageString;
		}


		protected override DamageTypes GetDamageType()
		{
			return DamageTypes.DMG_RANGED;
		}


	}
}
