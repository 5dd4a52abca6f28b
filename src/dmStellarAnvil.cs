/*
 * Turns use of the anvil into an item-selection session: UsedByActor checks the hero and the orb's
 * shards, then loads the game's select-item-for-effect state with the anvil power so the inventory
 * lists its targets. CancelUse clears that state. The legendary path is armed by
 * PrepareToBestowLegendaryWeapon and finished by ProcessDialogResponse, which spends shards and
 * hands over the blade. The orb link is saved as an actor id and resolved in PostLoadCleanup
 * rather than during the read.
 */
using System;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// The Temple of the Stars anvil. Used by the hero while its orb holds star shards, it opens the
    /// inventory to pick an item for its power ("anvilpower" in the def, a power whose script is
    /// dmscript_stellaranvil). A Soul Blade makes it forge a legendary blade from the hero's choice.
    /// </summary>
    public class dmStellarAnvil : dmUsableActor
    {
        /// <summary>
        /// Indexed by the dialog response number, so the dialog's responses must list the presences
        /// in this order.
        /// </summary>
        static readonly string[] strPresences = { "Justice", "Magnificence", "Mystery", "Efficiency" };

        public dmStarshardOrb myOrb;
        public string strAnvilPower = "power_stellar_anvil";
        /// <summary>
        /// Set only by PrepareToBestowLegendaryWeapon and cleared by CancelUse; while false, dialog
        /// answers are ignored.
        /// </summary>
        bool bBestowingLegendaryWeapon;
        /// <summary>
        /// Orb id read from a save, kept until PostLoadCleanup looks the orb up.
        /// </summary>
        int iOrbID;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // Keys are matched in lower case and the power name is stored lower-cased.
                if (key.ToLowerInvariant() == "anvilpower")
                    strAnvilPower = value.ToLowerInvariant();
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            strAnvilPower = ((dmStellarAnvil)_arc).strAnvilPower;
            base.InitFromArchetype(_arc);
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            // Anyone but the hero is refused, as is any use the base class rejects.
            if (!base.UsedByActor(user, theGame) || user != theGame.dungeonMans)
                return false;
            // An empty orb still counts as a handled use: the hero gets the message and no
            // selection starts.
            if (myOrb == null || myOrb.GetContainedShards() < 1)
            {
                theGame.SpawnDialog(new dmDialogBox(this, "The anvil lies cold. Its orb holds no star shards."));
                return true;
            }
            // strAnvilPower must name a dmSpecialPower archetype, since the cast and the reads
            // below depend on it.
            dmSpecialPower power = (dmSpecialPower)theGame.GetGenerationDataArchetype(strAnvilPower);
            theGame.powerToUseOnSelectedItem = power;
            theGame.actorBeingUsedInActiveEffect = this;
            theGame.itemBeingUsedInActiveEffect = null;
            theGame.spriteOfPowerToUseOnSelectedItem = sprite;
            theGame.strNameOfItemToUseOnSelectedItem = Name;
            theGame.strActiveEffectInfo = power.strActiveEffectInfo;
            // The power's target type name is looked up in the DungeonMans namespace to filter the
            // inventory list; equipped items are listed too.
            theGame.typeOfItemToDrawInInventoryList = Type.GetType("DungeonMans." + power.strTypeOfItemToTarget);
            theGame.bOnlyShowUnidItemsInInventoryList = power.bOnlyTargetMagicUnid;
            theGame.bShouldShowEquippedItemsInInventoryList = true;
            theGame.bSelectInventoryItemForEffectMode = true;
            theGame.FillAndSortCurrentInventoryTab();
            return true;
        }

        public void CancelUse()
        {
            dmGame theGame = dmUtilities.theGame;
            bBestowingLegendaryWeapon = false;
            theGame.bSelectInventoryItemForEffectMode = false;
            theGame.powerToUseOnSelectedItem = null;
            // Clears the game's active actor only while it is still this anvil, so another actor's
            // session is left alone.
            if (theGame.actorBeingUsedInActiveEffect == this)
                theGame.actorBeingUsedInActiveEffect = null;
        }

        /// <summary>The dialog spawned with it offers one response per presence; the answer forges the blade.</summary>
        public void PrepareToBestowLegendaryWeapon()
        {
            bBestowingLegendaryWeapon = true;
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            // Answers count only while a bestowal is armed and only for an index inside
            // strPresences.
            if (!bBestowingLegendaryWeapon || iResponseNum < 0 || iResponseNum >= strPresences.Length)
                return;
            // Disarms first, so a repeated response cannot forge a second blade.
            CancelUse();
            dmHero hero = theGame.dungeonMans;
            // Two shards are spent for the blade.
            myOrb.ConsumeShards(2);
            dmItem blade = theGame.SpawnItemFromArchetype("weapon_1h_legendary");
            blade.AddEnchantment("mm_legendary_1h");
            blade.bIsIdentified = true;
            // Response 2, for example, names it Soul Blade of Mystery.
            blade.MakeLegendary("Soul Blade of " + strPresences[iResponseNum]);
            hero.GiveItemToCharacter(blade);
            theGame.AddStringToLog("The anvil forges " + hero.Name + " the ^3" + blade.GetName() + "^7!");
            dmAudio.PlayFX("buff_weapon");
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmStellarAnvil");
            // 0 stands for no orb; PostLoadCleanup skips a zero id.
            writer.WriteElementString("orb", (myOrb != null ? myOrb.m_id : 0).ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmStellarAnvil")
            {
                reader.Read();
                iOrbID = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
            // Set even when no anvil element was found, so the cleanup runs after every load.
            bNeedPostLoadCleanup = true;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            // The as cast leaves myOrb null if the id names some other kind of actor.
            if (iOrbID != 0)
                myOrb = dmUtilities.GetGameActorByID(iOrbID) as dmStarshardOrb;
        }
    }
}
