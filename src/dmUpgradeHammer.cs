/*
 * A consumable item that holds a magic-modifier archetype name, a target item category and a
 * numeric bonus. GenerateEnchantAtRandom or GenerateEnchant fills these values, and both then call
 * UpdateUseOnItemData. That method attaches a special power aimed at items of the matching class
 * and builds the menu and description text. Saving writes a dmUpgradeHammer element with four
 * children before the base item data, and loading reads them back in the same order.
 * PostLoadCleanup rebuilds the power afterwards, because the power is not part of the saved data.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DungeonMans
{   
	public class dmUpgradeHammer : dmConsumable
	{
        public string                   strMagicModifierArcToApply;
        public UpgradeHammerType        upgradeType;
        /// <summary>
        /// Display name of the modifier, taken from GetNameAndDescription on the modifier
        /// definition.
        /// </summary>
        private string                  strFriendlyNameOfEnchant;
        /// <summary>
        /// Not copied from the archetype, so its value comes only from the generate methods or from
        /// a save game.
        /// </summary>
        private int 	                iBonusToWeapon;


        public override void InitFromArchetype(dmObject _arc)
        {
            dmUpgradeHammer arc = (dmUpgradeHammer) _arc;
            
            strMagicModifierArcToApply  = arc.strMagicModifierArcToApply;
            upgradeType                 = arc.upgradeType;
            strFriendlyNameOfEnchant    = arc.strFriendlyNameOfEnchant;

            base.InitFromArchetype(_arc);

            // Runs after the base call so that this value overrides whatever the base sets.
            // UpdateUseOnItemData sets the flag back to true.
            bIsIdentified  = false;
        }

	    /// <summary>
	    /// The child order here must match the order of the ReadElementContentAs calls in
	    /// ReadItemFromSaveGame. The upgrade type is stored as its integer value.
	    /// </summary>
	    public override void WriteItemToSaveGame(XmlWriter writer)
	    {
            writer.WriteStartElement("dmUpgradeHammer");


            writer.WriteElementString("arc",              strMagicModifierArcToApply);
            writer.WriteElementString("upgradetype",(( int) upgradeType).ToString());
            writer.WriteElementString("friendlyname",     strFriendlyNameOfEnchant);
            writer.WriteElementString("bonus",            iBonusToWeapon.ToString());

            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }
        public override void ReadItemFromSaveGame( XmlReader reader, dmGame theGame )
        {
            // Hammer fields are only read when the reader is positioned on this item's element;
            // otherwise only the base data is read. Read steps into the first child, and each
            // ReadElementContentAs call consumes one whole child element in turn.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmUpgradeHammer")
            {           
                reader.Read();
                strMagicModifierArcToApply      = reader.ReadElementContentAsString();
                upgradeType                     = (UpgradeHammerType) reader.ReadElementContentAsInt();
                strFriendlyNameOfEnchant        = reader.ReadElementContentAsString();
                iBonusToWeapon                  = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }

            base.ReadItemFromSaveGame(reader, theGame);
        }
 

        /// <summary>
        /// The prefix always comes from the generic weapon prefix table, whatever the upgrade type.
        /// The bonus uses integer division: level 0 to 3 gives +1, and level 9 gives 9/4+1 = 3.
        /// </summary>
        public void GenerateEnchantAtRandom( UpgradeHammerType _upgradeType, int iLevel)
        {
            upgradeType                 = _upgradeType;
            strMagicModifierArcToApply =  dmUtilities.RollOnTable("tt_generic_good_prefixes_weapons_01", 0);

            
            string strTemp              = "";

            dmMagicModifier magicDef    = dmUtilities.theGame.GetMagicModifierInfo( strMagicModifierArcToApply);

            magicDef.GetNameAndDescription(ref strFriendlyNameOfEnchant, ref strTemp);

            iBonusToWeapon  = (iLevel/4)+1;

            UpdateUseOnItemData();
        }

        /// <summary>
        /// The bonus is taken as given, so a negative iPlus is shown in GetName with the ^1 prefix.
        /// </summary>
        public void GenerateEnchant( UpgradeHammerType _upgradeType, string strArc, int iPlus )
        {
            strMagicModifierArcToApply  = strArc;
            iBonusToWeapon              = iPlus;
            upgradeType                 = _upgradeType;
           
            string strTemp              = "";

            dmMagicModifier magicDef = dmUtilities.theGame.GetMagicModifierInfo( strMagicModifierArcToApply);

            magicDef.GetNameAndDescription(ref strFriendlyNameOfEnchant, ref strTemp);

            UpdateUseOnItemData();
        }


        public void UseItem()
        {
            
        }
        
        public void ApplyUpgradeToItem(dmItem item)
        {
        }


        /// <summary>
        /// Builds the name as the type word, then ": " and the enchant name, then the bonus. For
        /// example, weapon, "Keen" and 2 give "^3Weapon Upgrade Hammer: Keen+2^7". A bonus of -1
        /// gives "^1...-1^7", with the sign coming from ToString. A zero bonus adds neither the
        /// number nor the codes.
        /// </summary>
        public override string GetName()
        {
            string strName = "Upgrade Hammer";

            switch ( upgradeType)
            {
                case UpgradeHammerType.armor:       strName = "Armor " + strName;  break;
                case UpgradeHammerType.weapon:      strName = "Weapon " + strName; break;
                case UpgradeHammerType.shield:      strName = "Shield " + strName; break;
            }

            if (strFriendlyNameOfEnchant != "" )
            {
                strName = strName + ": " + strFriendlyNameOfEnchant ;
            }

            if (iBonusToWeapon > 0)
            {
                strName = "^3" + strName + "+" + iBonusToWeapon  + "^7";
            }
            if (iBonusToWeapon < 0)
            {
                strName = "^1" + strName + iBonusToWeapon.ToString()  + "^7";
            }

            return strName;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // The base cleanup runs first, and then the power and description are rebuilt from the
            // restored fields.
            base.PostLoadCleanup(theGame);
            
            UpdateUseOnItemData();        
        }

        /// <summary>
        /// Fetches the sp_upgrade_hammer_power archetype and sets which item class it targets:
        /// dmArmor, dmWeapon or dmShield. It also sets the prompt and menu text. An upgrade type
        /// that matches no case leaves the target class and the item word unchanged.
        /// </summary>
        public void UpdateUseOnItemData()
        {
            bIsIdentified = true;
            bIsMagic      = true;

            dmGame theGame                      = dmUtilities.theGame;

            uniqueSpecialPowerInstance          = (dmSpecialPower) theGame.GetGenerationDataArchetype("sp_upgrade_hammer_power");
            
            uniqueSpecialPowerInstance.bPowerIsUsedOnItem = true;

            string strItemType = "";

            switch (upgradeType)
            {
                case UpgradeHammerType.armor:       strItemType = "ū Ҩ ۑ ";   uniqueSpecialPowerInstance.strTypeOfItemToTarget = "dmArmor"; break;
                case UpgradeHammerType.weapon:      strItemType = "weapon"; uniqueSpecialPowerInstance.strTypeOfItemToTarget = "dmWeapon"; break;
                case UpgradeHammerType.shield:      strItemType = "shield"; uniqueSpecialPowerInstance.strTypeOfItemToTarget = "dmShield"; break;
            }
          

            uniqueSpecialPowerInstance.strActiveEffectInfo = "Which ^5" + strItemType + "" +
                                                                strFriendlyNameOfEnchant +"^7ȅ ੴ ";
            uniqueSpecialPowerInstance.strMenuDescription = "̱ ț ^5" +    strFriendlyNameOfEnchant + 
                                                                 "^7 ȅ Ċ ġ ^5" + strItemType + "";

            // The primary item-data string shows this description text.
            strDescription = uniqueSpecialPowerInstance.strMenuDescription;
        }
        
        /// <summary>
        /// Measures the description wrapped to width 160 and returns how many lines go past the
        /// first three. For example, 5 lines return 2, and 3 or fewer return 0.
        /// </summary>
        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem = null)
        {            
            strType = "Upgrade";            
            strData = strDescription;

            int iNumOfLinesNeeded = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData,
                                            new Vector2(0f, 0f), 160, true, 0);

            if (iNumOfLinesNeeded > 3)
            {
                return iNumOfLinesNeeded - 3;
            }

            return 0;
        }

        /// <summary>
        /// Writes the enchant name and then the modifier's own strings, starting at index. It
        /// returns how many entries were added: starting at 4 with two modifier strings ends at 7
        /// and returns 3. A null or empty archetype name writes nothing and returns 0.
        /// </summary>
        public override int GetItemDataSecondaryStrings(ref string[] strData, int index)
        {            
            if ( strMagicModifierArcToApply == null || strMagicModifierArcToApply == "")
            {
                return 0;
            }

            int iIndexInitial = index;
            
            dmMagicModifier magicDef    = dmUtilities.theGame.GetMagicModifierInfo( strMagicModifierArcToApply);

            strData[index++]            = strFriendlyNameOfEnchant;
            magicDef.GetModifierStrings(ref strData, ref index);
            
            return index - iIndexInitial;
        }


	}	
}
