/*
 * Represents a dead hero's grave or ghost in a dungeon, built from that hero's gazetteer record.
 * BuildFromHeroRecord sets the XP, item, academy items and memorial rank from the record's final
 * level. When a live hero steps onto it, EncroachedBy hands all of these over, shows a message,
 * removes the memorial and may change the dungeon's gazetteer status. A ghost memorial also bobs
 * in place and takes the dead hero's sprite after loading. InitFromArchetype must run before the
 * other methods, since it creates the academy item list they fill and read.
 */
namespace DungeonMans
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class dmDeadDungeonmansMemorial : dmUsableActor
    {
        /// <summary>
        /// Set to a quarter of the XP table value for the dead hero's final level.
        /// </summary>
        public int iXPToAward;
        public string strNameOfHero;
        /// <summary>
        /// Null when the dead hero was below level 5 or had no recorded weapon or armor.
        /// </summary>
        public dmItem itemToBestow;
        public List<string> academyItems;
        public bool bIAmAGhost;
        /// <summary>
        /// Final level / 6 + 1; collection also passes this amount for each of the first four base
        /// stats.
        /// </summary>
        public int iMemorialRank;

        public override void InitFromArchetype(dmObject _arc)
        {
            // The list must exist before BuildFromHeroRecord or ReadFromSaveGame add to it.
            this.academyItems = new List<string>();
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            // The fields are written as child elements in a fixed order that ReadFromSaveGame
            // reads back by position, not by element name, so the order here and there must match.
            writer.WriteStartElement("dmDeadDungeonmansMemorial");

            writer.WriteElementString("xptoaward", this.iXPToAward.ToString());
            writer.WriteElementString("strNameOfHero", this.strNameOfHero);
            writer.WriteElementString("ghost", this.bIAmAGhost.ToString().ToLowerInvariant());


            // With an item, its archetype name comes first so the reader can spawn it, followed by
            // the item's own save data. Without one, the text "none" takes the same slot.
            if (this.itemToBestow != null)
            {
                writer.WriteElementString("itemArchetype", this.itemToBestow.ArchetypeName);
                this.itemToBestow.WriteToSaveGame(writer);
            }
            else
            {
                writer.WriteElementString("itemtobestow", "none");
            }

            // The count comes before the entries so the reader knows how many itam elements
            // follow.
            writer.WriteElementString("num_academy_items", this.academyItems.Count.ToString());
            foreach (string s in this.academyItems)
            {
                writer.WriteElementString("itam", s);
            }

            writer.WriteElementString("rank", this.iMemorialRank.ToString());

            writer.WriteEndElement();

            // The base class's data is written after this element closes.
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // This element is consumed only when the reader is positioned on it; otherwise only
            // the base read runs.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmDeadDungeonmansMemorial")
            {
                // Steps past the start tag to the first child element.
                reader.Read();
                this.iXPToAward = reader.ReadElementContentAsInt();
                this.strNameOfHero = reader.ReadElementContentAsString();
                this.bIAmAGhost = reader.ReadElementContentAsBoolean();
                // Holds either the item's archetype name or "none"; the element's name itself is
                // not checked.
                string strItemArchetype = reader.ReadElementContentAsString();

                if (strItemArchetype != null && strItemArchetype != "none")
                {
                    // The spawned item then reads its own save data, which directly follows the
                    // archetype name.
                    this.itemToBestow = theGame.SpawnItemFromArchetype(strItemArchetype);
                    this.itemToBestow.ReadFromSaveGame(reader, theGame);
                }

                int iNumAcademyItems = reader.ReadElementContentAsInt();
                if (iNumAcademyItems > 0)
                {
                    for (int i = 0; i < iNumAcademyItems; i++)
                    {
                        this.academyItems.Add(reader.ReadElementContentAsString());
                    }
                }

                // Files with an actor version below 3 have no rank element, so iMemorialRank keeps
                // whatever value it had before the read.
                if ((int)dmUtilities.theGame.Global_ActorVersionInSaveFile >= 3)
                {
                    this.iMemorialRank = reader.ReadElementContentAsInt();
                }

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only a hero triggers collection; any other actor goes straight to the base
            // behaviour.
            if (encroacher is dmHero)
            {
                dmHero h = (dmHero)encroacher;

                dmDialogBox db = new dmDialogBox();
                db.dialogInstigator = this;
                db.iNumResponses = 1;
                db.dialogResponses[0] = this.GetDialogResponseString();

                // This is the record of the dead hero, found by name, not the live hero h; a
                // record must exist for this name.
                RecordOfPlayerCharacter hero = dmGazetteer.GetRecordOfPlayerCharacter(this.strNameOfHero);
                string strMessage = null;

                // A ghost taunts the collector in the voice of the dead hero's rival and stores
                // the collector's name as the avenger. A plain memorial instead marks the dead
                // hero's record as collected.
                if (this.bIAmAGhost == true)
                {
                    strMessage = "Ghostly Message:" + @"\n\n" + "\"^5" + h.Name + ", this is the memorial to ";
                    strMessage = strMessage + hero.strEnemyRival + ". " +
                        "I suppose if you're reading this that he's fallen at the hands of me or one of my cronies. " +
                        "Don't get too confident, I have outlived everyone else who has tried to bring me down, and " +
                        "I will certainly not be expident with you.  I pity your soul if you manage to get past us - no " +
                        "one has ever managed to defeat the Great Leader.\"";

                    db.dialogResponses[0] = "We shall see";
                    hero.strDungeonmansWhoIsTryingToAvengeMe = h.Name;
                }
                else if (this.itemToBestow == null)
                {
                    strMessage = @"^5" + strNameOfHero + @"^*, I see you collected my stuff from the memorial. You're dumber than you look. I'll get ya back for that. - " + strNameOfHero;
                    hero.bHasBeenCollectedByFutureGraduate = true;
                }
                else
                {
                    strMessage = @"^5" + strNameOfHero + @"^*, I see you collected my stuff from the memorial. You're dumber than you look. I'll get ya back for that. - " + strNameOfHero;
                    hero.bHasBeenCollectedByFutureGraduate = true;
                }

                db.strDialogText = strMessage;

                // Rewards come in this order: XP, the bestowed item, one spawned item per academy
                // archetype, then iMemorialRank passed to PermanentlyAdjustBaseStat for each of
                // CharacterStat values 0 to 3. For example, rank 2 passes 2 for each of the four
                // stats.
                h.AwardXP(this.iXPToAward, true);

                if (this.itemToBestow != null)
                {
                    h.GiveItemToCharacter(this.itemToBestow);
                }

                foreach (string s in this.academyItems)
                {
                    h.GiveItemToCharacter(theGame.SpawnItemFromArchetype(s));
                }


                for (int i = 0; i < 4; i++)
                {
                    h.PermanentlyAdjustBaseStat((CharacterStat)i, this.iMemorialRank);
                }

                if (this.iMemorialRank > 0)
                {
                    theGame.AddStringToLog("Memorial Bonus " + this.iMemorialRank + "!");
                }

                theGame.SpawnDialog(db);

                // The memorial is removed after its rewards are handed out and its dialog is
                // queued.
                this.RemoveMeFromGame(theGame);

                dmDungeonLevel dl = theGame.theCurrentLevel as dmDungeonLevel;

                if (dl != null)
                {
                    int iDungeonIdx = 0;
                    // Looks up this dungeon's gazetteer entry by level name; the index
                    // out-parameter is not used afterward.
                    GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(dl.levelName, ref iDungeonIdx);


                    // When no uncollected dead hero remains in this dungeon, an unavenged dungeon
                    // becomes visited; any other status is left as it is.
                    List<RecordOfPlayerCharacter> list = dmGazetteer.GetUncollectedDungeonmansWhoDiedHere(gde, -1);

                    if (list == null || list.Count == 0)
                    {
                        if (gde.status == LocationStatus.unavenged)
                        {
                            gde.status = LocationStatus.visited;
                        }
                    }
                }
            }

            // The base handling runs for every encroacher, hero or not, after any collection.
            return (base.EncroachedBy(encroacher, theGame));
        }

        private string GetDialogResponseString()
        {
            string strResponse = null;

            // Picks one of two cheer lines naming the dead hero for the single dialog response.
            int iRand = (dmUtilities.RandomInt() % 2);
            switch (iRand)
            {
                case 0: strResponse = "GREAT!   " + this.strNameOfHero + "!"; break;
                case 1: strResponse = "Yay! Yay YAY    " + this.strNameOfHero + "!"; break;
            }

            return (strResponse);
        }

        public override void Update(dmGame theGame)
        {
            if (this.bIAmAGhost == true)
            {
                // Bobs the ghost on a four-second sine cycle between -28 and -16. At 1 second the
                // sine term is about 6, which gives -22 + 6 = -16.
                this.iVerticalOffsetFromBottomOfSprite = -16 - 6 + (int)(6 * Math.Sin(theGame.dTotalGameSeconds * 6.28f * .25));

                if (theGame.dungeonMans != null)
                {
                    // Turns the ghost to face right when the hero is further right on X.
                    if (theGame.dungeonMans.Location.X > this.Location.X)
                    {
                        this.bFacingRight = true;
                    }
                }
            }

            base.Update(theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // A ghost shows the dead hero's sprite, found by the sprite name stored in the
            // gazetteer record once loading finishes. The sprite's xLoc is then set to 256.
            if (this.bIAmAGhost == true)
            {
                RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter(this.strNameOfHero);
                this.sprite = theGame.theRenderer.GetSpriteByName(rec.strHeroSprite);
                this.sprite.xLoc = 256;
            }

            base.PostLoadCleanup(theGame);
        }


        public void BuildFromHeroRecord(RecordOfPlayerCharacter rec)
        {
            dmGame d = dmUtilities.theGame;

            this.strNameOfHero = rec.strName;

            // XP is 25% of the table entry for the final level, with the index capped at 9. A
            // level-12 hero uses entry 9, and an entry of 1000 would give 250. The final level
            // must not be negative.
            this.iXPToAward = dmGazetteer.RequiredExperienceToLevel[Math.Min(9, rec.iFinalLevel)];
            this.iXPToAward = (int)(this.iXPToAward * .25f);

            int iBonus = 0;

            foreach (string s in rec.strAcademyItemArcs)
            {
                this.academyItems.Add(s);
            }

            // Integer division: levels 0 to 5 give rank 1, 6 to 11 give rank 2, and 12 to 17 give
            // rank 3.
            this.iMemorialRank = (rec.iFinalLevel / 6) + 1;

            // Only heroes who reached level 5 leave an item, and a weapon is preferred over armor.
            // The enchantment switches from the _01 tier to the _02 tier at level 8.
            if (rec.iFinalLevel >= 5)
            {
                if (rec.strWeaponArchOnDeath != null && rec.strWeaponArchOnDeath != "")
                {
                    this.itemToBestow = d.SpawnItemFromArchetype(rec.strWeaponArchOnDeath);

                    // Staffs, ranged weapons and all other weapons each get their own enchantment
                    // family.
                    if (this.itemToBestow is dmWizardStaff)
                    {
                        this.itemToBestow.AddEnchantment(rec.iFinalLevel < 8 ? "mm_bestowed_item_magic_01" : "mm_bestowed_item_magic_02");
                    }
                    else if (this.itemToBestow is dmRangedWeapon)
                    {
                        this.itemToBestow.AddEnchantment(rec.iFinalLevel < 8 ? "mm_bestowed_item_ranged_01" : "mm_bestowed_item_ranged_02");
                    }
                    else
                    {
                        this.itemToBestow.AddEnchantment(rec.iFinalLevel < 8 ? "mm_bestowed_item_melee_01" : "mm_bestowed_item_melee_02");
                    }
                }
                else if (rec.strArmorArcOnDeath != null && rec.strArmorArcOnDeath != "")
                {
                    this.itemToBestow = d.SpawnItemFromArchetype(rec.strArmorArcOnDeath);
                    this.itemToBestow.AddEnchantment(rec.iFinalLevel < 8 ? "mm_bestowed_item_armor_01" : "mm_bestowed_item_armor_02");
                }

                if (this.itemToBestow != null)
                {
                    // The plus is half the level rounded down, so level 7 gives +3. The item is
                    // marked identified and magic, and its name gets the dead hero's name in
                    // front, as in "Name's Sword".
                    this.itemToBestow.iMagicPlusToItem = (rec.iFinalLevel / 2);
                    this.itemToBestow.bHasBeenSpiderSensed = true;
                    this.itemToBestow.bIsIdentified = true;
                    this.itemToBestow.bIsMagic = true;

                    this.itemToBestow.Name = rec.strName + "'s " + this.itemToBestow.Name;
                }


                // Selects the experienced-memorial message below instead of the plain grave.
                iBonus = 1;
            }

            wgWorldData d2 = d.theCurrentLevel;

            if (d2 != null)
            {
                switch (iBonus)
                {
                    // RollDice("5d6") gives a value from 5 to 30 that is passed along with the
                    // message.
                    case 0: d2.AddDungeonSenseMessage("An unremarkable human's grave", dmUtilities.RollDice("5d6")); break;
                    case 1: d2.AddDungeonSenseMessage("An experienced human's memorial to his death", dmUtilities.RollDice("5d6")); break;
                    case 2: d2.AddDungeonSenseMessage("A great human's memorial to his death checking", dmUtilities.RollDice("5d6")); break;
                }
            }
        }
    }
}
