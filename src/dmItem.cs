/*
 * Defines dungeon items and the equippable subtype, built once as archetypes from entity
 * definitions, copied into instances by InitFromArchetype, and saved to and restored from XML. The
 * magic modifier list drives much of the behaviour: it shapes the display name, the enchantment
 * bonus, the price, curse checks, stacking and the info panel lines. The read path must consume
 * elements in exactly the order the write path emits them. The draw color on the item's sprite is
 * reset in several places and follows one precedence order: set item, then legendary, then magic
 * non-consumable, then white.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmItem : dmObject
	{
		public string spriteName;
		public dmSprite sprite;
		/// <summary>
		/// Column offset within the sprite, picked at random by AssignSprite when the sprite has
		/// more than one column.
		/// </summary>
		public int spriteXVariance;
		/// <summary>
		/// Bit flags OR-ed together from the definition's "info" keys; dmEquippable tests them
		/// against the hero's proficiency mask.
		/// </summary>
		public ulong itemInfoFlags;
		public bool bIsMagic;
		public bool bIsIdentified;
		public bool bShouldAlwaysBeIdentified;
		public bool bDangerousItem;
		public bool bHasBeenSpiderSensed;

		public string unidFlavorText;
		public string flavorText;
		protected string strDescription;
		public string unidName;
		public string strUnidentifiedItemNameTable;
		public bool bEquipped;
		protected int iValue;
		public int iInventoryID;

		/// <summary>
		/// Signed enchantment bonus shown as "+ N" or " -N" in the name, and squared in the price
		/// formula.
		/// </summary>
		public int iMagicPlusToItem;
		public List<dmMagicModifier> magicModifiers;
		/// <summary>
		/// Lowercased modifier archetype names from the definition; they are resolved into
		/// magicModifiers on copy and skipped when a save is loaded so they are not added twice.
		/// </summary>
		private List<string> strEntityDefMagicMods;
		public bool bUniqueItem;
		public bool bLegendary;
		public bool bHasUniqueName;
		public bool bInventoryLocked;
		public bool bNewItem;
		public bool bCanBeStacked;
		public int iSortingScore;
		public List<Proc> procsOnTakeDamage;
		public List<Proc> procsOnSuccessfulHit;

		// Do not change these, ever. They are serialized and used to modify the array.
		public int itemTier;
		public eItemSet itemSet;

		public string strPickupSFX;
		public dmSpecialPower uniqueSpecialPowerInstance;

		public int iHammerCount;

		public bool bStorebought;

		/// <summary>
		/// Starts at the constructor value and is replaced only when a save holds an
		/// ItemVersionNumber element.
		/// </summary>
		public DungeonmansItemVersions itemVersion;

		public dmItem()
		{
			bEquipped = false;
			iValue = 1;
			iMagicPlusToItem = 0;
			magicModifiers = new List<dmMagicModifier>();
			strEntityDefMagicMods = new List<string>();
			bCanBeStacked = false;

			procsOnTakeDamage = new List<Proc>();
			procsOnSuccessfulHit = new List<Proc>();
			itemSet = eItemSet.none;
			itemVersion = DungeonmansItemVersions.ItemVersion_1_2_Hotfix;
		}

		/// <summary>
		/// Copies definition data from the archetype, then resolves each of its listed modifier
		/// names through the game's archetype lookup and appends it to magicModifiers. The base
		/// call comes last. Example: an archetype with sort score 10 ends with 10 plus the category
		/// score, because the category score is added after the copy.
		/// </summary>
		public override void InitFromArchetype(dmObject _arc)
		{
			dmItem archetype = (dmItem)_arc;
			spriteName = archetype.spriteName;
			sprite = archetype.sprite;
			spriteXVariance = archetype.spriteXVariance;

			flavorText = archetype.flavorText;
			unidFlavorText = archetype.unidFlavorText;
			strDescription = archetype.strDescription;
			unidName = archetype.unidName;
			bIsMagic = archetype.bIsMagic;
			bShouldAlwaysBeIdentified = archetype.bShouldAlwaysBeIdentified;
			iValue = archetype.iValue;
			bUniqueItem = archetype.bUniqueItem;
			bLegendary = archetype.bLegendary;
			strUnidentifiedItemNameTable = archetype.strUnidentifiedItemNameTable;
			bDangerousItem = archetype.bDangerousItem;
			bCanBeStacked = archetype.bCanBeStacked;
			itemTier = archetype.itemTier;
			itemSet = archetype.itemSet;
			strPickupSFX = archetype.strPickupSFX;

			strEntityDefMagicMods = new List<string>();
			// The name list is kept on the instance so ReadItemFromSaveGame can tell built-in
			// modifiers from saved ones.
			dmUtilities.AddAllItemsFrom<string>(strEntityDefMagicMods, archetype.strEntityDefMagicMods);
			foreach(string strModName in archetype.strEntityDefMagicMods)
			{
				dmMagicModifier defMagicMod = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(strModName);
				magicModifiers.Add(defMagicMod);
			}

			dmUtilities.AddAllItemsFrom<Proc>(procsOnSuccessfulHit, archetype.procsOnSuccessfulHit);
			dmUtilities.AddAllItemsFrom<Proc>(procsOnTakeDamage, archetype.procsOnTakeDamage);

			iSortingScore = archetype.iSortingScore;
			// The category score is added on top of the copied value, so calling this twice on one
			// instance adds it twice.
			iSortingScore += dmUtilities.GetItemCategorySortScore(this);
			base.InitFromArchetype(_arc);
		}

		public override void AssignSprite(dmSprite _sprite)
		{
			sprite = _sprite;
			// With variance 3, RandomInt() % 3 gives a column in 0..2; with variance 0 or 1 the
			// existing offset is kept.
			if (_sprite.iXVariance > 1)
			{
				spriteXVariance = dmUtilities.RandomInt() % sprite.iXVariance;
			}
			// A fresh sprite always starts white; PostCreateCleanup and PostLoadCleanup later pick
			// the real draw color.
			sprite.magicEffectDrawColor = Color.White;
		}

		// WRITING ----

		public sealed override void WriteToSaveGame(System.Xml.XmlWriter writer)
		{
			// The version element is written before the item element, and ReadFromSaveGame looks
			// for it first in the same order.
			writer.WriteElementString("ItemVersionNumber", ((int)dmUtilities.theGame.ItemVersion).ToString());
			WriteItemToSaveGame(writer);
		}

		/// <summary>
		/// Subclasses override this to write their own data. The element order here is a contract
		/// with ReadItemFromSaveGame, so any element added here must be read at the matching
		/// position there.
		/// </summary>
		public virtual void WriteItemToSaveGame(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("dmItem");
			writer.WriteElementString("bIsMagic", this.bIsMagic.ToString().ToLowerInvariant());
			writer.WriteElementString("bIsIdentified", this.bIsIdentified.ToString().ToLowerInvariant());
			writer.WriteElementString("bEquipped", this.bEquipped.ToString().ToLowerInvariant());
			writer.WriteElementString("bLegendary", this.bLegendary.ToString());

			// Inventory ID needs to be saved, so if it is a drop weapon, it will remember it
			writer.WriteElementString("inventoryID", this.iInventoryID.ToString());

			// Probably not needed, but to be safe
			writer.WriteElementString("magicmod", this.iMagicPlusToItem.ToString());

			writer.WriteElementString("unidname", this.unidName);
			writer.WriteElementString("hasbeenspidersensed", this.bHasBeenSpiderSensed.ToString().ToLowerInvariant());

			writer.WriteElementString("inventorylocked", bInventoryLocked.ToString().ToLowerInvariant());

			// The count is written ahead of the names so the reader knows how many "magicmodifier"
			// elements follow.
			writer.WriteElementString("nummagicmods", magicModifiers.Count.ToString());
			if (magicModifiers.Count > 0)
			{
				foreach (dmMagicModifier iter in magicModifiers)
				{
					writer.WriteElementString("magicmodifier", iter.ArchetypeName);
				}
			}

			writer.WriteElementString("itemtier", itemTier.ToString());

			writer.WriteElementString("hammercount", iHammerCount.ToString());

			writer.WriteElementString("hasuniquename", this.bHasUniqueName.ToString().ToLowerInvariant());

			writer.WriteElementString("storebought", this.bStorebought.ToString().ToLowerInvariant());

			writer.WriteEndElement();
		}

		// READING -----

		public sealed override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{
			if (reader.Name == "ItemVersionNumber")
			{
				itemVersion = (DungeonmansItemVersions)dmUtilities.GetIntValue(reader.ReadElementContentAsString());
			}

			ReadItemFromSaveGame(reader, theGame);
		}

		/// <summary>
		/// Reads the "dmItem" element field by field, relying on strict element order rather than
		/// on names. When the reader is not on that element, only the base data is read.
		/// </summary>
		public virtual void ReadItemFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmItem")
			{
				reader.Read();


				string strValue = reader.ReadElementContentAsString();
				if (strValue == "true" || strValue == "false")
				{
					// When the first element holds boolean text, it is the bIsMagic value.
					bIsMagic = dmUtilities.ParseBoolean(strValue);
				}
				else
				{
					dmUtilities.GetIntValue(strValue);
					bIsMagic = reader.ReadElementContentAsBoolean();
				}

				bIsIdentified = reader.ReadElementContentAsBoolean();
				bEquipped = reader.ReadElementContentAsBoolean();

				bLegendary = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());

				// inventory ID lets us track this item in the world.
				this.iInventoryID = reader.ReadElementContentAsInt();
				this.iMagicPlusToItem = reader.ReadElementContentAsInt();
				this.unidName = reader.ReadElementContentAsString();
				this.bHasBeenSpiderSensed = reader.ReadElementContentAsBoolean();

				bInventoryLocked = reader.ReadElementContentAsBoolean();

				// Consumes exactly iNumMagicMods names; the loop runs downward only to count and
				// does not reverse anything, since names are appended in the order read.
				int iNumMagicMods = reader.ReadElementContentAsInt();
				for (int i = iNumMagicMods - 1; i >= 0; i--)
				{
					string magicmodName = reader.ReadElementContentAsString();
					// Names already supplied by the definition were added in InitFromArchetype, so
					// they are skipped to avoid duplicates.
					if (strEntityDefMagicMods == null || strEntityDefMagicMods.Contains(magicmodName) == false)
					{

						dmMagicModifier iter = (dmMagicModifier)theGame.GetGameSystemDataArchetype(magicmodName);
						// For unique items the saved names are still read, to keep the reader
						// aligned, but they are not added.
						if (bUniqueItem == false)
						{
							magicModifiers.Add(iter);
						}
					}
				}

				itemTier = reader.ReadElementContentAsInt();

				// Hammer count is read only for saves whose actor or gazetteer version is recent
				// enough to have written it.
				if ((int)theGame.Global_ActorVersionInSaveFile >= 4 ||
					(int)theGame.Global_GazetteerVersionInSaveFile >= 7)
				{
					iHammerCount = reader.ReadElementContentAsInt();
				}

				// When the closing tag is next, the item ends here. If it is not, the exception
				// path reads the two trailing booleans and then the closing tag.
				try
				{
					reader.ReadEndElement();
					base.ReadFromSaveGame(reader, theGame);
					return;
				}
				catch
				{
					bHasUniqueName = reader.ReadElementContentAsBoolean();
					bStorebought = reader.ReadElementContentAsBoolean();
				}
				reader.ReadEndElement();
			}
			base.ReadFromSaveGame(reader, theGame);
		}

		/// <summary>
		/// Walks every key and value pair of the definition. Keys are lowercased first, and unknown
		/// keys are ignored. Each branch that uses continue must call def.Advance itself, because
		/// it skips the Advance at the bottom of the loop.
		/// </summary>
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string strDefKey = null;
			string strValue = null;
			def.ResetCounter();
			while (def.GetKeyAndValue(ref strDefKey, ref strValue))
			{
				strDefKey = strDefKey.ToLowerInvariant();

				// Prefix matching lets numbered keys such as "magicmodifier2" each add a name.
				if (strDefKey.Length >= 13 && strDefKey.Substring(0, 13) == "magicmodifier")
				{
					strEntityDefMagicMods.Add(strValue.ToLowerInvariant());
					def.Advance();
					continue;
				}
				else if (strDefKey.Length >= 11 && strDefKey.Substring(0, 11) == "proc_on_hit")
				{
					// Expects "script,chance,description". Example: "burn,0.25,Burns foes" gives
					// script "burn", chance 0.25 and the text as the description. A value with
					// fewer than three parts throws.
					string[] strSplit = strValue.Split(',');
					Proc newProc = new Proc();
					newProc.strScriptToRun = strSplit[0].ToLowerInvariant();
					newProc.fChanceToProc = dmUtilities.GetFloatValue(strSplit[1]);
					newProc.strProcDescription = strSplit[2];
					this.procsOnSuccessfulHit.Add(newProc);

					def.Advance();
					continue;
				}
				else if (strDefKey.Length >= 19 && strDefKey.Substring(0, 19) == "proc_on_take_damage")
				{
					string[] strSplit = strValue.Split(',');
					Proc newProc = new Proc();
					newProc.strScriptToRun = strSplit[0].ToLowerInvariant();
					newProc.fChanceToProc = dmUtilities.GetFloatValue(strSplit[1]);
					newProc.strProcDescription = strSplit[2];
					this.procsOnTakeDamage.Add(newProc);
					def.Advance();
					continue;
				}

				switch (strDefKey)
				{
				case "sprite": strValue = strValue.ToLowerInvariant(); spriteName = strValue; break;
				case "name": this.Name = strValue; break;
				case "flavor": flavorText = strValue; break;
				case "flavortext": flavorText = strValue; break;
				case "unidflavortext": unidFlavorText = strValue; break;
				case "pickupsfx": strPickupSFX = strValue.ToLowerInvariant(); break;
				case "sortscore": iSortingScore = dmUtilities.GetIntValue(strValue); break;
				case "stackable": bCanBeStacked = dmUtilities.ParseBoolean(strValue); break;
				// Enum.Parse is case-sensitive, so eItemSet member names must match the lowercased
				// text.
				case "itemset": itemSet = (eItemSet)(Enum.Parse(typeof(eItemSet), strValue.ToLowerInvariant())); break;

				case "description" :
					this.strDescription = strValue;
					break;

				case "unidname" :
					this.unidName = strValue;
					break;

				case "magic" :
					this.bIsMagic = dmUtilities.ParseBoolean(strValue.ToLowerInvariant());
					break;

				case "identified" :
					this.bShouldAlwaysBeIdentified = dmUtilities.ParseBoolean(strValue.ToLowerInvariant());
					break;

				case "value" :
					this.iValue = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				case "uniqueitem" :
					this.bUniqueItem = dmUtilities.ParseBoolean(strValue.ToLowerInvariant());
					break;

				case "legendary" :
					this.bLegendary = dmUtilities.ParseBoolean(strValue.ToLowerInvariant());
					break;

				case "isdangerous":
					this.bDangerousItem = dmUtilities.ParseBoolean(strValue.ToLowerInvariant());
					break;

				case "tier" :
					this.itemTier = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				};
				def.Advance();
			}
		}

		/// <summary>
		/// Falls back to "pickup_generic" when no sound is set or it is empty.
		/// </summary>
		public virtual string GetPickupSFX()
		{
			if (strPickupSFX != null && strPickupSFX != "")
				return strPickupSFX;
			return "pickup_generic";
		}

		/// <summary>
		/// Legendary items count as unique, so they are also refused by CanBeEnchanted.
		/// </summary>
		public virtual bool IsUniqueItem()
		{
			return (bUniqueItem || bLegendary);
		}

		public virtual bool CanBeIdentifiedViaClick()
		{
			if (this.bIsIdentified)
				return false;
			if (this.bIsMagic)
				return true;
			return false;
		}

		public virtual bool CanBeEnchanted()
		{
			return !IsUniqueItem();
		}

		public virtual void AddEnchantment(string strMagicMod)
		{
			dmMagicModifier mm = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(strMagicMod);
			AddEnchantment(mm);
		}

		/// <summary>
		/// Adding any modifier marks the item magic and tints it cyan. The bonus is then
		/// recomputed, so a modifier with a force-set value overrides the current plus.
		/// </summary>
		public virtual void AddEnchantment(dmMagicModifier mm)
		{
			magicModifiers.Add(mm);
			this.bIsMagic = true;
			sprite.magicEffectDrawColor = EvlatroColor.Cyan;

			AdjustEnchantmentBonusBasedOnModifiers();
		}

		/// <summary>
		/// Keeps only curses and zeroes the bonus. With no curses left, the item becomes non-magic
		/// and its sprite color is left as it was. Otherwise the item turns dark red and the
		/// curses' force-set values can set the bonus again.
		/// </summary>
		public virtual void StripGoodEnchantments()
		{
			magicModifiers.RemoveAll(e => e.bThisIsACurse == false);
			iMagicPlusToItem = 0;
			if (magicModifiers.Count == 0)
			{
				bIsMagic = false;
				return;
			}

			sprite.magicEffectDrawColor = Color.DarkRed;
			AdjustEnchantmentBonusBasedOnModifiers();
		}

		// This method deals with modifiers whose values in dungeonmans.xml don't exactly correspond with the total adjustment
		// For example, ^superego iForceSetNumberModifier = 1, and the equivalent modifiers in each weapon are of varying strength.
		public virtual void AdjustEnchantmentBonusBasedOnModifiers()
		{
			foreach (dmMagicModifier weaponMod in magicModifiers)
			{
				if (weaponMod.iForceSetNumberModifier != 0)
				{
					iMagicPlusToItem = weaponMod.iForceSetNumberModifier;
				}
			}
		}

		/// <summary>
		/// Removes every modifier with the same archetype name. The bonus and bIsMagic are not
		/// recomputed here.
		/// </summary>
		public virtual void RemoveEnchantment(dmMagicModifier enchantmentArc)
		{
			magicModifiers.RemoveAll(delegate(dmMagicModifier e) { return enchantmentArc.ArchetypeName == e.ArchetypeName; });
		}

		/// <summary>
		/// A negative bonus is clamped to zero before recomputing, so a remaining non-curse
		/// force-set modifier can still set it.
		/// </summary>
		public virtual void RemoveAllCurses()
		{
			magicModifiers.RemoveAll(delegate(dmMagicModifier e) { return e.bThisIsACurse; });
			if (iMagicPlusToItem < 0)
			{
				iMagicPlusToItem = 0;
			}

			AdjustEnchantmentBonusBasedOnModifiers();
		}

		// MAKE ITEM MAGICAL
		public virtual void MakeMagical(dmGame theGame)
		{
			// pick random modifiers from table
			int iThreatForScaling = 0;
			if (theGame.theCurrentLevel != null && theGame.theCurrentLevel is dmDungeonLevel)
			{
				dmDungeonLevel dungeonLevel = (dmDungeonLevel)theGame.theCurrentLevel;
				iThreatForScaling = dungeonLevel.DetermineThreatFromLocation() /2;
			}
			if (iThreatForScaling > 6)
				iThreatForScaling = 6;
			if (iThreatForScaling == 0)
				iThreatForScaling = 1;

			iMagicPlusToItem = dmUtilities.RollDice("1d"+iThreatForScaling.ToString());
			// Only weapons can get a prefix (a 70% roll); any item can get a suffix (a 50% roll).
			// Both can land.
			if (this is dmWeapon && dmUtilities.RollDice("1d100") <= 70)
			{
				string strTableRoll = dmUtilities.RollOnTable("magic_item_temp_prefix");
				dmMagicModifier theMod = (dmMagicModifier)theGame.GetGameSystemDataArchetype(strTableRoll);
				magicModifiers.Add(theMod);
			}

			if (dmUtilities.RollDice("1d100") <= 50)
			{
				string strTableRoll = dmUtilities.RollOnTable("magic_item_temp_suffix");
				dmMagicModifier theMod = (dmMagicModifier)theGame.GetGameSystemDataArchetype(strTableRoll);
				magicModifiers.Add(theMod);
			}

			// 40% of newly enchanted items start identified.
			bIsIdentified = ((dmUtilities.RandomInt() % 100) < 40);

			AdjustEnchantmentBonusBasedOnModifiers();
			sprite.magicEffectDrawColor = EvlatroColor.Cyan;
		}

		public virtual bool IsCursed()
		{
			foreach (dmMagicModifier mod in magicModifiers)
			{
				if (mod.bThisIsACurse)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Strips each '^' together with the character after it. Example: "^5Sword + 2^7" becomes
		/// "Sword + 2".
		/// </summary>
		public virtual string GetNameForSorting()
		{
			string strCleanedName = this.GetName();
			bool bRepeat = true;
			while (bRepeat)
			{
				bRepeat = false;
				if (strCleanedName.Contains("^"))
				{
					bRepeat = true;
					strCleanedName = strCleanedName.Remove(strCleanedName.IndexOf('^'), 2);
				}
			}
			return strCleanedName;
		}

		/// <summary>
		/// Builds the display name with markup codes. Postfixes are appended in modifier order,
		/// prefixes are grouped by count, and the result is then wrapped by identification, unique,
		/// legendary, curse and bonus rules. Calling it also tints a magic item's sprite cyan when
		/// the sprite is still white.
		/// </summary>
		public virtual string GetName()
		{
			if (bIsMagic && sprite.magicEffectDrawColor == Color.White)
			{
				sprite.magicEffectDrawColor = EvlatroColor.Cyan;
			}

			// Counts repeats of each prefix so duplicates collapse into one intensified word. The
			// text "null" is treated like an empty prefix or postfix.
			Dictionary<string, int> prefixes = new Dictionary<string, int>();

			bool bIsCursed = false;

			string strName = this.Name;
			foreach (dmMagicModifier mod in this.magicModifiers)
			{
				if (mod.strPrefix != null && mod.strPrefix != "" && mod.strPrefix != "null")
				{
					if (prefixes.ContainsKey(mod.strPrefix) == false)
					{
						prefixes[mod.strPrefix] = 1;
					}
					else
					{
						++prefixes[mod.strPrefix];
					}
				}
				if (mod.strPostfix != null && mod.strPostfix != "" && mod.strPostfix != "null")
				{
					strName += ' ';
					strName += mod.strPostfix;
				}

				if (mod.bThisIsACurse)
				{
					bIsCursed = true;
				}
			}

			// Count up the multiples
			foreach (KeyValuePair<string, int> pair in prefixes)
			{
				// Each prefix is prepended in turn, so the last one enumerated ends up leftmost.
				// Example: two "Flaming" modifiers on "Sword" give "Super Flaming Sword".
				switch (pair.Value)
				{
				case 1: strName = pair.Key + ' ' + strName; break;
				case 2: strName = "Super " + pair.Key + ' ' + strName; break;
				case 3: strName = "Hyper " + pair.Key + ' ' + strName; break;
				case 4: strName = "Ultra " + pair.Key + ' ' + strName; break;
				case 5: strName = "Incomprehensibly " + pair.Key + ' ' + strName; break;
				default: strName = "Incalculably " + pair.Key + ' ' + strName; break;
				};
			}

			string strColor = "^5";
			if (this.itemSet != eItemSet.none)
			{
				strColor = "^2";
			}

			// Unidentified items with modifiers or a set show only a bracketed name, with no bonus
			// or affixes; unidName is preferred over the base name.
			if (!this.bIsIdentified &&
				(this.magicModifiers.Count > 0 || this.itemSet != eItemSet.none))
			{
				if (unidName != null &&
					unidName != "")
				{
					return (strColor + "[? " + unidName + " ?]^7");
				}
				else
				{
					return (strColor + "[? " + this.Name + " ?]^7");
				}
			}

			// unique item or not, this supersedes.
			if (bHasUniqueName)
			{
				strName = this.Name;
			}

			if (bLegendary)
			{
				// Legendary names always show the bonus, even "+ 0".
				strName = "^l" + strName + " + " + iMagicPlusToItem.ToString() + "^7";
			}
			else if (bUniqueItem)
			{
				// Unique items return the plain base name, dropping affixes and bonus, and turn
				// red only once a curse is known.
				if (bIsCursed && bIsIdentified == true)
					return "^1" + this.Name + "^7";

				return strColor + this.Name + "^7";
			}
			else if (this.iMagicPlusToItem < 0 || (bIsCursed && bIsIdentified))
			{
				// ToString already supplies the minus sign. Example: bonus -2 gives "^1Sword
				// -2^7". A cursed, identified item at +0 shows " 0".
				strName = "^1" + strName + " " + this.iMagicPlusToItem.ToString() + "^7";
			}
			else if (this.iMagicPlusToItem > 0)
			{
				strName = strColor + strName + " + " + this.iMagicPlusToItem.ToString() + "^7";
			}
			else if (itemSet != eItemSet.none)
			{
				strName = strColor + strName + "^7";
			}
			return strName;
		}

		public virtual void StepUpDamageOrArmor( int iSteps)
		{
		}

		public virtual int GetItemBaseValue()
		{
			return (iValue + GetAdditionalPriceFromEnchantments());
		}

		/// <summary>
		/// Adds (1400 + iValue) × bonus² plus a fixed amount for each modifier by its absolute
		/// force-set value. Example: iValue 100 and bonus 2 give 1500 × 4 = 6000; one modifier with
		/// force-set -1 adds 16000, for a total of 22000. Values of 0 or above 5 add nothing.
		/// </summary>
		public virtual int GetAdditionalPriceFromEnchantments()
		{
			int iAdditionalValue = ((1400 + iValue) * iMagicPlusToItem * iMagicPlusToItem);
			foreach (dmMagicModifier mod in magicModifiers)
			{
				switch(Math.Abs(mod.iForceSetNumberModifier))
				{
				case 1:
					iAdditionalValue += 16000;
					break;
				case 2:
					iAdditionalValue += 40000;
					break;
				case 3:
					iAdditionalValue += 154075;
					break;
				case 4:
					iAdditionalValue += 483020;
					break;
				case 5:
					iAdditionalValue += 1376540;
					break;
				}
			}

			return iAdditionalValue;
		}

		public virtual int GetSellToVendorPrice()
		{
			// Sells for 20% of base value, truncated. Example: base 6100 gives 1220, and 610 when
			// the hero has feature bit 8192.
			int iFullItemValue = (int)(GetItemBaseValue() * .2f);
			dmHero hero = dmUtilities.theGame.dungeonMans;
			if (hero != null && (hero.enabledClassFeatures & 8192) != 0)
			{
				iFullItemValue /= 2;
			}

			return iFullItemValue;
		}

		public virtual int GetBuyFromVendorPrice()
		{
			int iFullItemValue = GetItemBaseValue();
			dmHero hero = dmUtilities.theGame.dungeonMans;
			if (hero != null && (hero.enabledClassFeatures & 8192) != 0)
			{
				// The same feature bit that halves sell prices doubles buy prices.
				iFullItemValue *= 2;
			}

			return iFullItemValue;
		}

		public virtual bool ShouldBeDrawnDarkBecauseCantEquip()
		{
			// placeholder for override
			return false;
		}

		public virtual string GetItemDataString()
		{
			return "В ́ ۲ ੦ ࢽ ࣙ ɨ ੯ "; 
		}

		public virtual bool SpecialDisallowFromInventoryList(int iDollPosition, dmCreature checkCreature)
		{
			return false;
		}

		/// <summary>
		/// An empty or null name keeps the current name and leaves bHasUniqueName unset.
		/// </summary>
		public void MakeLegendary(string strNewName)
		{
			bLegendary = true;
			sprite.magicEffectDrawColor = Color.Gold;

			if (!string.IsNullOrEmpty(strNewName))
			{
				this.Name = strNewName;
				this.bHasUniqueName = true;
			}
		}

		/// <summary>
		/// Picks the draw color by precedence and recomputes the bonus from the modifiers once the
		/// item has been created.
		/// </summary>
		public override void PostCreateCleanup()
		{
			if (itemSet != eItemSet.none)
			{
				sprite.magicEffectDrawColor = Color.LightGreen;
			}
			else if (bLegendary)
			{
				this.sprite.magicEffectDrawColor = Color.Gold;
			}
			else if (bIsMagic && (this is dmConsumable) == false)
			{
				sprite.magicEffectDrawColor = EvlatroColor.Cyan;
			}
			else
			{
				sprite.magicEffectDrawColor = Color.White;
			}

			AdjustEnchantmentBonusBasedOnModifiers();

			base.PostCreateCleanup();
		}

		/// <summary>
		/// Repeats the create-time color precedence after loading and forces identification on
		/// always-identified non-consumables, because the saved flag may predate that rule.
		/// </summary>
		public override void PostLoadCleanup(dmGame theGame)
		{
			if (itemSet != eItemSet.none)
			{
				sprite.magicEffectDrawColor = Color.LightGreen;
			}
			else if (bLegendary)
			{
				this.sprite.magicEffectDrawColor = Color.Gold;
			}
			else if (bIsMagic && (this is dmConsumable) == false)
			{
				sprite.magicEffectDrawColor = EvlatroColor.Cyan;
			}
			else
			{
				sprite.magicEffectDrawColor = Color.White;
			}

			if (this.bShouldAlwaysBeIdentified && (this is dmConsumable) == false)
			{
				this.bIsIdentified = true;
			}

			AdjustEnchantmentBonusBasedOnModifiers();

			base.PostLoadCleanup(theGame);
		}

		public override void GetNameAndDescription(ref string strName, ref string strDescription)
		{
			strName = this.GetName();
			strDescription = this.GetFlavorText();
		}

		/// <summary>
		/// Unidentified flavor text is used only when it exists and the item is unidentified and
		/// magic or modified; otherwise the normal text is returned, which may be null.
		/// </summary>
		public virtual string GetFlavorText()
		{
			if (unidFlavorText != null && bIsIdentified == false &&
			   (bIsMagic || magicModifiers.Count > 0))
			{
				return unidFlavorText;
			}
			else
			{
				return flavorText;
			}
		}

		protected virtual int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
		{
			strType = GetItemDataString();
			strBigNumber = "";
			strData = "";
			return 0;
		}

		// Secondary stats
		// ----------------------------------
		public virtual int GetItemDataSecondaryStrings(ref string[] strData, int index)
		{
			int iInitialIndex = index;
			if (bIsIdentified == false)
			{
				// An unidentified magic item gets the single "(unidentified)" line and hides
				// everything else.
				if (this.bIsMagic || this.magicModifiers.Count > 0)
				{
					strData[index] = "(unidentified)";
					index ++;
					return (index - iInitialIndex);
				}
			}

			foreach (dmMagicModifier mod in magicModifiers)
			{
				mod.GetModifierStrings(ref strData, ref index);
			}
			foreach (Proc proc in procsOnTakeDamage)
			{
				strData[index++] = proc.strProcDescription;
			}
			foreach (Proc proc in procsOnSuccessfulHit)
			{
				strData[index++] = proc.strProcDescription;
			}

			if (itemSet != eItemSet.none)
			{
				dmGame theGame = dmUtilities.theGame;
				EquippedSetBonus bonusData = theGame.dungeonMans.GetSetBonusInfo(itemSet);
				if (bonusData != null)
				{
					strData[index++] = "^2" + bonusData.bonus.strSetName + ": (" + bonusData.itemCount + "/" + bonusData.bonus.iMaxPieces + ")^7";
					if (bonusData.itemCount >= 2)
					{
						strData[index++] = "^2(2): " + bonusData.bonus.str2PieceDesc + "^7";
					}
					else
					{
						strData[index++] = "^8(2): " + bonusData.bonus.str2PieceDesc + "^7";
					}

					// The 4-piece line is highlighted only when exactly four pieces are equipped;
					// sets of at most two pieces show no 4-piece line.
					if (bonusData.bonus.iMaxPieces > 2)
					{
						if (bonusData.itemCount == 4)
						{
							strData[index++] = "^2(4): " + bonusData.bonus.str4PieceDesc + "^7";
						}
						else
						{
							strData[index++] = "^8(4): " + bonusData.bonus.str4PieceDesc + "^7";
						}
					}
				}
			}

			if (bStorebought)
			{
				strData[index++] = "^8Store-bought^7";
			}

			foreach (dmMagicModifier mod in magicModifiers)
			{
				// Each wargear modifier reserves one blank line.
				if (mod.IsWargear())
					strData[index++] = "";
			}

			return (index - iInitialIndex);
		}

		protected virtual void GetPriceStrings(ref string strSellToVendor, ref string strBuyFromVendor)
		{
			strSellToVendor = dmUtilities.ConvertIntToCoinString(GetSellToVendorPrice());
			strBuyFromVendor = dmUtilities.ConvertIntToCoinString(GetBuyFromVendorPrice());
		}

		// Returns the number of strings filled
		public virtual int FillItemInfoStrings(ref string[] infoStrings, dmItem comparisonItem)
		{
			int iReturnValue = GetItemDataPrimaryStrings(ref infoStrings[0], ref infoStrings[1], ref infoStrings[2], comparisonItem);
			GetPriceStrings(ref infoStrings[22], ref infoStrings[23]); // 22,23 are tied to sell and buy values.

			iReturnValue += GetItemDataSecondaryStrings(ref infoStrings, 3);
			infoStrings[19] = GetFlavorText();
			return iReturnValue;
		}

		/// <summary>
		/// Called whenever a player hero picks up an item.
		/// </summary>
		/// <param name="pickerUpper"></param>
		/// <returns> Whether the picker upper can actually pick this thing up, and should destroy it.</returns>
		public virtual bool OnPickedUp(dmCreature pickerUpper)
		{
			if (this.ArchetypeName == "academyitem_star_shard")
			{
				dmGazetteer.bStarshardDiscovered = true;
			}

			// Same identification rule as PostLoadCleanup, applied at pickup.
			if (this.bShouldAlwaysBeIdentified && (this is dmConsumable) == false)
			{
				this.bIsIdentified = true;
			}

			// This class never refuses a pickup; overrides can.
			return true;
		}

		public virtual bool CanBeStoredAsWargear()
		{
			return false;
		}

		/// <summary>
		/// Items stack only with the same archetype and bonus and with no modifiers on either;
		/// bCanBeStacked is not checked here.
		/// </summary>
		public virtual bool CanStackWith(dmItem otherItem)
		{
			if (ArchetypeName == otherItem.ArchetypeName &&
				iMagicPlusToItem == otherItem.iMagicPlusToItem &&
				magicModifiers.Count == 0 &&
				otherItem.magicModifiers.Count == 0)
			{
				return true;
			}

			return false;
		}
	};

	public class dmEquippable : dmItem
	{
		public int requiredEquipHands;

		public int iArmorValue;
		public int iDodgeValue;
		public int iBlockValue;
		public int iParryValue;
		public int iHitValue;

		/// <summary>
		/// Reads the equippable keys, then hands the same definition to the base, which resets the
		/// counter and walks every pair again, so both passes see all keys.
		/// </summary>
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string strDefKey = null;
			string strValue = null;
			def.ResetCounter();
			while (def.GetKeyAndValue(ref strDefKey, ref strValue))
			{
				strDefKey = strDefKey.ToLowerInvariant();

				// Keys such as "info1" contribute flags; a bare "info" key fails the length test
				// and is ignored.
				if (strDefKey.Length > 4 && strDefKey.Substring(0, 4) == "info")
				{
					ulong itemFlag = (ulong)dmUtilities.GetItemInfoFromString(strValue);
					itemInfoFlags |= itemFlag;
					def.Advance();
					continue;
				}

				switch (strDefKey)
				{
				case "blockvalue":
					iBlockValue = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				case "armorvalue":
					iArmorValue = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				case "dodgevalue" :
					iDodgeValue = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				case "parryvalue":
					iParryValue = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				case "hitvalue":
					iHitValue = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
					break;

				};
				def.Advance();
			}
			base.BuildFromEntityDef(def);
		}

		public override void InitFromArchetype(dmObject _arc)
		{
			dmEquippable archetype = (dmEquippable)_arc;
			itemInfoFlags = archetype.itemInfoFlags;

			iArmorValue = archetype.iArmorValue;
			iBlockValue = archetype.iBlockValue;
			iDodgeValue = archetype.iDodgeValue;
			iParryValue = archetype.iParryValue;
			iHitValue = archetype.iHitValue;

			base.InitFromArchetype(_arc);
		}

		/// <summary>
		/// True when any bit of the flag overlaps, not only when all of its bits do.
		/// </summary>
		public bool IsItemType(ItemInformation flag)
		{
			return (itemInfoFlags & (ulong)flag) != 0;
		}

		/// <summary>
		/// Either of the two listed bits exempts the item. Otherwise every flag bit must be in the
		/// hero's proficiency mask. Example: flags 0b0110 with mask 0b0010 give 0b0010, which is
		/// not the flags, so the item is drawn dark. Flags of 0 are never dark.
		/// </summary>
		public override bool ShouldBeDrawnDarkBecauseCantEquip()
		{
			if ((itemInfoFlags & 131072ul) != 0 ||
				(itemInfoFlags & 65536ul) != 0)
			{
				return false;
			}

			if ((dmUtilities.theGame.dungeonMans.proficientEquippableTypes & itemInfoFlags) == itemInfoFlags)
			{
				return false;
			}
			return true;
		}

		public virtual string GetCanEquipString(string strMessage)
		{
			if (ShouldBeDrawnDarkBecauseCantEquip())
			{
				strMessage = "^1" + strMessage + " (Can't Use)^7";
			}
			return strMessage;
		}

		/// <summary>
		/// Any one modifier marked as wargear qualifies the item.
		/// </summary>
		public override bool CanBeStoredAsWargear()
		{
			foreach (dmMagicModifier ia in magicModifiers)
			{
				if (ia.bWargear)
					return true;
			}
			return false;
		}
	};
}
