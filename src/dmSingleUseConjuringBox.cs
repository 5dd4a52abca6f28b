/*
 * Implements a set of mutually exclusive conjuring chests. Each box keeps references to its
 * siblings, and using any one of them removes the whole set before conjuring that box's own item
 * or creature. An item is spawned, optionally enchanted from a roll table, and tossed to a nearby
 * tile. A creature is placed on the box's own tile and may be promoted to a champion rank. Links
 * are saved as actor ids and held in iLinkedBoxIDs until PostLoadCleanup turns them back into
 * references through LinkToBox.
 */
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// One of a set of linked chests: opening it conjures its item or creature and makes every chest of
    /// the set vanish, so only one of them can be chosen.
    /// </summary>
    public class dmSingleUseConjuringBox : dmUsableActor
    {
        public string strArchetypeOfThingToSpawn;
        public string strItemEnchant;
        public bool bIsItem;
        /// <summary>
        /// 0 leaves a conjured creature as it is, 1 makes it a champion, and 2 or more an ultra
        /// champion; items ignore this value.
        /// </summary>
        public int iChampionRank;

        private List<dmSingleUseConjuringBox> linkedBoxes = new List<dmSingleUseConjuringBox>();
        /// <summary>
        /// Holds saved link ids only between ReadFromSaveGame and PostLoadCleanup; it is null at
        /// all other times.
        /// </summary>
        private List<int> iLinkedBoxIDs;
        /// <summary>
        /// Set by Vanish, so a box that has already been consumed refuses any further use.
        /// </summary>
        private bool bUsed;

        public void LinkToBox(dmSingleUseConjuringBox otherBox)
        {
            // Rejects null (such as an id that no longer resolves to a box after loading),
            // self-links and duplicates, so calling this twice is harmless. Links are one-way, so
            // each box needs its siblings linked to it separately.
            if (otherBox != null && otherBox != this && !linkedBoxes.Contains(otherBox))
            {
                linkedBoxes.Add(otherBox);
            }
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            // bUsed is checked first, so the base use logic never runs on a spent box.
            if (bUsed || base.UsedByActor(user, theGame) == false)
            {
                return false;
            }

            // Every sibling gets bUsed set as it vanishes, so none of them can be opened
            // afterwards even while still referenced.
            foreach (dmSingleUseConjuringBox box in linkedBoxes)
            {
                box.Vanish(theGame);
            }
            Vanish(theGame);
            dmAudio.PlayFX("open_chest");

            // A box with no archetype still consumes the whole set and counts as a successful use.
            if (string.IsNullOrEmpty(strArchetypeOfThingToSpawn))
            {
                return true;
            }
            if (bIsItem)
            {
                ConjureItem(theGame);
            }
            else
            {
                ConjureCreature(theGame);
            }
            return true;
        }

        private void Vanish(dmGame theGame)
        {
            bUsed = true;
            // Stops the box from blocking its tile as it leaves the game.
            bBlockTileEntry = false;
            RemoveMeFromGame(theGame);
        }

        private void ConjureItem(dmGame theGame)
        {
            dmItem item = theGame.SpawnItemFromArchetype(strArchetypeOfThingToSpawn);
            if (item == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(strItemEnchant))
            {
                // The enchant string names a table; one roll on it picks the modifier, and an
                // unknown result leaves the item unenchanted.
                dmMagicModifier enchant = theGame.GetMagicModifierInfo(dmUtilities.RollOnTable(strItemEnchant, 0));
                if (enchant != null)
                {
                    item.AddEnchantment(enchant);
                }
            }
            WorldTile tileForLoot = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
            // The item is tossed from the box's location to a nearby tile suited to loot, with
            // zero delay.
            theGame.PrepareDelayedTreasureEvent(item, Location, tileForLoot.Location, 0f);
            theGame.AddStringToLog("The chest conjures " + item.GetName() + "!");
        }

        private void ConjureCreature(dmGame theGame)
        {
            dmCreature creature = theGame.SpawnActorFromArchetype(strArchetypeOfThingToSpawn) as dmCreature;
            if (creature == null)
            {
                return;
            }
            // The creature appears on the box's own tile, which the box has already left through
            // Vanish.
            theGame.theCurrentLevel.AddObjectToTile(creature, Location.X, Location.Y);
            if (iChampionRank >= 2)
            {
                // Promotion keeps the creature's current level.
                creature.PromoteToUltraChampion(theGame, true, creature.iLevel);
            }
            else if (iChampionRank == 1)
            {
                creature.PromoteToChampion(theGame, true, creature.iLevel);
            }
            theGame.AddStringToLog("The chest conjures " + creature.Name + "!");
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmSingleUseConjuringBox");
            writer.WriteElementString("thing", strArchetypeOfThingToSpawn);
            writer.WriteElementString("enchant", strItemEnchant);
            writer.WriteElementString("isitem", bIsItem.ToString().ToLowerInvariant());
            writer.WriteElementString("championrank", iChampionRank.ToString());
            // The count is written before the ids so the reader knows how many link elements
            // follow.
            writer.WriteElementString("numlinks", linkedBoxes.Count.ToString());
            foreach (dmSingleUseConjuringBox box in linkedBoxes)
            {
                // Links are stored by m_id because object references cannot be saved;
                // PostLoadCleanup resolves them once all actors exist.
                writer.WriteElementString("link", box.m_id.ToString());
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmSingleUseConjuringBox")
            {
                // Fields are read in exactly the order WriteToSaveGame wrote them.
                reader.Read();
                strArchetypeOfThingToSpawn = reader.ReadElementContentAsString();
                strItemEnchant = reader.ReadElementContentAsString();
                bIsItem = reader.ReadElementContentAsBoolean();
                iChampionRank = reader.ReadElementContentAsInt();
                int iNumLinks = reader.ReadElementContentAsInt();
                iLinkedBoxIDs = new List<int>();
                for (int i = 0; i < iNumLinks; i++)
                {
                    iLinkedBoxIDs.Add(reader.ReadElementContentAsInt());
                }
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        // Links are saved as actor ids and resolved once every actor of the level is loaded.
        public override void PostLoadCleanup(dmGame theGame)
        {
            if (iLinkedBoxIDs != null)
            {
                foreach (int id in iLinkedBoxIDs)
                {
                    LinkToBox(dmUtilities.GetGameActorByID(id) as dmSingleUseConjuringBox);
                }
                // Cleared so a second cleanup call does not resolve the ids again.
                iLinkedBoxIDs = null;
            }
            base.PostLoadCleanup(theGame);
        }
    }
}
