/*
 * Loads level-layout files from content folders and turns parsed entity definitions into archetype
 * lists: tiles, items, tables, game-system objects, generator data, actors, status effects, set
 * bonuses, particle effects and hero sprite data. Each Build method walks every def in entityDefs,
 * picks a concrete class from the def's "class" key (by reflection or by a switch), lets that
 * object read the rest of the def, and appends it to the matching list. Spawn methods later find
 * an archetype by name, create a fresh object of the same runtime type, copy the archetype into it
 * with InitFromArchetype, and register it in the world lists, or in the after-update lists while
 * bDuringUpdate is set. Some lookups return the shared archetype itself and others return a fresh
 * copy, so callers must know which one they hold. The file also starts overworld regeneration on a
 * worker thread and queues timed events, which TickDelayedGameEvents fires once their time runs
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.IO;

using System.Threading;


namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Builds towerLayouts from scratch with one parsed layout per file in the tower floor
        /// folder, so the list's index order follows the file order after sorting.
        /// </summary>
        private void LoadTowerLayouts()
        {
            towerLayouts = new List<dmTowerLayoutInfo>();
            string[] files = Directory.GetFiles("Content/TowerFloorData/");
            // Ordinal comparison sorts by character codes regardless of culture, so the same set
            // of file names gives the same floor order on every machine.
            Array.Sort(files, StringComparer.Ordinal); // floor n is file n; Windows lists names sorted, Mono does not
            foreach (string m in files) { 
                towerLayouts.Add(parser.ParseTowerLayoutInfoFile(m));
            }
        }

        /// <summary>
        /// Builds roadblockLayouts from scratch with one parsed layout per file, in the order
        /// Directory.GetFiles returns them; nothing here depends on that order.
        /// </summary>
        private void LoadRoadblockLayouts()
        {
            roadblockLayouts = new List<dmRoadblockLayoutInfo>();
            string[] roadblockfiles = Directory.GetFiles("Content/Roadblocks/");
            foreach (string m in roadblockfiles)
            {
                roadblockLayouts.Add(parser.ParseRoadblockLayoutInfoFile(m));
            }
        }

        /// <summary>
        /// Recreates both baked-room lists empty and then hands every file in the two folders to
        /// the parser; nothing in this method adds to the lists itself.
        /// </summary>
        private void LoadBakedRoomLayouts()
        {
            preBakedRooms = new List<dmBakedRoomInfo>();
            String[] baks = Directory.GetFiles("Content/BakedRoomData/");
            foreach (string m in baks)
            {
                // The false flag marks these files as ordinary baked rooms; the special folder
                // below passes true instead.
                parser.ParseBakedRoomFile(m, false);
            }

            specialPreBakedRooms = new List<dmBakedRoomInfo>();
            baks = Directory.GetFiles("Content/SpecialBakedRoomData/");
            foreach (string m in baks)
            {
                parser.ParseBakedRoomFile(m, true);
            }
        }

        /// <summary>
        /// Linear search of the special rooms by exact, case-sensitive name; returns the first
        /// match, or null when no room has that name.
        /// </summary>
        public dmBakedRoomInfo GetSpecialBakedRoom(string strRoomName)
        {
            foreach (dmBakedRoomInfo r in specialPreBakedRooms)
            {
                if (r.strRoomName == strRoomName)
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared archetype tile itself, not a copy, so changing the result changes
        /// every later tile created from it; an unknown name throws instead of returning null.
        /// </summary>
        public WorldTile GetTileArchetype(string tileArchetype)
        {
            for (int i = 0; i < tileArchetypes.Count; ++i)
            {
                if (tileArchetypes[i].Archetype == tileArchetype)
                {
                    return tileArchetypes[i];
                }
            }

            throw new Exception("No tile archetype named '" + tileArchetype + " available.");
        }

        /// <summary>
        /// Creates a new WorldTile from the first archetype whose name matches, then may shift its
        /// texture to a random horizontal variant; an unknown name throws.
        /// </summary>
        public WorldTile CreateTileFromArchetype(string tileArchetype)
        {
            WorldTile newTile = null;


            for (int i = 0; i < tileArchetypes.Count; ++i)
            {
                if (tileArchetypes[i].Archetype == tileArchetype)
                {
                    newTile = new WorldTile(tileArchetypes[i]);

                    // iXVariance is the number of extra variants to the right of the base texture
                    // position, each 64 units further along X.
                    if (newTile.iXVariance > 0)
                    {
                        // rand.Next() is never negative, so the modulo gives 0 to iXVariance
                        // inclusive; with iXVariance 2 the offset is 0, 64 or 128.
                        newTile.texCoords.X += 64 * (rand.Next() % (newTile.iXVariance + 1));
                    }

                    return newTile;
                }
            }

            throw new Exception("No tile archetype named '" + tileArchetype + " available.");
        }

        /// <summary>
        /// Upper-cases the text before Enum.Parse, so "tt_plains" and "TT_PLAINS" both give
        /// TT_PLAINS; a name with no matching member makes Enum.Parse throw.
        /// </summary>
        public TerrainType GetTerrainTypeFromString(string terrain)
        {
            terrain = terrain.ToUpperInvariant();
            return (TerrainType)Enum.Parse(typeof(TerrainType), terrain);
        }

        /// <summary>
        /// Turns every def in entityDefs into one tile archetype, so entityDefs must hold only tile
        /// defs when this runs. Keys are matched in lower case, keys that are not listed are
        /// ignored, and int.Parse throws on a non-numeric location or variance.
        /// </summary>
        public void BuildWorldTileFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                // Rewinds the def's key/value cursor so the walk below starts at the first pair,
                // even if an earlier pass has already read this def.
                m.ResetCounter();

                WorldTile tile = new WorldTile();

               
                   


                    // Archetype names are stored in lower case, so lookups through
                    // GetTileArchetype and CreateTileFromArchetype must also pass lower-case
                    // names.
                    tile.Archetype = m.entityName.ToLowerInvariant();

                    // GetKeyAndValue reports the pair at the cursor and returns false once the
                    // pairs run out; Advance must run on every pass or the loop would read the
                    // same pair forever.
                    while (m.GetKeyAndValue(ref memberKey, ref memberValue))
                    {
                        memberKey = memberKey.ToLowerInvariant();
                        // A key whose value is null leaves the tile unchanged; the cursor still
                        // advances past it.
                        if (memberValue != null)
                        {
                            switch (memberKey)
                            {
                                case "texturename":
                                    memberValue = memberValue.ToLowerInvariant();
                                    // The renderer maps the lower-cased texture path to the
                                    // numeric ID the tile keeps instead of the path.
                                    tile.iTextureID = theRenderer.GetIDFromTexturePath(memberValue);
                                    break;
                                case "xloc":
                                    tile.texCoords.X = int.Parse(memberValue);
                                    break;
                                case "yloc":
                                    tile.texCoords.Y = int.Parse(memberValue);
                                    break;
                                case "xvariance":
                                    tile.iXVariance = int.Parse(memberValue);
                                    break;
                                case "terrain":
                                    tile.iTerrain = GetTerrainTypeFromString(memberValue);

                                    // Path terrains are split off: the path kind goes into
                                    // pathTerrain and the base terrain becomes plains, so a path
                                    // tile is stored as plains with a path on top.
                                    if (tile.iTerrain == TerrainType.TT_PATH1 || tile.iTerrain == TerrainType.TT_PATH2)
                                    {
                                        tile.pathTerrain = tile.iTerrain;
                                        tile.iTerrain = TerrainType.TT_PLAINS;
                                    }

                                    break;
                            }
                        }// end if

                        m.Advance();
                    }

                    tileArchetypes.Add(tile);
                


            }
        }

        /// <summary>
        /// Every def in entityDefs must name an item class; a def with no "class" key throws
        /// FileLoadException, so this must only run while entityDefs holds item defs.
        /// </summary>
        public void BuildItemsFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                dmItem archetype = null;

                m.ResetCounter();

                // find what class we are definining; thanks to reflection we can do obj = new [class](); fun times
                while(m.GetKeyAndValue(ref memberKey, ref memberValue) && archetype == null)
                {
                    if (memberKey == "class")
                    {
                        // The class value is joined to the DungeonMans namespace and created by
                        // name with its parameterless constructor, so the value must match a class
                        // name exactly, case included; the unwrapped object must derive from
                        // dmItem or the cast throws.
                        System.Runtime.Remoting.ObjectHandle handle = Activator.CreateInstance(null, "DungeonMans." + memberValue);
                        archetype = (dmItem)handle.Unwrap();
                        archetype.ArchetypeName = m.entityName;
                    }

                    m.Advance();
                }

                if (archetype == null)
                {
                    throw new FileLoadException("No class defined for def " + m.entityName);
                }

                // The archetype reads the rest of its own fields from the def; this method only
                // decides which class to create.
                archetype.BuildFromEntityDef(m);

                itemArchetypes.Add(archetype);
            }
        }

        /// <summary>
        /// Every def becomes a table and is added to the shared dmUtilities.allTables list; nothing
        /// here checks for duplicate names.
        /// </summary>
        public void BuildTablesFromLoadedEntityDefs()
        {
            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                dmTable table;
                // A name beginning with "tt" selects dmTreasureTable, any other name a plain
                // dmTable; the check is case-sensitive.
                if (m.entityName.StartsWith("tt"))   // There is surely a better way to do this, but... "TreasureTable" means it starts with tt
                {
                    table = new dmTreasureTable();
                }
                else
                {
                    table = new dmTable();
                }
                table.Name = m.entityName;
                table.BuildFromEntityDef(m);

                dmUtilities.allTables.Add(table);
            }
        }

        /// <summary>
        /// Builds the mixed game-system list (perks, masteries, classes, item descriptors,
        /// modifiers, allegiances, power modifiers and quest data); a later lookup has to check the
        /// type of what it gets back.
        /// </summary>
        public void BuildGameSystemArchetypesFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                m.ResetCounter();

                dmObject archetype = null;

                while (m.GetKeyAndValue(ref memberKey, ref memberValue) && archetype == null)
                {
                    if (memberKey == "class")
                    {
                        // Lower-casing the class value lets the def spell it with any
                        // capitalisation, since the switch lists only lower-case names.
                        memberValue = memberValue.ToLowerInvariant();
                        switch (memberValue)
                        {
                            case "dmperk":
                                {
                                    archetype = new dmPerk();
                                    break;
                                }
                            case "dmmastery":
                                {
                                    archetype = new dmMastery();
                                    break;
                                }
                            case "dmcharacterclass":
                                {
                                    archetype = new dmCharacterClass();
                                    break;
                                }
                            case "dmunidentifieditemdescriptor":
                                {
                                    archetype = new dmUnidentifiedItemDescriptor();
                                    break;
                                }
                            case "dmmagicmodifier":
                                {
                                    archetype = new dmMagicModifier();
                                    break;
                                }
                            case "dmallegiance":
                                {
                                    archetype = new dmAllegiance();
                                    break;
                                }
                            case "dmpowermodifier":
                                {
                                    archetype = new dmPowerModifier();
                                    break;
                                }
                            case "dmquestdata":
                                {
                                    archetype = new dmQuestData();
                                    break;
                                }
                        }// end switch

                        archetype.ArchetypeName = m.entityName;

                    }// end if class

                    m.Advance();
                }

                // Both Name and ArchetypeName end up as the def's entity name, so lookups by
                // either field find the same object.
                archetype.Name = m.entityName;
                archetype.BuildFromEntityDef(m);
                gameSystemArchetypes.Add(archetype);

            }
        }

        /// <summary>
        /// Builds generator archetypes by reflection just like items, with the same need for a
        /// "class" key, then indexes the encounters by difficulty.
        /// </summary>
        public void BuildGeneratorDataFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                dmGeneratorData archetype = null;

                m.ResetCounter();

                while (m.GetKeyAndValue(ref memberKey, ref memberValue) && archetype == null)
                {
                    if (memberKey == "class")
                    {
                        // The class name is used as written, so its case must match the C# class;
                        // the created object must derive from dmGeneratorData.
                        System.Runtime.Remoting.ObjectHandle handle = Activator.CreateInstance(null, "DungeonMans." + memberValue);
                        archetype = (dmGeneratorData)handle.Unwrap();
                        archetype.ArchetypeName = m.entityName;
                    }

                    m.Advance();
                }

                if (archetype == null)
                {
                    throw new FileLoadException("No class defined for def " + m.entityName);
                }

                archetype.BuildFromEntityDef(m);

                generationArchetypes.Add(archetype);
            }

            // Runs after the whole list is built so every encounter loaded in this pass is
            // indexed.
            BuildEncounterCollectionInGazeteer();
        }

        /// <summary>
        /// Adds the name of each encounter in generationArchetypes to the gazetteer list for its
        /// difficulty. Calling it twice without clearing those lists would add each name twice.
        /// </summary>
        public void BuildEncounterCollectionInGazeteer()
        {
            // build the collections
            foreach (dmGeneratorData gd in generationArchetypes)
            {
                if (gd is dmEncounterData)
                {
                    dmEncounterData e = (dmEncounterData)gd;

                    // Any encounter whose name contains "traproom" is left out of the difficulty
                    // lists.
                    if (e.ArchetypeName.Contains("traproom"))       // ignore traprooms here
                        continue;

                    // The difficulty value is used directly as an array index, so it must lie
                    // inside encounterListByDifficulty's bounds.
                    int a = (int)e.iDifficulty;
                    
                    // Each difficulty's list is created the first time an encounter of that
                    // difficulty is seen, so difficulties that have no encounters keep a null
                    // entry.
                    if (dmGazetteer.encounterListByDifficulty[a] == null)
                    {
                        dmGazetteer.encounterListByDifficulty[a] = new List<string>();
                    }
                    
                    dmGazetteer.encounterListByDifficulty[a].Add(e.ArchetypeName);

                }
            }
        }

        /// <summary>
        /// Builds actor archetypes by reflection; every def must name an actor class or the method
        /// throws FileLoadException.
        /// </summary>
        public void BuildActorFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC )
            {
                dmActor archetype = null;

                m.ResetCounter();

                // find what class we are definining; thanks to reflection we can do obj = new [class](); fun times
                while(m.GetKeyAndValue(ref memberKey, ref memberValue) && archetype == null)
                {
                    if (memberKey == "class")
                    {
                        // have to manually capitalize these at the moment because of dumb rules that don't fit the dm code
                        memberValue = memberValue.Substring(0, 2) + char.ToUpperInvariant(memberValue[2]) + memberValue.Substring(3, memberValue.Length - 3);
                        System.Runtime.Remoting.ObjectHandle handle = Activator.CreateInstance(null, "DungeonMans." + memberValue);
                        // The created object must derive from dmActor, or the cast throws.
                        archetype = (dmActor)handle.Unwrap();
                        archetype.ArchetypeName = m.entityName;
                    }

                    m.Advance();
                }

                if (archetype == null)
                {
                    throw new FileLoadException("No class defined for def " + m.entityName);
                }

                archetype.BuildFromEntityDef(m);

                actorArchetypes.Add(archetype);
            }
        }

        /// <summary>
        /// Only the "dmstatuseffect" class is recognised; the archetype reads its own fields from
        /// the def.
        /// </summary>
        public void BuildStatusEffectsFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                dmStatusEffect archetype = null;

                m.ResetCounter();

                while (m.GetKeyAndValue(ref memberKey, ref memberValue) && archetype == null)
                {
                    if (memberKey == "class")
                    {
                        // Unfortunately language run-time constraints make it so we don't know if it was the second letter or 
                        // third letter that was lower case in the definitions.
                        memberValue = memberValue.ToLowerInvariant();
                        switch (memberValue)
                        {
                            case "dmstatuseffect":
                                {
                                    archetype = new dmStatusEffect();
                                    break;
                                }
                        }// end switch

                        archetype.ArchetypeName = m.entityName;

                    }// end if class

                    m.Advance();
                }

                if (archetype == null)
                {
                    throw new FileLoadException("No class defined for def " + m.entityName);
                }

                archetype.BuildFromEntityDef(m);

                statusEffectArchetypes.Add(archetype);
            }
        }

        /// <summary>
        /// Set bonuses need no "class" key: every def becomes a dmSetBonus, which reads everything
        /// it needs from the def.
        /// </summary>
        public void BuildSetBonusesFromLoadedEntityDefs()
        {
            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                dmSetBonus archetype = new dmSetBonus();
                m.ResetCounter();

                archetype.BuildFromEntityDef(m);

                setBonusArchetypes.Add(archetype);
            }
        }

        /// <summary>
        /// Builds one list holding both particle effects and emitters; the spawn methods below tell
        /// them apart by type.
        /// </summary>
        public void BuildParticleEffectsFromLoadedEntityDefs()
        {
            string memberKey = null;
            string memberValue = null;

            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;
            foreach (dvDefInfo m in valC)
            {
                dmObject archetype = null;

                m.ResetCounter();

                while (m.GetKeyAndValue(ref memberKey, ref memberValue) && archetype == null)
                {
                    if (memberKey == "class")
                    {
                        memberValue = memberValue.ToLowerInvariant();
                        switch (memberValue)
                        {
                            case "dmparticleeffect":
                                {
                                    archetype = new dmParticleEffect();
                                    break;
                                }
                                case "dmemitter":
                                {
                                    archetype = new dmEmitter();
                                    break;
                                }
                        }

                        archetype.ArchetypeName = m.entityName;

                    }// end if class

                    m.Advance();
                }


                if (archetype == null)
                {
                    throw new FileLoadException("No class defined for def " + m.entityName);
                }

                archetype.BuildFromEntityDef(m);

                particleEffectArchetypes.Add(archetype);
            }
        }

        /// <summary>
        /// Rebuilds heroSpriteData from scratch on each call, one entry per def; the result is
        /// always true.
        /// </summary>
        public Boolean BuildHeroDataFromLoadedEntityDefs()
        {
            Dictionary<string, dvDefInfo>.ValueCollection valC = entityDefs.Values;

            heroSpriteData = new List<dmHeroData>();


            foreach (dvDefInfo m in valC)
            {
                dmHeroData heroInfo = new dmHeroData();

                heroInfo.BuildFromEntityDef(m);

                heroSpriteData.Add(heroInfo);

            }

            return true;

        }

        /// <summary>
        /// Returns the first set bonus whose mySet equals the given set, or null if none does.
        /// </summary>
        public dmSetBonus GetSetBonusFromEnum(eItemSet e)
        {
            foreach (dmSetBonus b in setBonusArchetypes)
            {
                if (b.mySet == e)
                {
                    return b;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks for the exact name only; unlike GetGenerationDataArchetype it creates nothing.
        /// </summary>
        public Boolean CheckExistsGenerationData(string _archetype)
        {
            return generationArchetypes.Any(gd => gd.ArchetypeName == _archetype);
        }

        /// <summary>
        /// Checks a table of tables: for each of entries 1 to 20 it takes that sub-table's id and
        /// rolls on it 1000 times, logging any encounter name that has no generator data and any
        /// encounter member whose monster has no actor archetype.
        /// </summary>
        public void Debug_CheckEncounterTable(string strTableName)
        {
            /// roles the dice on this table to ensure that everything is correct, otherwise log it.
            List<string> loggedErrors = new List<string>();
            string errString = "";
            for (int i = 1; i <= 20; ++i)
            {
                // Entry i of the outer table gives the id of the sub-table that is rolled on
                // below.
                string id = dmUtilities.GetTableEntry(strTableName, i, null);
                for (int j = 0; j < 1000; ++j)
                {
                    string encounterName = dmUtilities.RollOnTable(id, 0);
                    // The cast assumes every name rolled from these tables is an encounter; other
                    // generator data would make the cast throw.
                    dmEncounterData encounter = (dmEncounterData)Debug_GetGenerationDataArchetype(encounterName);
                    if (encounter == null)
                    {
                        errString = "^1ঀ ॻ ĝ ͅ " + encounterName + " on table " + id + "!^7";
                        // loggedErrors keeps each message unique, so a bad entry hit on many of
                        // the 1000 rolls is logged only once.
                        if (!loggedErrors.Contains(errString))
                        {
                            AddStringToLog(errString);
                            loggedErrors.Add(errString);
                        }
                    }
                    else
                    {
                        foreach (dmEncounterElement actor in encounter.encounterElements)
                        {
                            // GetActorArchetype is a plain lookup and spawns nothing, so this
                            // check leaves the world unchanged.
                            dmActor m = GetActorArchetype(actor.monster);
                            if (m == null)
                            {
                                errString = "^1Missing monster " + actor.monster + " in encounter " + encounterName + " on table " + id + "!^7";
                                if (!loggedErrors.Contains(errString))
                                {
                                    AddStringToLog(errString);
                                    loggedErrors.Add(errString);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same result as GetGenerationDataArchetype: a new object of the archetype's runtime type,
        /// filled from the archetype, or null for an unknown name.
        /// </summary>
        public dmGeneratorData Debug_GetGenerationDataArchetype(string _archetype)
        {
            dmGeneratorData baseFromList = generationArchetypes.Find(gd => gd.ArchetypeName == _archetype);
            
            // expecting level genning code to have asserted this already...
            if (baseFromList == null)
            {
                return null;
            }

            // Creating the archetype's own runtime type keeps the subclass, for example
            // dmEncounterData, so InitFromArchetype can copy subclass fields.
            dmGeneratorData newGeneratorData = (dmGeneratorData)System.Activator.CreateInstance(baseFromList.GetType());
            newGeneratorData.ArchetypeName = _archetype;
            newGeneratorData.InitFromArchetype(baseFromList);

            return newGeneratorData;
        }

        /// <summary>
        /// Returns a new copy for each call, so callers may change the result without touching the
        /// stored archetype; an unknown name gives null.
        /// </summary>
        public dmGeneratorData GetGenerationDataArchetype(string _archetype)
        {
            dmGeneratorData baseFromList = generationArchetypes.Find(gd => gd.ArchetypeName == _archetype);
            
            // expecting level genning code to have asserted this already...
            if (baseFromList == null)
            {
                return null;
            }

            dmGeneratorData newGeneratorData = (dmGeneratorData)System.Activator.CreateInstance(baseFromList.GetType());
            newGeneratorData.ArchetypeName = _archetype;
            newGeneratorData.InitFromArchetype(baseFromList);

            return newGeneratorData;
        }

        /// <summary>
        /// Checks for the exact name only; no copy is made.
        /// </summary>
        public Boolean CheckExistsGameSystemData(string _archetype)
        {
            return gameSystemArchetypes.Any(gd => gd.ArchetypeName == _archetype);
        }

        /// <summary>
        /// Like GetGenerationDataArchetype but for game-system objects: a fresh instance of the
        /// archetype's runtime type filled by InitFromArchetype, or null.
        /// </summary>
        public dmObject GetGameSystemDataArchetype(string _archetype)
        {
            dmObject baseFromList = gameSystemArchetypes.Find(gd => gd.ArchetypeName == _archetype);
            
            // expecting level genning code to have asserted this already...
            if (baseFromList == null)
            {
                return null;
            }

            dmObject newGeneratorData = (dmObject)System.Activator.CreateInstance(baseFromList.GetType());
            newGeneratorData.ArchetypeName = _archetype;
            newGeneratorData.InitFromArchetype(baseFromList);

            return newGeneratorData;
        }

        /// <summary>
        /// Returns the stored archetype itself, not a spawned copy, so it must be treated as
        /// read-only; null when the name is unknown.
        /// </summary>
        public dmActor GetActorArchetype(string _archetype)
        {
            for (int i = 0; i < actorArchetypes.Count; ++i)
            {
                if (actorArchetypes[i].ArchetypeName == _archetype)
                {
                    return actorArchetypes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an actor of the given type with no archetype data, registers it and gives it the
        /// next global actor ID.
        /// </summary>
        public dmActor SpawnActorOfClass(Type actorType)
        {
            dmActor newActor = (dmActor)System.Activator.CreateInstance(actorType);

            // While an update is running the world lists are not touched; the actor waits in the
            // after-update lists instead. Only the immediate path adds to allUpdateActors.
            if (!bDuringUpdate)
            {
                allActors.Add(newActor);
                allObjects.Add(newActor);
                if (newActor is dmUpdateActor)
                {
                    allUpdateActors.Add((dmUpdateActor)newActor);
                }
            }
            else
            {
                actorsToAddAfterUpdate.Add(newActor);
                objectsToAddAfterUpdate.Add(newActor);
            }

            // IDs are taken from one counter shared by all actors, so each spawned actor gets a
            // higher ID than the last.
            newActor.m_id = dmGazetteer.iGlobalNextActorID;
            dmGazetteer.iGlobalNextActorID += 1;

            newActor.PostCreateCleanup();

            return newActor;
        }

        public dmRay GetRay(string strRayHandle)
        {
            if (allRays == null)
            {
                allRays = new List<dmRay>();
            }
            foreach (dmRay r in allRays)
            {
                if (r.strRayHandle == strRayHandle)
                {
                    return r;
                }
            }

            // Get-or-create by handle: an unknown handle makes a new ray, stores it and returns
            // it, so repeated calls with the same handle share one ray.
            dmRay newRay = (dmRay)System.Activator.CreateInstance(typeof(dmRay));
            newRay.strRayHandle = strRayHandle;
            allRays.Add(newRay);
            return newRay;
        }

        /// <summary>
        /// Passing -1 as the id asks for a fresh ID from the global counter.
        /// </summary>
        public dmActor SpawnActorFromArchetype(string _archetype)
        {
            return SpawnActorFromArchetype(_archetype, -1, null);
        }

        public dmActor SpawnActorFromArchetype(string _archetype , int m_id )
        {
            return SpawnActorFromArchetype(_archetype, m_id, null);
        }
 
        // create an actor because it's ready now
        public dmActor SpawnActorFromArchetype(string _archetype, int m_id , dmActor existingArch )
        {
            dmActor newActor = null;

            if (existingArch == null)
            {
                int i = 0;
                for (i = 0; i < actorArchetypes.Count; ++i)
                {
                    if (actorArchetypes[i].ArchetypeName == _archetype)
                    {
                        // The first archetype whose name matches wins; the loop breaks, so i still
                        // indexes that archetype for InitFromArchetype below.
                        newActor = (dmActor)System.Activator.CreateInstance(actorArchetypes[i].GetType());
                        break;
                    }
                }

                // An unknown name returns null before anything is registered or any ID is used up.
                if (newActor == null)
                {
                    return newActor;
                }

                newActor.InitFromArchetype(actorArchetypes[i]);
            }
            else
            {
                newActor = (dmActor)System.Activator.CreateInstance(existingArch.GetType());
                newActor.InitFromArchetype(existingArch);
            }

            newActor.ArchetypeName = _archetype;

            // The sprite is looked up by the spriteName that InitFromArchetype copied in, so this
            // has to come after the init step.
            newActor.AssignSprite(theRenderer.GetSpriteByName(newActor.spriteName));

            if (!bDuringUpdate)
            {
                allActors.Add(newActor);
                allObjects.Add(newActor);
                if (newActor is dmUpdateActor)
                {
                    allUpdateActors.Add((dmUpdateActor)newActor);
                }
            }
            else
            {
                actorsToAddAfterUpdate.Add(newActor);
                objectsToAddAfterUpdate.Add(newActor);
            }

            // A given ID, for example one read back from saved data, is kept as it is and the
            // counter is moved past it. With the counter at 10, ID 15 moves it to 16, while ID 5
            // leaves it at 10.
            if (m_id == -1)
            {
                newActor.m_id = dmGazetteer.iGlobalNextActorID;
                dmGazetteer.iGlobalNextActorID += 1;
            }
            else
            {
                newActor.m_id = m_id;
                if (m_id >= dmGazetteer.iGlobalNextActorID)
                {
                    dmGazetteer.iGlobalNextActorID = m_id + 1;
                }
            }

            // Runs after the ID is set, so cleanup code can already read m_id.
            newActor.PostCreateCleanup();



            // update the actors random numebr and add it as a reference for polymorphs onto the current world
            if (newActor.polymorphicSprite_bIsPolymorphic  && theCurrentLevel != null )
            {
                theCurrentLevel.AddPolymorphicActorArcToUpdate(_archetype);
                newActor.polymorhpicSprite_randomNumber = dmUtilities.RandomInt();

            }


            return newActor;

        }


        /// <summary>
        /// Returns the display name of the first matching item archetype, or null when there is
        /// none.
        /// </summary>
        public string GetItemNameFromArchetype(string _archetype)
        {
            for (int i = 0; i < itemArchetypes.Count; ++i)
            {
                if (itemArchetypes[i].ArchetypeName == _archetype)
                {
                    return itemArchetypes[i].GetName();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored item archetype itself, not a copy; null when the name is unknown.
        /// </summary>
        public dmItem GetItemArchetype(string _archetype)
        {
            for (int i = 0; i < itemArchetypes.Count; ++i)
            {
                if (itemArchetypes[i].ArchetypeName == _archetype)
                {
                    return itemArchetypes[i];
                }
            }
            return null;
        }

        // create an item because we don't have it set yet
        public dmItem SpawnItemFromArchetype(string _archetype)
        {
            dmItem newItem = null;

            int i = 0;
            for (i = 0; i < itemArchetypes.Count; ++i)
            {
                if (itemArchetypes[i].ArchetypeName == _archetype)
                {
                    newItem = (dmItem)System.Activator.CreateInstance(itemArchetypes[i].GetType());
                    break;
                }
            }

            if (newItem == null)
            {
                return newItem;
            }

            newItem.ArchetypeName = _archetype;
            newItem.InitFromArchetype(itemArchetypes[i]);

            newItem.AssignSprite(theRenderer.GetSpriteByName(newItem.spriteName));

			// m_id for items might not mean anything at the moment, assume so, some of these may never be serialized but shared among... uhm... ugh.
			  newItem.m_id = dmGazetteer.iGlobalNextItemID;
               dmGazetteer.iGlobalNextItemID += 1;
            
            // If the object lists do not exist yet the item is still returned but not registered.
            // Items go into allObjects only, never into the actor lists.
            if (allObjects != null && objectsToAddAfterUpdate != null)
            {
                if (!bDuringUpdate)
                {
                    allObjects.Add(newItem);
                }
                else
                {
                    objectsToAddAfterUpdate.Add(newItem);
                }
            }

            newItem.PostCreateCleanup();

            return newItem;

        }

        public dmMagicModifier GetMagicModifierInfo(string _archetype)
        {
            dmObject baseFromList = gameSystemArchetypes.Find(gd => gd.ArchetypeName == _archetype);
            
            if (baseFromList == null)
            {
                return null;
            }
            if (!(baseFromList is dmMagicModifier))
            {
                return null;
            }

            return (baseFromList) as dmMagicModifier;
        }

        /// <summary>
        /// Returns the stored status-effect archetype itself; null when the name is unknown.
        /// </summary>
        public dmStatusEffect GetStatusEffectInfo(string _archetype)
        {
            for (int i = 0; i < statusEffectArchetypes.Count; ++i)
            {
                if (statusEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    return statusEffectArchetypes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a status effect from its archetype and registers it as an object only. No ID is
        /// given and PostCreateCleanup is not called here.
        /// </summary>
        public dmStatusEffect SpawnStatusEffectFromArchetype(string _archetype)
        {
            dmStatusEffect newEffect = null;

            int i = 0;
            for (i = 0; i < statusEffectArchetypes.Count; ++i)
            {
                if (statusEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    newEffect = (dmStatusEffect)System.Activator.CreateInstance(statusEffectArchetypes[i].GetType());
                    break;
                }
            }

            if (newEffect == null)
            {
                return newEffect;
            }

            newEffect.ArchetypeName = _archetype;
            newEffect.InitFromArchetype(statusEffectArchetypes[i]);

            // Don't assign sprite here, some of these won't use

            if (!bDuringUpdate)
            {
                allObjects.Add(newEffect);
            }
            else
            {
                objectsToAddAfterUpdate.Add(newEffect);
            }

            return newEffect;
        }

		/// <summary>
		/// Creates a particle effect, gives it a sprite and registers it as an updating actor so it
		/// runs each frame; an unknown name gives null.
		/// </summary>
		public dmParticleEffect SpawnParticleEffectFromArchetype(string _archetype)
        {
            dmParticleEffect newEffect = null;

            int i = 0;
            for (i = 0; i < particleEffectArchetypes.Count; ++i)
            {
                if (particleEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    // The cast assumes the first entry with this name is a dmParticleEffect; an
                    // emitter found under the same name would make the cast throw.
                    newEffect = (dmParticleEffect)System.Activator.CreateInstance(particleEffectArchetypes[i].GetType());
                    break;
                }
            }

            if (newEffect == null)
            {
                return newEffect;
            }

            newEffect.ArchetypeName = _archetype;
            newEffect.InitFromArchetype(particleEffectArchetypes[i]);

            newEffect.AssignSprite(theRenderer.GetSpriteByName(newEffect.strSpriteName));

            newEffect.PostCreateCleanup();

            // Add effect to the world so we can turn it down later
            if (!bDuringUpdate)
			{
				allActors.Add(newEffect);
				allUpdateActors.Add(newEffect);
				allObjects.Add(newEffect);
			}
			else
			{
				actorsToAddAfterUpdate.Add(newEffect);
				objectsToAddAfterUpdate.Add(newEffect);
			}
			
            // An effect marked to suspend the game sets bDelayingUpdate as soon as it is created.
            if (newEffect.bSuspendGameWhileExists)
            {
                bDelayingUpdate = true;
            }
			
            return newEffect;
        }

        /// <summary>
        /// Like SpawnParticleEffectFromArchetype, but keeps searching past entries with the right
        /// name that are not emitters; if no emitter has the name, the result is null. No sprite is
        /// assigned and PostCreateCleanup is not called here.
        /// </summary>
        public dmEmitter SpawnEmitterFromArchetype(string _archetype)
        {
            dmEmitter newEmitter = null;

            int i = 0;
            for (i = 0; i < particleEffectArchetypes.Count; ++i)
            {
                if (particleEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    Object newObj = System.Activator.CreateInstance(particleEffectArchetypes[i].GetType());
                    // A new object is created before its type is tested, so non-emitter entries
                    // with the same name are each built once and then dropped.
                    if (newObj is dmEmitter)
                    {
                        newEmitter = (dmEmitter)newObj;
                        break;
                    }
                    
                }

            }

            if (newEmitter == null)
            {
                return newEmitter;
            }

            newEmitter.ArchetypeName = _archetype;
            // The break above leaves i on the matching emitter's archetype, which is the one
            // copied in.
            newEmitter.InitFromArchetype(particleEffectArchetypes[i]);


            // Add effect to the world so we can turn it down later
            if (!bDuringUpdate)
            {
                allActors.Add(newEmitter);
                allUpdateActors.Add(newEmitter);
                allObjects.Add(newEmitter);
            }
            else
            {
                actorsToAddAfterUpdate.Add(newEmitter);
                objectsToAddAfterUpdate.Add(newEmitter);
            }
			
            if (newEmitter.bSuspendGameWhileExists)
            {
                bDelayingUpdate = true;
            }
			
            return newEmitter;
        }

        /// <summary>
        /// For each actor whose runtime type is exactly _thisType (subclasses do not match), lights
        /// and marks as explored the 3 by 3 block of tiles around it, then makes teleportals
        /// visible and marks secret doors as revealed.
        /// </summary>
        public void RevealAll(System.Type _thisType)
        {
            foreach (dmActor a in allActors)
            {
                if (a.GetType() == _thisType)
                {
                    LocValue aLoc = a.Location;
                    for (int i = aLoc.X - 1; i <= aLoc.X + 1; ++i)
                    {
                        for (int j = aLoc.Y - 1; j <= aLoc.Y + 1; ++j)
                        {
                            // Tiles for which GetTile returns null, such as those past the map
                            // edge, are skipped.
                            WorldTile tile = theCurrentLevel.GetTile(i, j);
                            if (tile != null)
                            {
                                tile.bIsLit = true;
                                theCurrentLevel.OnTileExplored(tile);
                            }
                        }
                    }

                    // recently added because teleportals can be hidden now - unhide
                    if (a is dmTeleportal)
                    {
                        dmTeleportal t = (dmTeleportal)a;
                        t.bHiddenUntilUsed = false;
                        t.bDontDrawMe = false;
                    }

                    if (a is dmSecretDoor)
                    {
                        dmSecretDoor d = (dmSecretDoor)a;
                        d.bRevealed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every world list, moves the gazetteer to a new overworld while keeping the
        /// academy, and starts generating a new 80 by 80 Voronoi overworld on a worker thread.
        /// </summary>
        private void CreateNewOverworldButKeepAcademy()
        {
            // Clearing bDuringUpdate first means objects spawned from here on go straight into the
            // freshly cleared lists instead of the after-update lists.
            bDuringUpdate = false;
            gamePhase = GameTurnPhase.WaitForHeroAction;

            allActors.Clear();
            allObjects.Clear();
            allUpdateActors.Clear();


            bBuildingNewOverworldInGame = true;
            // While this flag is set the game treats itself as not loaded until the generation
            // thread finishes.
            bGameNotLoadedYet = true;       // this ensures the threads haven't conflicted / this could be a redundant check
            dmGazetteer.TransferGazetteerToNewOverworldButKeepAcademy();

            // Both thread progress counters start from zero, so progress from an earlier
            // generation is not carried into this one.
            iThreadCompleteNumber = 0;
            iOldThreadCompleteNumber = 0;
            theWorld = (new dmVoronoiOverworld());
            theWorld.InitializeWorld(80, 80, "̉ ࢛ ė ۖ ", strActiveWorldName, this);
            // The seed is stored before it is passed on, so the same overworld can be generated
            // again from iLastOverworldRandSeed.
            iLastOverworldRandSeed = dmUtilities.RandomInt();
            theWorld.PrepareForThread(iLastOverworldRandSeed, this, strActiveWorldName, 0, "base_overworld", null);
            WorldGenThread = new Thread(new ThreadStart(theWorld.GenerateWorldViaThread));

            WorldGenThread.Start();
        }

        /// <summary>
        /// Starts a fade to black with length 3.0, pauses turn handling and records
        /// create_new_overworld as the event tied to this fade.
        /// </summary>
        public void StartCreateNewOverworldInGame()
        {
            StartFadeToBlack(3.0f);
            gamePhase = GameTurnPhase.PauseGamePhase;
            eventOnFade = FadeEvents.create_new_overworld;
        }

        /// <summary>
        /// Queues a special power to be launched from startLoc to endLoc by caster once
        /// fDelayInSeconds have passed in TickDelayedGameEvents.
        /// </summary>
        public void PrepareDelayedSpecialPower(dmSpecialPower castPower, dmCreature caster, LocValue startLoc, LocValue endLoc, float fDelayInSeconds)
        {
            DelayedGameEvent newEvent = new DelayedGameEvent();
            newEvent.caster = caster;
            newEvent.startLoc = startLoc;
            newEvent.endLoc = endLoc;
            newEvent.fRemainingTime = fDelayInSeconds;
            newEvent.power = castPower;

            delayedGameEvents.Add(newEvent);
        }

        /// <summary>
        /// Queues loot to be tossed from spawnLoc to endLoc once the delay runs out; it is not
        /// added to the world until then.
        /// </summary>
        public void PrepareDelayedTreasureEvent(dmItem treasureToToss, LocValue spawnLoc, LocValue endLoc, float fDelayInSeconds)
        {
            DelayedGameEvent newEvent = new DelayedGameEvent();
            newEvent.startLoc = spawnLoc;
            newEvent.endLoc = endLoc;
            newEvent.treasureToDrop = treasureToToss;
            newEvent.fRemainingTime = fDelayInSeconds;

            delayedGameEvents.Add(newEvent);
        }

        /// <summary>
        /// Keeps at most one death-flag event: if one is already queued only its timer is reset,
        /// otherwise a new one is added.
        /// </summary>
        public void PrepareDelayedDeathEventFlag(float fDelayInSeconds)
        {
            foreach (DelayedGameEvent d in delayedGameEvents)
            {
                if (d.bSendDeathFlagToActors)
                {
                    d.fRemainingTime = fDelayInSeconds;
                    return;
                }
            }

            DelayedGameEvent newEvent = new DelayedGameEvent();

            newEvent.fRemainingTime = fDelayInSeconds;
            newEvent.bSendDeathFlagToActors = true;

            delayedGameEvents.Add(newEvent);
        }

        /// <summary>
        /// An event with no power, treasure or death flag does nothing when it expires; it only
        /// keeps the pending count returned by TickDelayedGameEvents above zero until then.
        /// </summary>
        public void DelayNextPhaseForSeconds(float fSeconds)
        {
            DelayedGameEvent newEvent = new DelayedGameEvent();
            newEvent.fRemainingTime = fSeconds;

            delayedGameEvents.Add(newEvent);
        }

        /// <summary>
        /// Counts every queued event down by this frame's time, fires the ones that reach zero or
        /// below, removes them and returns how many are still waiting. An event queued with 0.5
        /// seconds at 0.016 per frame fires on the 32nd tick.
        /// </summary>
        private int TickDelayedGameEvents()
        {
            // Expired events are first collected in a separate list, so the queue is not changed
            // while it is being enumerated.
            List<DelayedGameEvent> toRemove = new List<DelayedGameEvent>();

            foreach (DelayedGameEvent e in delayedGameEvents)
            {
                e.fRemainingTime -= (float)frameDeltaTime;
                if (e.fRemainingTime <= 0.0f)
                {
                    toRemove.Add(e);
                }
            }

            // Firing from the collected list lets a launched power or loot toss add new delayed
            // events to the queue without breaking this loop.
            foreach (DelayedGameEvent done in toRemove)
            {
                // One event can carry several payloads; each one that is set fires in this order:
                // power, then treasure, then the death flag.
                if (done.power != null)
                {
                    done.power.LaunchSpecialPower(done.caster, done.startLoc, done.endLoc, this);
                }
                

                if (done.treasureToDrop != null)
                {
                    dmUtilities.TossLoot(done.startLoc, done.endLoc, done.treasureToDrop);
                }

                // The death flag takes every creature out of its suspended death state and clears
                // bPreventDeath on all its status effects, so those creatures can die again.
                if (done.bSendDeathFlagToActors)
                {
                    foreach (dmActor a in allUpdateActors)
                    {
                        if (a is dmCreature)
                        {
                            dmCreature c = a as dmCreature;
                            if (c.bInSuspendedDeathCinemaState)
                            {
                                c.bInSuspendedDeathCinemaState = false;

                                foreach (dmStatusEffect s in c.statusEffects)
                                {
                                    s.bPreventDeath = false;
                                }
                            }
                        }
                    }
                }
            }

            // Removes every event whose time has run out, including those just fired.
            delayedGameEvents.RemoveAll(d => d.fRemainingTime <= 0.0f);

            return delayedGameEvents.Count;
        }
    }
}
