/*
 * Starts up the game, loads content and sets up play. Initialize reads settings.ini key/value
 * pairs into options and audio volumes, and relies on the XNA base Initialize to run LoadContent,
 * which loads textures and archetype data. BeginGameplay resets the shared object lists, loads
 * gazetteer data, and then either builds a new hero in the academy or restores a save, before
 * PostThreadFinishGameSetup places the camera and works out visibility. Settings go back to disk
 * through WriteSettingsToDisk, or through the defaults in WriteClearSettingsToDisk when the file
 * is absent or fails to parse. Actors and particles join the shared lists through
 * AddActorToGameLists, which holds additions back while bDuringUpdate is set. CleanUpTreeSprites
 * picks a sprite offset for a tree from which of its eight neighbours hold the same archetype.
 */
namespace DungeonMans {
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Builds an 8-bit mask of the neighbouring tiles that hold a live actor with the same
        /// ArchetypeName as tree, then shifts tree.sprite's xLoc and yLoc by multiples of 64
        /// according to that mask. The branches are tested in order and the first match wins, so an
        /// exact value listed early shadows any broader bit test below it. A mask that matches no
        /// branch leaves the sprite unchanged.
        /// </summary>
        public void CleanUpTreeSprites(ref dmActor tree, ref wgWorldData refWorld)
        {
            int neighbors = 0;
            LocValue locValue;
            WorldTile tile;
            // The bit index is the loop counter cast to CompassDirection, so bit 0 belongs to
            // direction 0 and bit 7 to direction 7.
            for (int index = 0; index < 8; ++index)
            {
                Microsoft.Xna.Framework.Vector2 directionFromCompassDirection = dmUtilities.GetVectorFromCompassDirection((CompassDirection)index);
                locValue = tree.Location;
                int x = locValue.X + (int)directionFromCompassDirection.X;
                locValue = tree.Location;
                int y = locValue.Y + (int)directionFromCompassDirection.Y;
                // A null tile leaves that direction's bit clear, so neighbours off the map count
                // as empty.
                tile = refWorld.GetTile(x, y);
                if (tile != null)
                {
                    foreach (dmActor containedObject in tile.ContainedObjects())
                    {
                        // Actors flagged bRemove are ignored. The break stops at the first match,
                        // so a tile holding several matching actors still sets its bit once.
                        if (!containedObject.bRemove && containedObject.ArchetypeName == tree.ArchetypeName)
                        {
                            // Math.Pow(2, index) equals 1 << index, so a match in direction 3 ORs
                            // in 8.
                            neighbors |= (int)System.Math.Pow(2.0, (double)index);
                            break;
                        }
                    }
                }
            }
            // Worked example: 241 is 1+16+32+64+128, meaning bits 0 and 4 to 7 are set and bits 1
            // to 3 are clear. These four values differ only in bits 1 and 3.
            if (neighbors == 241 || neighbors == 243 || neighbors == 249 || neighbors == 251)
            {
                tree.sprite.yLoc -= 64;
                tree.sprite.xLoc += 64;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 128) != 0 && (neighbors & 64) != 0 && (neighbors & 16) == 0 && (neighbors & 4) == 0)
            {
                tree.sprite.xLoc += 64;
            }
            else if (neighbors == 31 || neighbors == 63 || neighbors == 159 || neighbors == 191)
            {
                tree.sprite.yLoc -= 64;
                tree.sprite.xLoc += 128;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 2) != 0 && (neighbors & 4) != 0 && (neighbors & 16) == 0 && (neighbors & 64) == 0)
            {
                tree.sprite.xLoc += 128;
            }
            else if (neighbors == 223)
            {
                tree.sprite.yLoc -= 64;
                tree.sprite.xLoc += 192;
            }
            else if (neighbors == 247)
            {
                tree.sprite.yLoc -= 64;
                tree.sprite.xLoc += 256;
            }
            else if (neighbors == 127)
            {
                tree.sprite.yLoc += 64;
                tree.sprite.xLoc += 192;
            }
            else if (neighbors == 253)
            {
                tree.sprite.yLoc += 64;
                tree.sprite.xLoc += 256;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) != 0 && (neighbors & 8) != 0 && (neighbors & 16) != 0 && (neighbors & 32) != 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 192;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) == 0 && (neighbors & 16) != 0 && (neighbors & 32) != 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 256;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 8) == 0 && (neighbors & 4) != 0 && (neighbors & 16) != 0 && (neighbors & 32) != 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 320;
                tree.sprite.yLoc -= 64;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 64) == 0 && (neighbors & 4) != 0 && (neighbors & 8) != 0 && (neighbors & 16) != 0)
            {
                tree.sprite.xLoc += 320;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 32) == 0 && (neighbors & 4) != 0 && (neighbors & 8) != 0 && (neighbors & 16) != 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 384;
                tree.sprite.yLoc -= 64;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 8) == 0 && (neighbors & 32) == 0 && (neighbors & 4) != 0 && (neighbors & 16) != 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 384;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 128) == 0 && (neighbors & 32) == 0 && (neighbors & 4) == 0 && (neighbors & 16) != 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 448;
                tree.sprite.yLoc -= 64;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 4) != 0 && (neighbors & 64) != 0 && (neighbors & 16) == 0 && (neighbors & 2) == 0 && (neighbors & 128) == 0)
            {
                tree.sprite.xLoc += 448;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 4) != 0 && (neighbors & 16) != 0 && (neighbors & 2) == 0 && (neighbors & 8) == 0 && (neighbors & 64) == 0)
            {
                tree.sprite.xLoc += 512;
                tree.sprite.yLoc -= 64;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) != 0 && (neighbors & 16) == 0 && (neighbors & 64) == 0)
            {
                tree.sprite.yLoc += 64;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) != 0 && (neighbors & 16) == 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 64;
                tree.sprite.yLoc += 64;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) == 0 && (neighbors & 16) == 0 && (neighbors & 64) != 0)
            {
                tree.sprite.xLoc += 128;
                tree.sprite.yLoc += 64;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) == 0 && (neighbors & 16) != 0 && (neighbors & 64) == 0)
            {
                tree.sprite.xLoc += 512;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 4) == 0 && (neighbors & 16) != 0 && (neighbors & 64) == 0)
            {
                tree.sprite.xLoc += 512;
                tree.sprite.yLoc += 64;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 4) == 0 && (neighbors & 16) == 0 && (neighbors & 64) == 0)
            {
                tree.sprite.xLoc += 512;
                tree.sprite.yLoc += 128;
            }
            else if (neighbors == 221)
            {
                tree.sprite.xLoc += 64;
                tree.sprite.yLoc += 128;
            }
            else if (neighbors == 119)
            {
                tree.sprite.xLoc += 128;
                tree.sprite.yLoc += 128;
            }
            else if (neighbors == 215)
            {
                tree.sprite.xLoc += 192;
                tree.sprite.yLoc += 128;
            }
            else if (neighbors == 245)
            {
                tree.sprite.xLoc += 384;
                tree.sprite.yLoc += 128;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 4) != 0 && (neighbors & 16) != 0 && (neighbors & 64) != 0 && (neighbors & 2) == 0 && (neighbors & 8) == 0 && (neighbors & 32) == 0 && (neighbors & 128) == 0)
            {
                tree.sprite.xLoc += 256;
                tree.sprite.yLoc += 128;
            }
            else if ((neighbors & 1) != 0 && (neighbors & 128) == 0 && (neighbors & 64) != 0 && (neighbors & 16) == 0 && (neighbors & 4) == 0)
            {
                tree.sprite.xLoc += 320;
                tree.sprite.yLoc += 64;
            }
            else if (neighbors == 125)
            {
                tree.sprite.xLoc += 320;
                tree.sprite.yLoc += 128;
            }
            else if (neighbors == 87)
            {
                tree.sprite.xLoc += 576;
                tree.sprite.yLoc -= 64;
            }
            else if (neighbors == 93)
            {
                tree.sprite.xLoc += 576;
            }
            else if (neighbors == 117)
            {
                tree.sprite.xLoc += 576;
                tree.sprite.yLoc += 64;
            }
            else if (neighbors == 213)
            {
                tree.sprite.xLoc += 576;
                tree.sprite.yLoc += 128;
            }
            else if ((neighbors & 1) == 0 && (neighbors & 4) == 0 && (neighbors & 16) == 0 && (neighbors & 64) == 0)
            {
                tree.sprite.yLoc += 128;
            }
            else if (neighbors == 255)
            {
                tree.sprite.yLoc -= 64;
            }
        }

        protected override void Initialize()
        {
            rand = new System.Random();
            parser = new dvDefParser();
            entityDefs = new System.Collections.Generic.Dictionary<string, dvDefInfo>();
            defCompiler = new dvDefCompiler();
            bGameNotLoadedYet = true;
            bShowMainMenu = true;
            mainMenu = new dmMainMenuInterface();
            strActiveWorldName = "";
            // bAllowPhoneHome is true only when phr.dmf holds exactly "yes". Any other content, a
            // trailing newline included, leaves it false.
            bAllowPhoneHome = false;
            if (System.IO.File.Exists("phr.dmf"))
            {
                System.IO.StreamReader streamReader = new System.IO.StreamReader("phr.dmf");
                string str = streamReader.ReadToEnd();
                if (str == "yes")
                    bAllowPhoneHome = true;
                streamReader.Close();
            }
            // Audio is set up before the settings loop below, which calls the dmAudio volume
            // setters.
            dmAudio.Initialize();
            if (System.IO.File.Exists("Content/README.txt"))
            {
                System.IO.StreamReader streamReader = new System.IO.StreamReader("Content/README.txt");
                readMeFile = streamReader.ReadToEnd();
                // Drops carriage returns, then puts a space after each newline, so "a\r\nb"
                // becomes "a\n b".
                readMeFile = readMeFile.Replace("\r", "");
                readMeFile = readMeFile.Replace("\n", "\n ");
                streamReader.Close();
            }
            // The base directory must exist before settings.ini or the save folders are read or
            // written under it.
            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory()))
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory());
            // Stays false when settings.ini is missing, in which case the defaults are written
            // instead.
            bool bOutdatedSettings = false;
            string path = dmUtilities.GetBaseDirectory() + "settings.ini";
            if (System.IO.File.Exists(path))
            {
                System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open);
                System.IO.StreamReader streamReader = new System.IO.StreamReader((System.IO.Stream)fileStream);
                // Splitting on both "=" and newlines flattens "key=value" lines into alternating
                // key and value tokens. For example "music=80\nsfx=100" becomes
                // ["music","80","sfx","100"].
                string[] separator = new string[2]
                {
          "=",
          System.Environment.NewLine
                };
                try
                {
                    // TrimEnd removes trailing whitespace, so the last value is not followed by an
                    // empty token. An odd token count makes strArray[index + 1] throw, and a
                    // repeated key makes Dictionary.Add throw. Either one sends control to the
                    // catch.
                    string[] strArray = streamReader.ReadToEnd().TrimEnd().Split(separator, System.StringSplitOptions.None);
                    System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
                    for (int index = 0; index < strArray.Length; index += 2)
                        dictionary.Add(strArray[index], strArray[index + 1]);
                    // Set to true before the loop, so a file with no version entry counts as
                    // outdated. Only a version that parses to 1 or higher clears it.
                    bOutdatedSettings = true;
                    foreach (System.Collections.Generic.KeyValuePair<string, string> keyValuePair in dictionary)
                    {
                        // Keys are matched case-insensitively, but values are compared exactly as
                        // read. Unknown keys are skipped.
                        switch (keyValuePair.Key.ToLowerInvariant())
                        {
                            case "version":
                                DungeonmansMasterBuildVersion result;
                                // When TryParse fails, result holds the enum default of 0, which
                                // keeps the settings marked outdated.
                                System.Enum.TryParse<DungeonmansMasterBuildVersion>(keyValuePair.Value, out result);
                                if ((int)result >= 1)
                                {
                                    bOutdatedSettings = false;
                                    continue;
                                }
                                continue;
                            case "lastworld":
                                strActiveWorldName = keyValuePair.Value;
                                continue;
                            case "lasthero":
                                strLastPlayedHero = keyValuePair.Value;
                                continue;
                            case "music":
                                dmAudio.SetMusicVolume(dmUtilities.GetIntValue(keyValuePair.Value));
                                continue;
                            case "sfx":
                                dmAudio.SetSFXVolume(dmUtilities.GetIntValue(keyValuePair.Value));
                                continue;
                            case "fullscreen":
                                // Each boolean option is true only for the exact value "1".
                                // Anything else, "true" included, reads as false.
                                option_fullScreen = keyValuePair.Value == "1";
                                continue;
                            case "lockcameratoplayer":
                                option_lockCameraToDmans = keyValuePair.Value == "1";
                                continue;
                            case "showenemyhealth":
                                option_showEnemyHealthBars = keyValuePair.Value == "1";
                                continue;
                            case "hidemouse":
                                option_disableMouse = keyValuePair.Value == "1";
                                continue;
                            case "screenshake":
                                option_screenShake = keyValuePair.Value == "1";
                                continue;
                            case "email":
                                // "none" is the placeholder both writers store when there is no
                                // email, so it is never copied into the menu.
                                if (keyValuePair.Value != "none")
                                    mainMenu.strFeedbackEmail = keyValuePair.Value;
                                continue;
                            default:
                                continue;
                        }
                    }
                }
                catch
                {
                    streamReader.Close();
                    fileStream.Close();
                    WriteClearSettingsToDisk();
                }
                streamReader.Close();
                fileStream.Close();
                // Outdated settings delete every academy, forget the last hero and world, and
                // rewrite the file with the current version, so the next start passes the version
                // check.
                if (bOutdatedSettings)
                {
                    DeleteAllAcademies();
                    strLastPlayedHero = "";
                    strActiveWorldName = "";
                    WriteSettingsToDisk();
                }
            }
            else
                WriteClearSettingsToDisk();
            // base.Initialize runs LoadContent in XNA, so content loads after the settings above.
            // Key bindings come next, and the resize handler is then called directly with null
            // sender and arguments.
            base.Initialize();
            theInput.InitKeybinds();
            Window_ClientSizeChanged(null, null);
        }

        /// <summary>
        /// Replaces settings.ini with fixed defaults stamped with the current MasterBuildVersion,
        /// with no lastworld or lasthero lines. It then sets bNoOverworldsExist and makes sure the
        /// save0, save1 and save2 folders exist.
        /// </summary>
        public void WriteClearSettingsToDisk()
        {
            string path = dmUtilities.GetBaseDirectory() + "settings.ini";
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);
            System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create);
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter((System.IO.Stream)fileStream);
            streamWriter.WriteLine("version=" + MasterBuildVersion.ToString());
            streamWriter.WriteLine("music=80");
            streamWriter.WriteLine("sfx=100");
            streamWriter.WriteLine("lockcameratoplayer=0");
            streamWriter.WriteLine("showenemyhealth=1");
            streamWriter.WriteLine("email=none");
            streamWriter.WriteLine("hidemouse=0");
            streamWriter.WriteLine("screenshake=1");
            streamWriter.WriteLine("fullscreen=0");
            streamWriter.Close();
            fileStream.Close();
            bNoOverworldsExist = true;
            for (int index = 0; index < 3; ++index)
            {
                // The folder path is the base directory followed by "//save" and the index, for
                // example "//save0".
                string path1 = dmUtilities.GetBaseDirectory() + "//save" + index.ToString();
                if (!System.IO.Directory.Exists(path1))
                    System.IO.Directory.CreateDirectory(path1);
            }
        }

        /// <summary>
        /// Rewrites settings.ini from the live state, using the same keys that Initialize reads
        /// back.
        /// </summary>
        public void WriteSettingsToDisk()
        {
            string path = dmUtilities.GetBaseDirectory() + "settings.ini";
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);
            System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create);
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter((System.IO.Stream)fileStream);
            streamWriter.WriteLine("version=" + MasterBuildVersion.ToString());
            // Only a null world name skips the line. An empty name is written as "lastworld=".
            if (strActiveWorldName != null)
                streamWriter.WriteLine("lastworld=" + strActiveWorldName);
            // lasthero is written only while a hero exists and is not dead.
            if (dungeonMans != null && !dungeonMans.bDead)
                streamWriter.WriteLine("lasthero=" + dungeonMans.Name);
            streamWriter.WriteLine("music=" + dmAudio.musicVolume.ToString());
            streamWriter.WriteLine("sfx=" + dmAudio.sfxVolume.ToString());
            streamWriter.WriteLine("lockcameratoplayer=" + (option_lockCameraToDmans ? "1" : "0"));
            streamWriter.WriteLine("showenemyhealth=" + (option_showEnemyHealthBars ? "1" : "0"));
            streamWriter.WriteLine("hidemouse=" + (option_disableMouse ? "1" : "0"));
            streamWriter.WriteLine("fullscreen=" + (option_fullScreen ? "1" : "0"));
            streamWriter.WriteLine("screenshake=" + (option_screenShake ? "1" : "0"));
            // A null or empty email is stored as "none", which Initialize then ignores.
            if (mainMenu.strFeedbackEmail != null && mainMenu.strFeedbackEmail != "")
                streamWriter.WriteLine("email=" + mainMenu.strFeedbackEmail);
            else
                streamWriter.WriteLine("email=none");
            streamWriter.Close();
            fileStream.Close();
        }

        /// <summary>
        /// Overwrites phr.dmf in the working directory with "yes" and sets the flag. Initialize
        /// reads this file back on the next start.
        /// </summary>
        public void AllowPhoneHome()
        {
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter("phr.dmf");
            streamWriter.Write("yes");
            streamWriter.Close();
            bAllowPhoneHome = true;
        }
        /// <summary>
        /// Writes "no" instead. Initialize treats any value other than "yes" as declined.
        /// </summary>
        public void DeclinePhoneHome()
        {
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter("phr.dmf");
            streamWriter.Write("no");
            streamWriter.Close();
            bAllowPhoneHome = false;
        }
        /// <summary>
        /// Reads each file in downloaded_gamedata, relative to the working directory, whose
        /// extension matches ".drb" in any letter case, then calls CrunchData once after all reads.
        /// If the folder is missing, DirectoryInfo.GetFiles throws DirectoryNotFoundException.
        /// </summary>
        public void ReadInAllDRBFiles()
        {
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo("downloaded_gamedata");
            System.Collections.Generic.IEnumerable<System.IO.FileInfo> fileInfos = System.Linq.Enumerable.Where<System.IO.FileInfo>(directoryInfo.GetFiles(), (System.Func<System.IO.FileInfo, bool>)(f => f.Extension.ToLowerInvariant() == ".drb"));
            foreach (System.IO.FileInfo fileInfo in fileInfos)
                dmRecordBook.ReadDRBFile("downloaded_gamedata\\" + fileInfo.Name);
            dmRecordBook.CrunchData();
        }

        /// <summary>
        /// Creates the hero, stores it in dungeonMans and returns that same object. Base stats are
        /// assigned only when selectedStatsFromMenu is not null.
        /// </summary>
        public dmHero SpawnDungeonmans()
        {
            dmHero dmHero = new dmHero();
            dmHero.bDrawAsCharacter = false;
            dmHero.currentPath = new System.Collections.Generic.Stack<LocValue>();
            dmHero.AssignSprite(theRenderer.GetSpriteByName("hero_sprite"));
            dmHero.bBlockTileEntry = true;
            if (selectedStatsFromMenu != null)
                dmHero.AssignBaseStats(selectedStatsFromMenu);
            dungeonMans = dmHero;
            return dmHero;
        }
        /// <summary>
        /// Expects dungeonMans and theCurrentLevel to be set already. Perks and special powers are
        /// loaded before RecalculateStats, so the maxima include them, and only after that are
        /// health, stamina and mana filled to those maxima.
        /// </summary>
        public void PrepareNewDungeonmans()
        {
            dungeonMans.iCurrentFloor = 0;
            dungeonMans.Name = strPlayerName;
            dungeonMans.SetBasePerksFromCharacterClass(this);
            dungeonMans.LoadUpSpecialPowers(this);
            dungeonMans.RecalculateStats();
            dungeonMans.health = dungeonMans.maxHealth;
            dungeonMans.stamina = dungeonMans.maxStamina;
            dungeonMans.mana = dungeonMans.maxMana;
            dungeonMans.iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[1];
            dungeonMans.SetNewAllegiance("allegiance_dungeonmans");
            dungeonMans.BuildStartingInventory(this);
            // The hero starts at the fixed cell (100, 171) and is added to that tile of the
            // current level.
            dungeonMans.Location = new LocValue(100, 171);
            theCurrentLevel.AddObjectToTile((dmObject)dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y);
            dungeonMans.bNeverLeftAcademy = true;
            dungeonMans.bIsInOverworld = false;
            // The camera anchor and the smooth-movement position both start at the hero's cell, so
            // neither has to glide in from elsewhere.
            vCameraAnchor = (Microsoft.Xna.Framework.Vector2)dungeonMans.Location;
            dungeonMans.smoothMovement.vCurrentPosition = (Microsoft.Xna.Framework.Vector2)dungeonMans.Location;
            // Both coordinates of lastOverworldPosition are set from kMaxInventoryTabs.
            lastOverworldPosition = new LocValue(kMaxInventoryTabs, kMaxInventoryTabs);
        }
        /// <summary>
        /// Builds a debug hero directly, skipping the class perks and starting inventory of
        /// PrepareNewDungeonmans. Equipment slots 7 and 3 get a knife and a shirt, which are
        /// flagged as equipped and also added to the inventory list.
        /// </summary>
        private void SpawnDebugDungeonmans()
        {
            dungeonMans = new dmHero();
            dungeonMans.bDrawAsCharacter = false;
            dungeonMans.currentPath = new System.Collections.Generic.Stack<LocValue>();
            dungeonMans.AssignSprite(theRenderer.GetSpriteByName("hero_sprite_01"));
            dungeonMans.bBlockTileEntry = true;
            dungeonMans.iCurrentFloor = 0;
            dungeonMans.Name = "DEBUGMANS";
            dungeonMans.maxHealth = 18 + dmUtilities.RollDice("4d6+2");
            dungeonMans.health = dungeonMans.maxHealth;
            dungeonMans.equippedItems[7] = (dmEquippable)SpawnItemFromArchetype("yesterdays_knife");
            dungeonMans.SetNewAllegiance("allegiance_dungeonmans");
            dungeonMans.equippedItems[3] = (dmEquippable)SpawnItemFromArchetype("armor_tshirt");
            dungeonMans.equippedItems[7].bEquipped = true;
            dungeonMans.equippedItems[3].bEquipped = true;
            dungeonMans.AssignDebugStats();
            dungeonMans.AddItemToInventoryList(dungeonMans.equippedItems[7]);
            dungeonMans.AddItemToInventoryList(dungeonMans.equippedItems[3]);
            dungeonMans.iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[1];
            dungeonMans.LoadUpSpecialPowers(this);
        }
        /// <summary>
        /// Resets the game lists, seeds the generator and clears the gazetteer, then builds a
        /// 100x100 world when bBuildDebugWorld is set and an 80x80 one otherwise. Generation runs
        /// on WorldGenThread, and this method returns as soon as the thread starts, without waiting
        /// for it.
        /// </summary>
        public void GenerateOverworld(string strOverworldName)
        {
            PrepareAllGameLists();
            strActiveWorldName = strOverworldName;
            // The seed mixes Random output, the name's hash and the clock. The int product wraps
            // silently in C#'s default unchecked context.
            dmUtilities.SeedWorldGenerator(rand.Next() * strOverworldName.GetHashCode() * rand.Next() * System.DateTime.Now.Millisecond * System.DateTime.Now.Second);
            dmGazetteer.ClearGazetteer(this);
            if (bBuildDebugWorld)
            {
                theWorld = (dmOverworld)new dmVoronoiOverworld();
                theWorld.InitializeWorld(100, 100, "randomScrambleARRR", strOverworldName, this);
            }
            else
            {
                theWorld = (dmOverworld)new dmVoronoiOverworld();
                theWorld.InitializeWorld(80, 80, "randomScrambleARRR", strOverworldName, this);
            }
            // The thread's seed is drawn from the freshly seeded generator and kept in
            // iLastOverworldRandSeed.
            iLastOverworldRandSeed = dmUtilities.RandomInt();
            theWorld.PrepareForThread(iLastOverworldRandSeed, this, strOverworldName, 0, "base_overworld", null);
            WorldGenThread = new System.Threading.Thread(new System.Threading.ThreadStart(theWorld.GenerateWorldViaThread));
            WorldGenThread.Start();
        }
        /// <summary>
        /// Replaces each shared list with a new empty one, dropping everything the previous game
        /// held.
        /// </summary>
        private void PrepareAllGameLists()
        {
            allObjects = new System.Collections.Generic.List<dmObject>();
            allActors = new System.Collections.Generic.List<dmActor>();
            allUpdateActors = new System.Collections.Generic.List<dmUpdateActor>();
            objectsToRemove = new System.Collections.Generic.List<dmObject>();
            actorsToAddAfterUpdate = new System.Collections.Generic.List<dmActor>();
            objectsToAddAfterUpdate = new System.Collections.Generic.List<dmObject>();
            displayInventoryList = new System.Collections.Generic.List<dmInventoryListItemHolder>();
            creaturesThatWeCareAboutFromLastTurn = new System.Collections.Generic.List<dmCreature>();
            allSmoothMovingActors = new System.Collections.Generic.List<dmActor>();
        }
        /// <summary>
        /// While bDuringUpdate is set, d goes only into the two pending lists, and it is not added
        /// to allUpdateActors here. Otherwise d joins allActors and allObjects, and also
        /// allUpdateActors when it is a dmUpdateActor. Repeated calls add duplicates.
        /// </summary>
        public void AddActorToGameLists(dmActor d)
        {
            if (bDuringUpdate)
            {
                actorsToAddAfterUpdate.Add(d);
                objectsToAddAfterUpdate.Add((dmObject)d);
            }
            else
            {
                allActors.Add(d);
                allObjects.Add((dmObject)d);
                if (!(d is dmUpdateActor))
                    return;
                allUpdateActors.Add((dmUpdateActor)d);
            }
        }

        /// <summary>
        /// Returns false with mainMenu.strErrorText set when gazetteer data, save data or the saved
        /// map fails to load. It returns true once setup and the first save are done.
        /// </summary>
        public bool BeginGameplay(bool bNewGame)
        {
            PrepareAllGameLists();
            iColumnIndex = new int[2]
            {
        0,
        0
            };
            bDuringUpdate = false;
            dmUtilities.SeedWorldGenerator(rand.Next() * strPlayerName.GetHashCode() * rand.Next() * System.DateTime.Now.Millisecond * System.DateTime.Now.Second);
            dmGazetteer.ClearGazetteer(this);
            bWaitingForPlayerToPressEnterOrSpace = false;
            bGameWon = false;
            theRenderer.ui_bEndGameFeedback = false;
            // Clears log entries from the start up to the first null one.
            for (int index = 0; index < logMessages.Length && logMessages[index] != null; ++index)
                logMessages[index] = (logMessageInfo)null;
            if (!LoadGazetteerData())
            {
                mainMenu.strErrorText = "[dmerror_cant_find_gazetteer_file]";
                return false;
            }
            // Runs only after LoadGazetteerData has succeeded, and gives each consumable archetype
            // a gazetteer descriptor.
            foreach (dmObject itemArchetype in itemArchetypes)
            {
                if (itemArchetype is dmConsumable)
                {
                    dmConsumable baseItem = (dmConsumable)itemArchetype;
                    dmGazetteer.AssignConsumableToItemDescriptor(baseItem);
                }
            }
            // A new game loads the overworld and the academy, prepares the hero on the academy
            // map, then fades up from black while the turn phase is paused, with start_new_game
            // queued for the end of the fade.
            if (bNewGame)
            {
                LoadAreaMap("overworld");
                LoadNewGameAcademy();
                theCurrentLevel.PostLoadMapCleanup(this);
                PrepareNewDungeonmans();
                dmGazetteer.PrepareGazetteerForNewHero(dungeonMans);
                StartFadeUpFromBlack(5f, true);
                gamePhase = GameTurnPhase.PauseGamePhase;
                eventOnFade = FadeEvents.start_new_game;
                dmAudio.PlayTrack(TrackListing.ACADEMY);
            }
            else
            {
                string strMapName = "";
                // The hero is cleared before LoadGameData, which also fills strMapName with the
                // map to open.
                dungeonMans = (dmHero)null;
                LoadAreaMap("overworld");
                if (!LoadGameData(strPlayerName, ref strMapName))
                {
                    mainMenu.strErrorText = "[dmerror_data_not_found]";
                    return false;
                }
                if (!LoadMapAndActors(strMapName))
                {
                    mainMenu.strErrorText = "[...] " + strMapName;
                    return false;
                }
                // This is a reference comparison. Overworld audio plays only when the loaded level
                // is the world object itself, and any other area uses its own track and entry
                // stinger.
                if ((object)theCurrentLevel == (object)theWorld)
                    dmAudio.TransitionToOverworld();
                else
                    dmAudio.EnterArea(theCurrentLevel.genData.trackBGM, theCurrentLevel.genData.trackEntryStinger, 6.5f);
            }
            PostThreadFinishGameSetup(bNewGame);
            dmGazetteer.PostLoadCleanup(this);
            // Resets the menu state, and the up and down timers start at -1.
            m_MenuStruct = default(dmGame.MenuData);
            m_MenuStruct.iDownTimer = -1;
            m_MenuStruct.iUpTimer = -1;
            // Saves immediately once setup completes.
            SaveAllGameData();
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            // Snaps the smooth position to the hero's Location and adds the hero to that tile. For
            // a new game this is the start location chosen in PostThreadFinishGameSetup.
            dungeonMans.smoothMovement.vCurrentPosition = (Microsoft.Xna.Framework.Vector2)dungeonMans.Location;
            theCurrentLevel.AddObjectToTile((dmObject)dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y);
            theUIFrames.PostLoadCleanupHotbars();
            // Saves whose world version is below 5 get five extra rumoured temple dungeons, placed
            // relative to (40, 40).
            if ((int)Global_WorldVersionInSaveFile < 5)
            {
                for (int index = 0; index < 5; ++index)
                    dmGazetteer.GenerateRumoredDungeonBasedOnLocation(new LocValue(40, 40), "temple_dungeon_data");
            }
            return true;
        }
        /// <summary>
        /// For a new game, a debug hero replaces the prepared one when bBuildDebugWorld is set. The
        /// hero is then added straight to allActors and allUpdateActors, but not to allObjects, and
        /// moved to the level's start location.
        /// </summary>
        public void PostThreadFinishGameSetup(bool bNewGame)
        {
            if (bNewGame)
            {
                if (bBuildDebugWorld)
                    SpawnDebugDungeonmans();
                allActors.Add((dmActor)dungeonMans);
                allUpdateActors.Add((dmUpdateActor)dungeonMans);
                dungeonMans.Location = theCurrentLevel.GetStartLocation((dmGateway)null);
                AddStringToLog("{Adventurer|name=" + strPlayerName + "|class=" + dungeonMans.strFriendlyClassName + "} [log_is_ready]");
            }
            else
                AddStringToLog("[retrieving_data] " + strPlayerName, (dmCreature)dungeonMans);
            // The camera jumps to the hero, and fog of war is processed. Line of sight with radius
            // 20 is computed only when the level is not always visible.
            TelebamfCameraToPoint(dungeonMans.Location);
            theCurrentLevel.ProcessFogOfWar(this);
            if (!theCurrentLevel.bAlwaysVisible)
                theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS, 20, this);
            fCameraHeight = 100f;
            bChangeMapThisFrame = false;
            // Cleared last, after the camera and visibility are ready.
            bGameNotLoadedYet = false;
        }
        /// <summary>
        /// Reseeds the generator, then loads textures before all archetype and layout data, and
        /// prepares UI content last.
        /// </summary>
        protected override void LoadContent()
        {
            dmUtilities.SeedWorldGenerator(rand.Next() * System.DateTime.Now.Millisecond * System.DateTime.Now.Second);
            theRenderer.LoadTextures();
            LoadTileArchetypes();
            LoadActorArchetypes();
            LoadItemArchetypes();
            LoadGenerationArchetypes();
            LoadGameSystemArchetypes();
            LoadTableAndChartArchetypes();
            LoadStatusEffectArchetypes();
            LoadSetBonusArchetypes();
            LoadParticleEffectArchetypes();
            LoadCryptCreationBlocks();
            LoadTownLayouts();
            LoadTowerLayouts();
            LoadRoadblockLayouts();
            LoadBuildingLayouts();
            LoadBakedRoomLayouts();
            LoadHeroSpriteData();
            dmDefaultMonsterStats.LoadDefaultMonsterStats();
            theRenderer.PrepareUIContent();
        }
        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Creates the effect, sets its draw sort layer, and registers it through
        /// AddActorToGameLists, so during an update it waits in the pending lists.
        /// </summary>
        public dmParticleEffect SpawnParticle(dmSprite spriteArch, Microsoft.Xna.Framework.Vector2 worldLocation, float maxLife, float fadeAfter, bool bSuspendGame, float sortLayer, ParticleEndCondition endCondition)
        {
            dmParticleEffect dmParticleEffect = new dmParticleEffect();
            dmParticleEffect.Create(spriteArch, worldLocation, maxLife, fadeAfter, bSuspendGame, endCondition);
            dmParticleEffect.sprite.drawSort = sortLayer;
            AddActorToGameLists((dmActor)dmParticleEffect);
            return dmParticleEffect;
        }
        /// <summary>
        /// Reinitialises an existing effect. Both times are scaled by 1000 (1.5 becomes 1500) and
        /// the elapsed lifespan restarts at 0. It is registered again, so calling this on an effect
        /// still in the lists adds it a second time.
        /// </summary>
        public void AttachParticle(dmParticleEffect particleEffect, Microsoft.Xna.Framework.Vector2 worldLocation, float maxLife, float fadeAfter, bool bSuspendGame, float sortLayer, ParticleEndCondition endCondition)
        {
            particleEffect.drawLoc = worldLocation;
            particleEffect.maxLifespan = maxLife * 1000f;
            particleEffect.lifespan = 0.0;
            particleEffect.fadeAfterThisTime = fadeAfter * 1000f;
            particleEffect.endCond = endCondition;
            particleEffect.bSuspendGameWhileExists = bSuspendGame;
            particleEffect.sprite.drawSort = sortLayer;
            AddActorToGameLists((dmActor)particleEffect);
        }
    }
}
