/*
 * Saves and restores one save slot's persistent data. The world-wide gazetteer is written as XML,
 * each level map as a binary file, and each level's actors and the hero as XML, all under a
 * lower-cased worlds\<world> folder inside dmUtilities.GetSaveDirectory. Each loader reads
 * elements or fields in a fixed order that must match its writer, reading a version number first
 * to decide which later fields exist. LoadMapAndActors loads the map, then the actors and then the
 * hero, because actors are placed into the level that was just loaded. The death and retirement
 * handlers update the hero's record, save the gazetteer and then delete the hero's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.GamerServices;
using DungeonMans;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game 
    {
        public void SaveGazetteerData()
        {
            //This will go in a subdirectory named after the world the player has named.
            string path = dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds\\";

            // The world name is lower-cased for the folder, so "Greymoor" is saved under
            // worlds\greymoor no matter how the player capitalised it.
            string pathString = path + strActiveWorldName.ToLowerInvariant();

            // Directory.CreateDirectory also creates a missing "worlds" parent, so a fresh save
            // slot needs no separate setup step.
            if( !System.IO.Directory.Exists( pathString ) )
            {
                System.IO.Directory.CreateDirectory( pathString );
            }

            string strTempPath = pathString;
            strTempPath = strTempPath + "\\" + strActiveWorldName.ToLowerInvariant() + "_gazetteer.tempsave";
            strTempPath = strTempPath.ToLowerInvariant();
            string strRealPath = strTempPath.Replace( ".tempsave", ".xml" );

            // FileMode.Create truncates any temp file left behind by an earlier save, so stale
            // bytes never trail the new XML.
            var fs = new System.IO.FileStream( strTempPath, System.IO.FileMode.Create );
            XmlWriter xmlStream = XmlWriter.Create(fs);

            // Everything below is written inside one root element. LoadGazetteerData enters it
            // with ReadStartElement and reads the children strictly by position, not by name, so
            // any change to this order must be mirrored there.
            xmlStream.WriteStartElement("gazetteerdata");

            // The gazetteer version is written first because the loader casts it to
            // DungeonmansGazetteerVersions before anything else and uses it to decide which later
            // elements exist.
            xmlStream.WriteElementString("GazetteerVersion", ( (int)GazetteerVersion ).ToString() );
            xmlStream.WriteElementString( "ItemVersion", ( (int)ItemVersion ).ToString() );

            // One element per hotkey index. The loader reads exactly kMaxInventoryTabs elements
            // back, so this count and that one must stay equal.
            for( int i = 0; i < kMaxInventoryTabs; i++ )
            {
                xmlStream.WriteElementString( "PowerBind_" + i, dmGazetteer.PowerHotkeys[i] );
            }

            // The count comes before the entries so the loader knows how many id/class/data groups
            // to read.
            xmlStream.WriteElementString("NumLocationEntries", dmGazetteer.locationDictionary.Count.ToString());

            foreach( KeyValuePair<int, GazetteerLocationEntry> kvp in dmGazetteer.locationDictionary )
            {
                xmlStream.WriteElementString("id", kvp.Key.ToString());
                // GetType().ToString() gives the namespace-qualified class name. The loader passes
                // it to Activator.CreateInstance to rebuild the same subclass before the entry
                // reads its own fields.
                xmlStream.WriteElementString("class", kvp.Value.GetType().ToString());
                kvp.Value.WriteToSaveGame(xmlStream, this);

            }

            xmlStream.WriteElementString("NumRandomItemDescriptions", dmGazetteer.allRandomItemIDs.Count.ToString());

            foreach( dmUnidentifiedItemDescriptor d in dmGazetteer.allRandomItemIDs )
            {
                // Only the archetype name identifies the descriptor. On load,
                // GetGameSystemDataArchetype fetches that archetype object and the fields below
                // are written onto it.
                xmlStream.WriteElementString("name", d.ArchetypeName);
                xmlStream.WriteElementString("arc", d.assignedArc);
                xmlStream.WriteElementString("type", d.itemType);
                xmlStream.WriteElementString("rank", d.itemRank.ToString());
                // This flag is written with bool.ToString(), so it appears as "True" or "False".
                // The loader therefore reads it through dmUtilities.ParseBoolean rather than
                // ReadElementContentAsBoolean.
                xmlStream.WriteElementString("id", d.bIdentified.ToString());
                xmlStream.WriteElementString("spritename", d.strSprite);
                xmlStream.WriteElementString("unid_name", d.strUnidName);
            }

            int iNumRecordOfPlayerCharacters = dmGazetteer.pcList.Count();

            // The record count precedes the records, and each record then writes its own fields
            // through WriteToSaveGame.
            xmlStream.WriteElementString("herorecords", iNumRecordOfPlayerCharacters.ToString());

            for (int i = 0; i < iNumRecordOfPlayerCharacters; i++)
            {
                dmGazetteer.pcList[i].WriteToSaveGame(xmlStream, this);
            }

            xmlStream.WriteElementString("herodeaths", dmGazetteer.numberOfHeroDeaths.ToString());
            xmlStream.WriteElementString("nextactorid", dmGazetteer.iGlobalNextActorID.ToString() );
            xmlStream.WriteElementString("nextdungeonid", dmGazetteer.iLocationIDIndex.ToString() );
            // Eighteen unlock counts are written, indexed by casting i to AcademyUnlocksEnum.
            // Files of version 7 and later are read back with the same count of 18.
            for (int i = 0; i < 18; i++)
            {
                xmlStream.WriteElementString("u", dmGazetteer.academyProgress.GetUnlockCount( ( AcademyProgressData.AcademyUnlocksEnum )i ).ToString() );
            }

            xmlStream.WriteElementString("unspentstremf", dmGazetteer.academyProgress.iUnspentProofsOfStremf.ToString() );

            dmGazetteer.WriteUniqueAcademyTreasureLists(xmlStream);

            // These flags are lower-cased because the loader uses ReadElementContentAsBoolean,
            // which follows XML Schema boolean rules and accepts "true" or "false" but rejects
            // "True".
            xmlStream.WriteElementString( "necromansyunlocked", dmGazetteer.bNecromansyUnlocked.ToString().ToLowerInvariant() );
            xmlStream.WriteElementString( "startemplerevealed", dmGazetteer.bStellarAnvilRevealed.ToString().ToLowerInvariant() );
            xmlStream.WriteElementString( "starshardsdiscovered", dmGazetteer.bStarshardDiscovered.ToString().ToLowerInvariant() );
            dmGazetteer.stellarAnvilLocation.WriteToXMLFile( ref xmlStream );

            // A null chest is saved as a count of 0. The loader always builds a new list, so a
            // null chest comes back as an empty list.
            int itemsInAwardChest = dmGazetteer.itemsInAwardChest != null ? dmGazetteer.itemsInAwardChest.Count : 0;
            xmlStream.WriteElementString( "itemsinacademybox", itemsInAwardChest.ToString() );
            for( int i = 0; i < itemsInAwardChest; i++ )
            {
                // The archetype name is written before each item's data so the loader can spawn
                // the right item type with SpawnItemFromArchetype before that item reads its own
                // fields.
                xmlStream.WriteElementString("name_" + i, dmGazetteer.itemsInAwardChest[i].ArchetypeName);
                dmGazetteer.itemsInAwardChest[i].WriteToSaveGame(xmlStream);
            }

            xmlStream.WriteElementString("monsterknowledge", 14.ToString() );
            for (int i = 0; i < dmGazetteer.academyMonsterKnowledge.Length; i++)
            {
                dmGazetteer.academyMonsterKnowledge[i].WriteToSaveGame( xmlStream );
            }
            xmlStream.WriteElementString( "pricelessartifact", dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn.ToString().ToLowerInvariant() );
            dmArmory.SaveArmory( xmlStream );
            xmlStream.WriteElementString( "bannermansunlocked", dmGazetteer.bBannermansUnlocked.ToString().ToLowerInvariant() );
            xmlStream.WriteElementString( "southerngentlemansunlocked", dmGazetteer.bSouthernGentlemansUnlocked.ToString().ToLowerInvariant() );

            //Save museum items:
            for (int i = 0; i < 5; i++)
            {
                // The element names run from "mystery_item_00" to "mystery_item_04". They are
                // written only here; the loader reads them positionally from version 7 onward.
                xmlStream.WriteElementString("mystery_item_0" + i, dmGazetteer.museumIdentifiedItemsCount[i].ToString());
            }

            xmlStream.WriteElementString("grimdarkunlocked", dmGazetteer.bGrimdarkDarkmansUnlocked.ToString().ToLowerInvariant());

            // The quest count and quests come last. The loader reads them only from version
            // V_12_QUESTS onward, so older files simply end before this point.
            xmlStream.WriteElementString("numquests", dmGazetteer.questList.Count.ToString());
            foreach (dmQuest q in dmGazetteer.questList)
            {
                q.WriteToSaveGame(xmlStream);
            }

            xmlStream.WriteEndElement();
            // The XmlWriter is closed before the FileStream so buffered XML is flushed into the
            // file before the stream itself is closed.
            xmlStream.Close();

            fs.Close();

            // The finished temp file's path and the final .xml path are handed to TryToCopyAndSave
            // together; this method never writes the .xml name directly.
            TryToCopyAndSave( strRealPath, strTempPath );
        }

        public bool LoadGazetteerData()
        {
            // The gazetteer is cleared before the file check, so a false return still leaves it
            // empty rather than holding the previous world's data.
            dmGazetteer.ClearGazetteer( this );

            string path = dmUtilities.GetSaveDirectory( iSaveSlot );
            path = path + "worlds\\" + strActiveWorldName + "\\";
            string pathString = (path + strActiveWorldName + "_gazetteer.xml").ToLowerInvariant(); // save paths are all lower case, as the saves write them

            if( System.IO.File.Exists( pathString ) )
            {
                FileStream fs = new FileStream( pathString, FileMode.Open );
                XmlReader r = XmlReader.Create(fs);
                // This enters the root element. Every read below takes the next element in
                // document order without checking its name, so the sequence must match
                // SaveGazetteerData exactly.
                r.ReadStartElement();

				// The version is stored both locally and in Global_GazetteerVersionInSaveFile, so
				// nested ReadFromSaveGame calls can also branch on it.
				var fileVersion = (DungeonmansGazetteerVersions)r.ReadElementContentAsInt();
                Global_GazetteerVersionInSaveFile = fileVersion;

                // Files older than GazetteerVersion_9 have no item-version element. For those
                // files Global_ItemVersionInSaveFile keeps whatever value it already held.
                if (fileVersion >= DungeonmansGazetteerVersions.GazetteerVersion_9)
                {
                    Global_ItemVersionInSaveFile = (DungeonmansItemVersions)r.ReadElementContentAsInt();
                }

                for (int i = 0; i < kMaxInventoryTabs; i++)
                {
                    string strHotkey = r.ReadElementContentAsString();
                    // An empty element reads back as "" and is skipped, so that hotkey slot stays
                    // as ClearGazetteer left it. Each slot number passed to SetPowerHotkey is the
                    // loop index plus one.
                    if( strHotkey != null && strHotkey != "" )
                    {
                        // Before GazetteerVersion_6 every stored hotkey is treated as a
                        // generation-data archetype and cast to dmSpecialPower. Newer files may
                        // also hold hotkeys that are not archetypes.
                        if ((int)fileVersion < (int)DungeonmansGazetteerVersions.GazetteerVersion_6)
                        {
                            dmGazetteer.SetPowerHotkey( i + 1, (dmSpecialPower)GetGenerationDataArchetype( strHotkey ) );
                        }
                        else
                        {
                            if (strHotkey != null && strHotkey != "")
                            {
                                // When the name is a known generation-data archetype, the power
                                // object is bound. Otherwise the raw string itself is stored as
                                // the hotkey.
                                if( CheckExistsGenerationData(strHotkey))
                                {
                                    dmGazetteer.SetPowerHotkey(i + 1, (dmSpecialPower)GetGenerationDataArchetype(strHotkey));
                                }
                                else
                                {
                                    dmGazetteer.SetPowerHotkey(i + 1, strHotkey);
                                }
                            }
                        }
                    }
                }

                int iNumLocationEntries = r.ReadElementContentAsInt();

                for( int i = 0; i < iNumLocationEntries; i++ )
                {
                    int iKey = r.ReadElementContentAsInt();
                    string strClass = r.ReadElementContentAsString();

                    // Passing null as the assembly name makes Activator look the type up in the
                    // calling assembly, using the full class name the save wrote. The returned
                    // handle is unwrapped and cast.
                    GazetteerLocationEntry g = (GazetteerLocationEntry )Activator.CreateInstance( null, strClass ).Unwrap();
                    g.ReadFromSaveGame(r, this, fileVersion);

                    // Dictionary.Add throws if the same key appears twice, so a file with
                    // duplicate location ids fails to load at this point.
                    dmGazetteer.locationDictionary.Add(iKey, g);
                }

                int iNumRandomItemDescriptions = r.ReadElementContentAsInt();
                for (int i = 0; i < iNumRandomItemDescriptions; i++)
                {
                    // The descriptor is the archetype object that GetGameSystemDataArchetype
                    // returns for the saved name. The saved fields are written onto it before it
                    // joins allRandomItemIDs.
                    dmUnidentifiedItemDescriptor d = (dmUnidentifiedItemDescriptor)GetGameSystemDataArchetype(r.ReadElementContentAsString());
                    d.assignedArc = r.ReadElementContentAsString();
                    d.itemType = r.ReadElementContentAsString();
                    d.itemRank = r.ReadElementContentAsInt();
                    d.bIdentified = dmUtilities.ParseBoolean(r.ReadElementContentAsString());
                    d.strSprite = r.ReadElementContentAsString();
                    d.strUnidName = r.ReadElementContentAsString();
                    dmGazetteer.allRandomItemIDs.Add(d);
                }

                int iNumHeroRecords = r.ReadElementContentAsInt();

                for ( int i = 0; i < iNumHeroRecords; i++ )
                {
                    RecordOfPlayerCharacter c = new RecordOfPlayerCharacter();
                    c.ReadFromSaveGame( r, this );
                    // Records go through AddRecordOfPlayerCharacter rather than straight into
                    // pcList, reversing the plain index loop over pcList in the save.
                    dmGazetteer.AddRecordOfPlayerCharacter( c );
                }

                dmGazetteer.numberOfHeroDeaths = r.ReadElementContentAsInt();
                dmGazetteer.iGlobalNextActorID = r.ReadElementContentAsInt();
                dmGazetteer.iLocationIDIndex = r.ReadElementContentAsInt();

                // The number of unlock counts read depends on the file version. Before version 4
                // it is kMaxInventoryTabs + 1; from 4 to 6 it is 13; from 7 on it is 18, matching
                // what the save writes today.
                if ((int)fileVersion < (int)DungeonmansGazetteerVersions.GazetteerVersion_4 )
                {
                    //Hack: Due to a coding error, this would overwrite data erroneously.
                    for (int i = 0; i <= kMaxInventoryTabs; i++)
                    {
                        int iUnlocks = r.ReadElementContentAsInt();
                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)i, iUnlocks);
                    }
                }
                else if ( (int)fileVersion < (int)DungeonmansGazetteerVersions.GazetteerVersion_7)
                {
                    //without amulets and bracelets
					for (int i = 0; i < 13; i++)
					{
						int iUnlocks = r.ReadElementContentAsInt();
						dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)i, iUnlocks);
					}
                }
                else //version 7 and on
                {
                    for (int i = 0; i < 18; i++)
                    {
                        int iUnlocks = r.ReadElementContentAsInt();
                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)i, iUnlocks);
                    }
                }

                dmGazetteer.academyProgress.iUnspentProofsOfStremf = r.ReadElementContentAsInt();

                // Whatever LoadUniqueAcademyTreasuresList consumes must match what
                // WriteUniqueAcademyTreasureLists emits at the same point in the save.
                dmGazetteer.LoadUniqueAcademyTreasuresList(r);

                dmGazetteer.bNecromansyUnlocked = r.ReadElementContentAsBoolean();

                dmGazetteer.bStellarAnvilRevealed = r.ReadElementContentAsBoolean();

                dmGazetteer.bStarshardDiscovered = r.ReadElementContentAsBoolean();

                // The stellar anvil location reads its own elements through ReadFromXMLFile,
                // mirroring WriteToXMLFile in the save.
                dmGazetteer.stellarAnvilLocation.ReadFromXMLFile( r );


                int itemsInAwardBox = r.ReadElementContentAsInt();
                // The chest is always replaced with a new list, even when the stored count is 0.
                dmGazetteer.itemsInAwardChest = new List<dmItem>();
                for( int i = 0; i < itemsInAwardBox; i++ )
                {
                    string name = r.ReadElementContentAsString();

                    // Each item is first spawned from its saved archetype name and then reads its
                    // own saved fields, mirroring the name-then-data order of the save.
                    dmItem awardItem = SpawnItemFromArchetype(name);
                    awardItem.ReadFromSaveGame(r, this);

                    dmGazetteer.itemsInAwardChest.Add(awardItem);
                }

                int knowledges = r.ReadElementContentAsInt();
                // Entries 0 to count-1 of the existing academyMonsterKnowledge array are filled in
                // place. Each entry is also tagged with the MonsterKnowledgeEnum value equal to
                // its index.
                for( int i = 0; i < knowledges; i++ )
                {
                    dmGazetteer.academyMonsterKnowledge[i].ReadFromSaveGame( r, this );
                    dmGazetteer.academyMonsterKnowledge[i].myEnum = (MonsterKnowledgeEnum)i;
                }

                dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn = r.ReadElementContentAsBoolean();

                if( (int)fileVersion >= (int)DungeonmansGazetteerVersions.GazetteerVersion_3 )//Versioning was introduced at version 2 but the version wasn't updated. It'll work either way, this just avoids an error on load.
                {
                    dmArmory.LoadArmory( r );
                }

                // The two unlock flags were added in version 4. Older files simply end their
                // sequence before these elements.
                if ((int)fileVersion >= (int)DungeonmansGazetteerVersions.GazetteerVersion_4)
                {
                    dmGazetteer.bBannermansUnlocked = r.ReadElementContentAsBoolean();
                    dmGazetteer.bSouthernGentlemansUnlocked = r.ReadElementContentAsBoolean();
                }

                if ((int)fileVersion >= (int)DungeonmansGazetteerVersions.GazetteerVersion_7)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // Museum counts exist from version 7 onward and are read positionally into
                        // slots 0 to 4.
                        dmGazetteer.museumIdentifiedItemsCount[i] = r.ReadElementContentAsInt();
                    }
                }

                if ((int)fileVersion >= (int)DungeonmansGazetteerVersions.GazetteerVersion_10)
                {
                    dmGazetteer.bGrimdarkDarkmansUnlocked = r.ReadElementContentAsBoolean();
                }

                // The towns' quests were first written in version 12. A quest given out and not yet turned in is the
                // hero's again.
                if ((int)fileVersion >= (int)DungeonmansGazetteerVersions.V_12_QUESTS)
                {
                    int iNumQuests = r.ReadElementContentAsInt();
                    for (int i = 0; i < iNumQuests; i++)
                    {
                        dmQuest q = new dmQuest();
                        q.ReadFromSaveGame(r, this);
                        dmGazetteer.questList.Add(q);
                        // For example, a quest whose giver state is QGS_ReadyToGiveQuest was never
                        // handed out, so it is skipped. A handed-out quest with bQuestCompleted
                        // false goes back to the hero through HeroAcceptQuest.
                        if (q.giverState != QuestGiverState.QGS_ReadyToGiveQuest && !q.bQuestCompleted)
                        {
                            dmGazetteer.HeroAcceptQuest(q);
                        }
                    }
                }

                // This consumes the root's end tag. Any extra or missing element before this point
                // makes the positional reads above fall out of step.
                r.ReadEndElement();
                r.Close();

                fs.Close();
            }
            else
            {
                // A missing gazetteer file gives false; this method does not create one.
                return false;
            }

            return true;
        }

        private static void AddTextToStream(FileStream fs, string value)
        {
            // Passing true to UTF8Encoding affects only GetPreamble; GetBytes never adds a
            // byte-order mark, so only the string's own bytes are written, at the stream's current
            // position.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        public void SaveNewWorldMap(String saveName)
        {
            // When a new overworld is built in game, the current level is stashed here and
            // restored at the end. Otherwise theCurrentLevel is left pointing at theWorld after
            // the call.
            wgWorldData tempCurrentLevel = null;
            if (bBuildingNewOverworldInGame == true)
            {
                tempCurrentLevel = theCurrentLevel;
            }

            theCurrentLevel = theWorld;

            //This will go in a subdirectory named after the world the player is playing.
            String path = dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds";

            if(!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            // The save name is lower-cased for the folder, so for example "Greymoor" saves to
            // worlds\greymoor\overworld.map.
            string pathString = (path + "\\" + saveName).ToLowerInvariant();

            if( !System.IO.Directory.Exists( pathString ) )
            {
                System.IO.Directory.CreateDirectory( pathString );
            }

            pathString = pathString + "\\overworld.map";
            pathString = pathString.ToLowerInvariant();

            // The save name is stamped into the level as overworldName before the level is
            // written, so it is stored in the file.
            theCurrentLevel.overworldName = saveName; //To handle saving multiple overworlds, like so....
            FileStream fileStream = new FileStream(pathString, FileMode.Create);
            BinaryWriter binWriter = new BinaryWriter(fileStream);

            // The binary layout is the world version as an int, then the type-name length, the
            // type-name characters, and finally the level's own data. LoadAreaMap reads these
            // parts in the same order.
            binWriter.Write( (int)WorldVersion );

            //Store the archetype name of the subclass of wgWorldData so it can be created again later when the game is loaded
            char[] cArr = theCurrentLevel.GetWorldArchetype().ToCharArray();
            // The character count is written first because BinaryReader.ReadChars needs to know
            // how many characters to read back.
            binWriter.Write(cArr.Length);
            binWriter.Write(cArr);

            theCurrentLevel.WriteToBinaryFile(ref binWriter);
            
            binWriter.Close();
            fileStream.Close();

            if (bBuildingNewOverworldInGame == true)
            {
                theCurrentLevel = tempCurrentLevel;
            }
        }

        public void SaveCurrentMap()
        {
            // This runs before the level is serialized, so anything it removes from the game is
            // not written to the map file.
            RemoveAllExpiredActorsFromGame();

            String path4 = null; //to handle sub_worlds
            // The overworld and towns are saved in the world folder, shared between heroes. Every
            // other level goes into the current player's own subfolder.
            if ( theCurrentLevel == theWorld || theCurrentLevel is dmTown ) //we have to handle dmTown especially as dmTown is a child of subworld for kicks and grins
            {
                path4 = dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds\\" + strActiveWorldName + "\\" + theCurrentLevel.saveName + ".map";
            }
            else
            {
                path4 = dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds\\" + strActiveWorldName + "\\" + strPlayerName + "\\" + theCurrentLevel.saveName + ".map";
            }
            path4 = path4.ToLowerInvariant();

            AddStringToConsole( "Ɲ ͯ Ģ " + path4 );

            // Only the world folder is created here. For levels that use the player subfolder,
            // that folder must already exist, or the FileStream constructor throws.
            if( !System.IO.Directory.Exists( dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds\\" + strActiveWorldName.ToLowerInvariant() ) )
            {
                System.IO.Directory.CreateDirectory( dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds\\" + strActiveWorldName.ToLowerInvariant() );
            }

            FileStream fileStream = new FileStream(path4, FileMode.Create);
            BinaryWriter binWriter = new BinaryWriter(fileStream);

            // The header here has the same version, name length and name layout as
            // SaveNewWorldMap, so LoadAreaMap can read files from either writer.
            binWriter.Write( (int)WorldVersion );
            //Store the archetype name of the subclass of wgWorldData so it can be created again later when the game is loaded
            char[] cArr = theCurrentLevel.GetWorldArchetype().ToCharArray();
            binWriter.Write( cArr.Length );
            binWriter.Write( cArr );


            theCurrentLevel.WriteToBinaryFile(ref binWriter);
            

            binWriter.Close();
            fileStream.Close();
        }

        private void LoadNewGameAcademy()
        {
            // The academy is never read from disk. A new dmAcademy is generated from a fresh
            // random seed each time it is entered.
            theCurrentLevel = new dmAcademy();
            theCurrentLevel.GenerateWorld( rand.Next(), this, "Dungeonmans Academy", 0, "academy_data", 0 );
        }


        private bool LoadMapAndActors(String _mapName)
        {
            // The map is loaded before the actors because LoadActorsByMapName places each actor
            // into theCurrentLevel. A failure at either step returns false, with whatever was
            // already loaded left in place.
            if (!LoadAreaMap(_mapName))
            {
                return false;
            }
            if (!LoadActorsByMapName(_mapName))
            {
                return false;
            }

            
            // The hero is loaded after the level's actors, and this is where dungeonMans is
            // assigned. PostLoadMapCleanup then runs with the map, actors and hero all present.
            dungeonMans = LoadDungeonmansActor();

            theCurrentLevel.PostLoadMapCleanup(this);

            return true;
        }

        private bool LoadAreaMap(String _mapName)
        {
            // The academy name bypasses the file system entirely and always counts as a successful
            // load.
            if (_mapName.ToLowerInvariant() == "dungeonmans_academy")
            {
                LoadNewGameAcademy();
                return true;
            }

            // Spaces become underscores before the lookup, so "Old Keep" is searched for as
            // old_keep.map. The unsanitized name is still what gets stored as saveName.
            string sanitizedMapName = _mapName.Replace(' ', '_');

            //first load the overworld
            string fileName = null;
            fileName = dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strActiveWorldName + "\\" + sanitizedMapName + ".map";
            fileName = fileName.ToLowerInvariant();

            // The shared world folder is searched first and the player's subfolder second. This
            // mirrors where SaveCurrentMap puts overworld or town files versus other levels.
            if (System.IO.File.Exists(fileName) == false)
            {
                fileName = dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strActiveWorldName + "\\" + strPlayerName + "\\" + sanitizedMapName + ".map";
                fileName = fileName.ToLowerInvariant();
                if (System.IO.File.Exists(fileName) == false)
                {
                    return false;
                }
            }
            

            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader binReader = new BinaryReader(fileStream);

            // The world version is kept in a global so ReadFromBinaryFile and anything it calls
            // can branch on the file's format.
            Global_WorldVersionInSaveFile = (DungeonmansWorldVersions)binReader.ReadInt32();

            int iNameLen = binReader.ReadInt32();
            char[] cTypeName = binReader.ReadChars(iNameLen);
            string typeName = new string(cTypeName);

            wgWorldData loadWorld = null;
            // The stored type name is prefixed with "DungeonMans.", so it must name a wgWorldData
            // subclass in that namespace without its own namespace prefix.
            loadWorld = (wgWorldData)Activator.CreateInstance( null, "DungeonMans." + typeName).Unwrap();

            loadWorld.ReadFromBinaryFile( ref binReader, this, Global_WorldVersionInSaveFile );
            binReader.Close();
            fileStream.Close();

            theCurrentLevel = loadWorld;
            theCurrentLevel.saveName = _mapName;
            // GenerateRenderTiles runs only after the level data is fully read, since the render
            // tiles are built from it.
            theCurrentLevel.GenerateRenderTiles();

            // Loading any dmOverworldArea also replaces theWorld, which is what SaveCurrentMap
            // compares against to choose the shared folder.
            if( theCurrentLevel is dmOverworldArea )
            {
                theWorld = theCurrentLevel;
            }

            return true;
        }

        private bool LoadActorsByMapName(String mapName)
        {
            // The academy and non-unique outdoor encounters report success without reading any
            // actor file.
            if (mapName.ToLowerInvariant() == "dungeonmans_academy")
            {
                return true;
            }

            if( oe_LaunchNonUniqueOutdoorEncounter )
            {
                return true;
            }

            string sanitizedMapName = mapName.Replace(' ', '_');

            // Actor files are looked up only in the world folder, never in the player subfolder,
            // for example worlds\greymoor\old_keep_actors.xml.
            string pathString = dmUtilities.GetSaveDirectory( iSaveSlot ) + "worlds\\" + strActiveWorldName + "\\";

            pathString = pathString + sanitizedMapName + "_actors.xml";
            pathString = pathString.ToLowerInvariant();

            // A missing actor file is treated as a level with no saved actors, not as a failure.
            if (System.IO.File.Exists(pathString) == false)
            {
                AddStringToConsole("No actors file called " + pathString);
                return true;
            }

            FileStream fileStream = new FileStream(pathString, FileMode.Open);
            XmlReader r = XmlReader.Create( fileStream );

            r.ReadStartElement("dungeonmans_save");

            Global_ActorVersionInSaveFile = (DungeonmansActorVersions)r.ReadElementContentAsInt();

            // A node type of None after the version means the reader reached the end of the input,
            // so there are no actors to read.
            if (r.NodeType == XmlNodeType.None)
            {
                AddStringToConsole( "No actors in file " + pathString );
                AddStringToLog( "No actors in file " + pathString );

                //well that was easy
                r.Close();
                fileStream.Close();
                return true;
            }

            // Each actor is stored as an id element, an archetype-name element and then its own
            // data followed by a closing tag. The loop stops at the root's end tag.
            while (r.NodeType != XmlNodeType.EndElement)
            {
                int iNodeId = int.Parse( r.ReadElementString() );
                string nodeName = r.ReadElementString();

                // The saved id is passed to SpawnActorFromArchetype together with the archetype
                // name.
                dmActor dma = SpawnActorFromArchetype(nodeName, iNodeId);

                if (dma != null)
                {
                    dma.ReadFromSaveGame(r, this);

                    // The actor is added at the location it read from the file, so
                    // ReadFromSaveGame must have set Location first.
                    theCurrentLevel.AddObjectToTile( dma, dma.Location.X, dma.Location.Y );
                    r.ReadEndElement();
                }
                else
                {
                    //we'll have to try to move on when the modding engine starts checking all actor archetypes
                    while (r.IsStartElement())
                    {
                        r.Skip();
                    }
                    r.ReadEndElement();
                }
            }

            r.Close();

            fileStream.Close();

            //I hate to skip this stuff by default, but postload often relies on the other objects to exist, and the sad fact is they can't postload until they've all been created
            bDuringUpdate = true;
            foreach (dmActor a in allActors)
            {
                a.PostLoadCleanup(this);
            }
            bDuringUpdate = false;

            return true;
        }

        public dmHero LoadDungeonmansActor()
        {
            // This overload uses the current player and world names and always does a full load
            // rather than a data-only one.
            return LoadDungeonmansActor(strPlayerName, strActiveWorldName, false);
        }

        public dmHero LoadDungeonmansActor(String strHeroName, String strWorldName)
        {
            return LoadDungeonmansActor(strHeroName, strWorldName, false);
        }

        public dmHero LoadDungeonmansActor(String strHeroName, String strWorldName, bool bLoadDataOnly)
        {
            // In a full load an existing hero is returned unchanged and nothing is read from disk.
            // A data-only load always reads the file.
            if( dungeonMans != null && !bLoadDataOnly )
            {
                AddStringToConsole("Called LoadDungeonmans when dungeonmans!=null!");
                return dungeonMans;
            }

            // The hero file must exist at worlds\<world>\<hero>\<hero>_hero.xml, lower-cased.
            // There is no existence check, so a missing file makes the FileStream constructor
            // throw.
            string pathString = (dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strWorldName + "\\" + strHeroName + "\\" + strHeroName + "_hero.xml").ToLowerInvariant();

            FileStream fileStream = new FileStream(pathString, FileMode.Open);
            XmlReader r = XmlReader.Create(fileStream);

            r.ReadStartElement("dungeonmans_player_save");

            Global_ActorVersionInSaveFile = (DungeonmansActorVersions)r.ReadElementContentAsInt();

            dmHero hero = null;

            // A data-only load fills a spawned hero through LoadHeroWithSavedData but never adds
            // it to allActors or allObjects, so it stays outside the running game.
            if( bLoadDataOnly )
            {
                hero = SpawnDungeonmans();
                hero.LoadHeroWithSavedData( r, this );
            }
            else
            {
                hero = SpawnDungeonmans();
                hero.PostCreateCleanup();

                // In a full load the hero joins allActors and allObjects before reading its save,
                // and PostLoadCleanup runs under bDuringUpdate, as it does for level actors. The
                // caller assigns the result to dungeonMans.
                allActors.Add(hero);
                allObjects.Add(hero);
                hero.ReadFromSaveGame(r, this);
                bDuringUpdate = true;
                hero.PostLoadCleanup(this);
                bDuringUpdate = false;
            }

            r.Close();

            fileStream.Close();


            return hero;

        }

        public void HandleRetiredHero()
        {
            RecordOfPlayerCharacter c = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName);

            // A retired hero keeps bIsAlive untouched, while bRetired, the final level and the
            // class name are recorded.
            c.iFinalLevel = dungeonMans.iLevel;
            c.strClassName = dungeonMans.strFriendlyClassName;
            c.bRetired = true;

            dmGazetteer.ConvertMuseumResearchToItems();

            // The gazetteer, holding the updated record and museum items, is saved before
            // DeleteHeroData, so the record survives the hero's files being removed.
            SaveGazetteerData();
            DeleteHeroData();


            GoPhoneHome();
            gamePhase = GameTurnPhase.PauseGamePhase;
            StartSongAndDance(SongAndDanceType.player_died);
        }

        public void HandleDeadHero(dmActor killer)
        {
            // Both flags are set before any bookkeeping, so the game waits for Enter or Space and
            // delays updating while the death is recorded.
            bWaitingForPlayerToPressEnterOrSpace = true;
            

            bDelayingUpdate = true;
            

            AddStringToLog("^1" + dungeonMans.Name + "ׅ ľ ੯ ੯ ");
            RecordOfPlayerCharacter c = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName);
            c.bIsAlive = false;

            // The death location is taken from theCurrentLevel's description before
            // theCurrentLevel.HandleDeadHero runs further down.
            c.strDeathLocation = theCurrentLevel.GetDescriptionString();

            c.iFinalLevel = dungeonMans.iLevel;
            c.strClassName = dungeonMans.strFriendlyClassName;

            // Only dmAcademyItem entries in the inventory are recorded, by archetype name.
            foreach( dmItem i in dungeonMans.GetInventoryList() )
            {
                if( i is dmAcademyItem )
                {
                    c.strAcademyItemArcs.Add( i.ArchetypeName );
                }
            }

            // The recorded weapon is the right hand if filled, otherwise the left hand, otherwise
            // the ranged slot. If all three are empty, strWeaponArchOnDeath is left as it was.
            dmItem i2 = dungeonMans.GetItemForSlot( ESlot.ES_RightHand );
            if( i2 == null )
            {
                i2 = dungeonMans.GetItemForSlot( ESlot.ES_LeftHand );
                if (i2 == null)
                {
                    i2 = dungeonMans.GetItemForSlot(ESlot.ES_Ranged);
                }
            }
            if (i2 != null)
            {
                c.strWeaponArchOnDeath = i2.ArchetypeName;
            }

            // The recorded armor is the chest slot if filled, otherwise the shoulders.
            dmItem i3 = dungeonMans.GetItemForSlot( ESlot.ES_Chest );
            if( i3 == null )
            {
                i3 = dungeonMans.GetItemForSlot( ESlot.ES_Shoulders );
            }

            if( i3 != null )
            {
                c.strArmorArcOnDeath = i3.ArchetypeName;
            }

            c.strBestMasteryArc = dungeonMans.GetBestMastery();
            theCurrentLevel.HandleDeadHero( dungeonMans, killer );

            c.strEnemyRival = null;

            //Let's find out if this is a boss killing us, for purposes of Academy unlocks.
            if( theCurrentLevel != null && theCurrentLevel != theWorld )
            {
                c.strEnemyRival = theCurrentLevel.GetTrueBossName();
            }

            // The killer's name is used only when no boss name was found. With no killer and no
            // boss the rival is "Misadventure".
            if( killer != null )
            {
                if( c.strEnemyRival == null )
                {
                    c.strEnemyRival = killer.Name;
                }
            }
            else if( c.strEnemyRival == null )
            {
                c.strEnemyRival = "Misadventure";
            }

            // A hero whose level is at least kMaxInventoryTabs is marked as a teacher.
            if( dungeonMans.iLevel >= kMaxInventoryTabs )
            {
                c.bIsTeacher = true;
            }

            // The death count is incremented before the gazetteer is saved, so the new count is
            // written in the same save.
            dmGazetteer.numberOfHeroDeaths++;

            dmGazetteer.ReduceProsperityForDeadHero();
            dmGazetteer.ConvertMuseumResearchToItems();

            // As with retirement, the gazetteer is saved before DeleteHeroData removes the hero's
            // own files.
            SaveGazetteerData();
            DeleteHeroData();

            GoPhoneHome();
            gamePhase = GameTurnPhase.PauseGamePhase;
            StartSongAndDance(SongAndDanceType.player_died);
        }

        public void SendIdentifyMessage( dmUnidentifiedItemDescriptor d )
        {
            // One line goes to the log and one to the console, each including the unidentified
            // name and the archetype it was assigned.
            AddStringToLog(strPlayerName + "ɡ ں ľ " + d.strUnidName + "Ծ Ċ ġ ^3" + d.assignedArc + "^7!");
            AddStringToConsole( "Ϗ ࢡ ঝ ; " + d.strUnidName + " as " + d.assignedArc );
        }

        public string GetDungeonTypeForLocation( WorldTile checkTile, int iThreat )
        {
            // Any terrain other than plains or forest keeps this default.
            string strDungeonType = "standard_dungeon_a"; //default.

            // The roll happens on every call, even for terrain types that never use it.
            int iRoll = dmUtilities.RollDice( "1d100" );

            TerrainType ttTile = checkTile.iTerrain;
            switch( ttTile )
            {
                case TerrainType.TT_PLAINS:
                {
                    // On plains, a roll below 50 gives standard_dungeon_a and anything from 50
                    // upward gives standard_dungeon_c.
                    if( iRoll < 50 )
                    {
                        strDungeonType = "standard_dungeon_a";
                    }
                    else 
                    {
                        strDungeonType = "standard_dungeon_c";
                    }
                    break;
                }
                case TerrainType.TT_FOREST:
                {
                    // In forest at threat 7 or more, a roll of 50 or less gives the temple. For
                    // example, threat 8 with roll 50 gives the temple, while threat 5 with roll 50
                    // falls through to standard_dungeon_c.
                    if( iThreat >= 7 && iRoll <= 50 )
                    {
                        strDungeonType = "temple_dungeon_data";
                    }
                    else if( iRoll < 50 )
                    {
                        strDungeonType = "standard_dungeon_a";
                    }
                    else
                    {
                        strDungeonType = "standard_dungeon_c";
                    }
                    break;
                }
            }

            // The counter is incremented on every call, whichever dungeon type is chosen.
            ++iDebugWorldCount;

            return strDungeonType;
        }

        public bool DoesInventoryPanelHaveFocus() 
        {
            return bInventoryPanelHasFocus;
        }

        public bool DoesPaperDollHaveFocus()
        {
            return bPaperDollHasFocus;
        }

        public void SetFocusToInventoryPanel()
        {
            // Each setter sets one focus flag and clears the other, so the two panels never hold
            // focus together.
            bInventoryPanelHasFocus = true;
            bPaperDollHasFocus = false;
        }

        public void SetFocusToPaperDoll()
        {
            bInventoryPanelHasFocus = false;
            bPaperDollHasFocus = true;
        }

        public void StopGameLogicUpdatingThisTick()
        {
            // Clears bUpdateWorldThisTick; nothing in this method sets it back.
            bUpdateWorldThisTick = false;
        }


        private dmActor ConsoleDebugSpawnActor(String strArc)
        {
            // The archetype name is lower-cased before spawning, so console input is matched
            // regardless of case.
            dmActor actorSpawned = SpawnActorFromArchetype( strArc.ToLowerInvariant() );

            if( actorSpawned == null )
            {
                // On an unknown archetype a console message is written and null is returned.
                // Callers must handle that null.
                AddStringToConsole("No actor archetype called '" + strArc );
            }
            else
            {
                // The spawned actor takes the hero's exact location and is added to the same tile
                // of the current level.
                actorSpawned.Location = dungeonMans.Location;
                theCurrentLevel.AddObjectToTile(actorSpawned, actorSpawned.Location.X, actorSpawned.Location.Y);
            }

            return actorSpawned;
        }

        private void ShowConsoleCommandHelp()
        {
            // This only prints help text and runs no commands.
            AddStringToConsole("Console Command List: Please keep this updated! --------------------------------- ");
            AddStringToConsole("addperk [perkname] | Grants [perk] to the player.");
            AddStringToConsole("awardxp [value] | Gives [value] xp to the player.");
            AddStringToConsole("drawcreatureap | Toggles display of AP on each creature.");
            AddStringToConsole("giveall  | give one of every item (!) to the player.");
            AddStringToConsole("givecoin [value] | Gives [value] copper to the player.");
            AddStringToConsole("giveitem [item archetype] | gives one of that item to the player.");
            AddStringToConsole("hermithouse | Spawns a hermit's hut ");
            AddStringToConsole("loots (floornum==1) (rolls==1) : Rolls (rolls) times on the loot table 'treasure_table_(floornum)' and generates the non-coin treasure.");
            AddStringToConsole("outdoorencounter | Spawns an overworld encounter ");
            AddStringToConsole("rolltable [tablename] | Rolls on that table and prints result.");
            AddStringToConsole("showspriteborders | Toggles display of a light blue border around each sprite.");
            AddStringToConsole("showtabtargetnumber | Toggles display of each actor's tab target number.");
            AddStringToConsole("showtileroomdepth | Toggles display of each tile's room depth: number of rooms from the entrance.");
            AddStringToConsole("showtileroomid | Toggles display of each tile's room ID.");
            AddStringToConsole("showtilewilderness | Toggles display of each tile's wilderness rank.");
            AddStringToConsole("spawnmonster [archetype] | Spawns a monster on top of the player.");
            AddStringToConsole("statuseffect [effect] : Applies that status effect to the player.");
            AddStringToConsole("takedamage [value] | Damages the player for [value] health.");
            AddStringToConsole("undying | Toggles the player's ability to die.");
            AddStringToConsole("wargod | Hero does tremendous damage and never misses, will almost certainly 1-shot all monsters");
            AddStringToConsole("warp_stairsdown | Teleports player to the current level's down stairway.");
            AddStringToConsole("--------------------------------------------------------------------------------------");
        }
    }
}
