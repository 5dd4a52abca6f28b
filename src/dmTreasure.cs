/*
 * Places one item on the map as a pickup actor that draws with the item's sprite. AssignItem
 * stores the item and copies its sprite. When the current level shows the tile as explored and in
 * the hero's line of sight, it also spawns a sparkle emitter for turn-in or magic items and plays
 * a drop sound. Saving writes the item's archetype name and the item's own data before the base
 * actor data, and loading reads them in that same order. The emitter sits 0.25 above the treasure
 * and is removed along with it.
 */
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmTreasure : dmUpdateActor
    {
        /// <summary>
        /// Set only through AssignItem; saving, pickup and name lookup all dereference it.
        /// </summary>
        public dmItem containedItem;

        public dmEmitter mySparkle;
        public bool bAmSparkling;

        public dmTreasure()
        {

        }
        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmTreasure");
            // The archetype name comes first so loading can spawn the right item type before
            // handing the reader to that item.
            writer.WriteElementString("item", containedItem.ArchetypeName);
            containedItem.WriteToSaveGame(writer);
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == "dmTreasure")
                {
                    reader.Read();
                    string s = reader.ReadElementString();
                    // "nothing" means no item was saved, so nothing is spawned and only the
                    // closing tag is consumed.
                    if (s != "nothing")
                    {
                        dmItem spawnMe = theGame.SpawnItemFromArchetype(s);
                        spawnMe.ReadFromSaveGame(reader, theGame);
                        // Passes (-1, -1) as the tile to check; PostLoadCleanup later moves any
                        // emitter to the treasure's Location.
                        AssignItem(spawnMe, new LocValue(-1, -1));
                    }
                    reader.ReadEndElement();            
                }
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }
        
        public void AssignItem(dmItem assignMe, LocValue loc)
        {
            dmGame theGame = dmUtilities.theGame;
            containedItem = assignMe;
            sprite = assignMe.sprite;
            spriteName = assignMe.spriteName;
            spriteXVariance = assignMe.spriteXVariance;
            sprite.drawSort = .7f;

            if (theGame.theCurrentLevel == null)
                return;

            WorldTile myTile = theGame.theCurrentLevel.GetTile(loc);

            if (myTile == null || !myTile.bExplored || !myTile.bHasHeroLOS)
                return;

            // Turn-in items are checked first, so one that is also magic gets the academy emitter.
            if (containedItem is dmTurnIn)
            {
                mySparkle = theGame.SpawnEmitterFromArchetype("emitter_loot_static_academy");
                dmAudio.PlayUIFX("magic_loot_drop");
            }
            else if (containedItem.bIsMagic)
            {
                mySparkle = theGame.SpawnEmitterFromArchetype("emitter_loot_static_magic");
                dmAudio.PlayUIFX("magic_loot_drop");
            }
            
            // Items that are neither turn-in nor magic leave mySparkle null, and StartSparkling
            // then does nothing.
            StartSparkling();
        }

        void StartSparkling()
        {
            if (mySparkle != null)
            {
                mySparkle.Location = Location;
                Vector2 vVisible = Location;
                // Example: a treasure at (10, 4) gets its emitter at (10, 4.25), and the end
                // location is set to the same point.
                vVisible.Y += .25f;
                mySparkle.SetExactLocation(vVisible);
                mySparkle.EndLocation = vVisible;
            }
        }

        /// <summary>
        /// Returns true whether or not the pickup succeeded; the treasure is removed only when the
        /// stander takes the item.
        /// </summary>
        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            if (stander.TryPickupItem(containedItem))
            {
                RemoveMeFromGame(theGame);
            }

            return true;
        }
        public override void Update(dmGame theGame)
        {
            base.Update(theGame);
            if (mySparkle == null && theGame.theCurrentLevel != null)
            {
                WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);
                if (myTile != null && myTile.bExplored && myTile.bHasHeroLOS)
                {
                    StartSparkling();
                }
            }
        }
        public override void PostLoadCleanup(dmGame theGame)
        {            
            base.PostLoadCleanup(theGame);
            if (mySparkle != null)
            {
                mySparkle.Location = Location;
                Vector2 vVisible = Location;
                vVisible.Y += .25f;
                mySparkle.SetExactLocation(vVisible);
                mySparkle.EndLocation = vVisible;
            }
        }

        public override void RemoveMeFromGame(dmGame theGame)
        {
            if (mySparkle != null)
            {
                // The emitter is removed before the base removal, and the reference is cleared.
                mySparkle.bCleanOnEnd = true;
                mySparkle.RemoveMeFromGame(theGame);
                mySparkle = null;
            }
            base.RemoveMeFromGame(theGame);
        }
           
        public override void GetNameAndDescription(ref string strName, ref string strDescription)
        {
            containedItem.GetNameAndDescription(ref strName, ref strDescription);
        }
    }
}
