/*
 * Holds the save-game records for past characters and for map locations, and writes each to XML
 * and reads it back. Every reader pulls its elements by position rather than by name, so the read
 * order must match the write order field for field. Town and dungeon entries write their own
 * element first and then call the base class, which writes the shared GazetteerLocationEntry
 * element; reading follows the same order. Fields added in later save formats are read only when
 * the save's gazetteer version is new enough, and older saves get a fixed default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Xml;
using System.Runtime.CompilerServices;
namespace DungeonMans
{
    /// <summary>
    /// The RecordOfPlayerCharacter is a record of a character that was either controlled by the player, or
    /// generated for the world.
    /// </summary>      
    public class RecordOfPlayerCharacter
    {
        public string strName;
        public bool bIsHero;    // When false we're talking about a bad guy
        public bool bIsAlive;
        public int iFinalLevel;
        public string strClassName;
        public string strDeathLocation;
        public bool bIsUsedInWorld; // stops multiple of the same RecofPC from spawning
        public string strHeroSprite;
        public bool bHasBeenCollectedByFutureGraduate;
        public string strEnemyRival; // string name of who they fought with.
        public int iDeathLocation_GDE_ID;   // to easily determine where this hero died
        public int iDeathLocation_Floor; // 0 = not used.  
        public string strWeaponArchOnDeath;
        public string strArmorArcOnDeath;
        public List<string> strAcademyItemArcs; // this hero's signature academy items.
       
        /// <summary>
        /// Archetype name of the hero's best mastery.
        /// </summary>
        public string strBestMasteryArc; 

        /// <summary>
        /// Name of the dungeonmans who is trying to avenge this character.
        /// </summary>
        public string strDungeonmansWhoIsTryingToAvengeMe;

        
        /// <summary>
        /// Teachers are spawned in the academy and have mastery in a given subject.
        /// </summary>
        public bool bIsTeacher;

        /// <summary>
        /// Retired is another type of alive.  It represents someone who's moved away and started a new life elsewhere.  
        /// </summary>
        public bool bRetired;

        // Constructor
        public RecordOfPlayerCharacter()
        {
            // The sprite starts as an empty string rather than null because WriteToSaveGame calls
            // ToString on it, which would throw on null.
            strHeroSprite = "";
            strAcademyItemArcs = new List<string>();
        }
        #region SAVE FUNCTION


        /// <summary>
        /// Element order here is the contract with ReadFromSaveGame, which reads by position;
        /// adding, removing or reordering an element means changing both methods and gating the new
        /// read on a save version.
        /// </summary>
        public void WriteToSaveGame(XmlWriter writer, dmGame theGame)
        {
            writer.WriteStartElement("RecordOfPlayerCharacter");

            writer.WriteElementString("name", strName);
            writer.WriteElementString("hero", bIsHero.ToString());
            writer.WriteElementString("alive", bIsAlive.ToString());
            writer.WriteElementString("level", iFinalLevel.ToString());
            writer.WriteElementString("class", strClassName);
            writer.WriteElementString("deathloc", strDeathLocation);
            writer.WriteElementString("used", bIsUsedInWorld.ToString());
            writer.WriteElementString("herosprite", strHeroSprite.ToString());
            writer.WriteElementString("deathloc_gde", iDeathLocation_GDE_ID.ToString());
            writer.WriteElementString("deathloc_floor", iDeathLocation_Floor.ToString());
            writer.WriteElementString("deathweaponarc", strWeaponArchOnDeath);
            writer.WriteElementString("deatharmorarc", strArmorArcOnDeath);
            writer.WriteElementString("bestmasteryarc", strBestMasteryArc);
            // These booleans are lowercased because ReadFromSaveGame reads them with
            // ReadElementContentAsBoolean, which accepts the XML forms "true"/"false" but not
            // "True"/"False". Booleans written without lowercasing are read back through
            // dmUtilities.ParseBoolean instead.
            writer.WriteElementString("bcollected", bHasBeenCollectedByFutureGraduate.ToString().ToLowerInvariant());
            writer.WriteElementString("rival", strEnemyRival);
            writer.WriteElementString("isteacher", bIsTeacher.ToString().ToLowerInvariant());

            // The count is written before the items so the reader knows how many academyitem_N
            // elements to consume; the per-index element names are not checked when reading.
            int numAcademyItems = strAcademyItemArcs.Count;
            writer.WriteElementString("numacademyitems", numAcademyItems.ToString());
            for (int i = 0; i < numAcademyItems; ++i)
            {
                writer.WriteElementString("academyitem_" + i.ToString(), strAcademyItemArcs[i]);
            }

            writer.WriteElementString("retired", bRetired.ToString().ToLowerInvariant());

            writer.WriteEndElement();
        }

        #endregion

        #region LOAD FUNCTION


        /// <summary>
        /// Each field is read in exactly the order WriteToSaveGame wrote it. A missing or extra
        /// element shifts every later read and usually makes a typed read throw.
        /// </summary>
        public void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            reader.ReadStartElement();

            strName = reader.ReadElementContentAsString();
            bIsHero = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
            bIsAlive = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
            iFinalLevel = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
            strClassName = reader.ReadElementContentAsString();
            strDeathLocation = reader.ReadElementContentAsString();
            bIsUsedInWorld = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
            strHeroSprite = reader.ReadElementContentAsString();
            // The two death-location numbers are read as typed ints, so an empty or non-numeric
            // element throws here.
            iDeathLocation_GDE_ID = reader.ReadElementContentAsInt();
            iDeathLocation_Floor = reader.ReadElementContentAsInt();
            strWeaponArchOnDeath = reader.ReadElementContentAsString();
            strArmorArcOnDeath = reader.ReadElementContentAsString();
            strBestMasteryArc = reader.ReadElementContentAsString();
            bHasBeenCollectedByFutureGraduate = reader.ReadElementContentAsBoolean();
            strEnemyRival = reader.ReadElementContentAsString();
            bIsTeacher = reader.ReadElementContentAsBoolean();
            int numAcademyItems = reader.ReadElementContentAsInt();
            // The list is replaced rather than appended to, so reading into a reused record does
            // not keep items from a previous load.
            strAcademyItemArcs = new List<string>();
            for (int i = 0; i < numAcademyItems; ++i)
            {
                strAcademyItemArcs.Add(reader.ReadElementContentAsString());
            }
            // Saves older than the retirement version have no "retired" element. Reading it anyway
            // would consume the closing tag, so for those saves bRetired keeps its default of
            // false.
            if (theGame.Global_GazetteerVersionInSaveFile >= DungeonmansGazetteerVersions.V_10_RETIREMENT)
            {
                bRetired = reader.ReadElementContentAsBoolean();
            }
            reader.ReadEndElement();
        }
        #endregion

    }

    /// <summary>
    /// Shared data for any place on the overworld map. It is also the base that town and dungeon
    /// entries extend with their own save element.
    /// </summary>
    public class GazetteerLocationEntry
    {
        public string strLocationName;
        public LocValue location;
        public bool bVisitedByHero;
        public LocationStatus status;
        public int iTempSortingValue;   //not saved/loaded.  Only used for sorting gazetteer entries by distance.
        public int iThreatLevel;  // how dangerous is this area?
        public bool bNeedsToBeAddedToOverworld;
        public bool bNeedsToBeRemovedFromGame; 

        /// <summary>
        /// Written first in the base element and read back first, so it must stay the first field
        /// in both methods.
        /// </summary>
        public int id;


        public GazetteerLocationEntry()
        {

        }

        #region SAVE FUNCTION
        /// <summary>
        /// Writes the generic details of the entry.  The sub-classes write their own element first and then call this.
        /// </summary>
        public virtual void WriteToSaveGame(XmlWriter writer, dmGame theGame)
        {
            // The base element is written after any subclass element. Loading relies on that order
            // because the subclass reader consumes its own element before calling the base reader.
            writer.WriteStartElement("GazetteerLocationEntry");
            
            writer.WriteElementString("id", id.ToString());
            writer.WriteElementString("strName", strLocationName.ToString());
            // The location writes its own XML in the middle of this element, so its read
            // counterpart must be called at the same point when loading.
            location.WriteToXMLFile(ref writer);
            writer.WriteElementString("bVisited", bVisitedByHero.ToString().ToLowerInvariant());
            // The status is stored as the enum member's name and parsed back with Enum.Parse, so
            // renaming a LocationStatus member stops older saves from loading; an unknown name
            // throws.
            writer.WriteElementString("status", status.ToString());
            writer.WriteElementString("needstobeaddedtooverworld", bNeedsToBeAddedToOverworld.ToString().ToLowerInvariant());
            writer.WriteElementString("needstoberemoved", bNeedsToBeRemovedFromGame.ToString().ToLowerInvariant());
            writer.WriteElementString("threatlevel", iThreatLevel.ToString());


            writer.WriteEndElement();

        }


        #endregion

        #region LOAD FUNCTION 
        public virtual void ReadFromSaveGame(XmlReader reader, dmGame theGame, DungeonmansGazetteerVersions saveVersion)
        {
            // When the reader is not on a GazetteerLocationEntry element, nothing is read and
            // every field keeps its current value.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "GazetteerLocationEntry")
            {
                reader.ReadStartElement();
                
                
                id = reader.ReadElementContentAsInt();
                strLocationName = reader.ReadElementContentAsString();
                location.ReadFromXMLFile(reader);
                bVisitedByHero = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                status = (LocationStatus)System.Enum.Parse(typeof(LocationStatus), reader.ReadElementContentAsString());
                bNeedsToBeAddedToOverworld = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bNeedsToBeRemovedFromGame = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                // Saves older than the threat-level version have no "threatlevel" element, so they
                // get a threat of 1 instead of reading the next element.
                if (saveVersion >= DungeonmansGazetteerVersions.V_04_LOCATION_THREAT)
                {
                    iThreatLevel = reader.ReadElementContentAsInt();
                }
                else
                {
                    iThreatLevel = 1;
                }


                reader.ReadEndElement();
            }
        }

        #endregion

  
        #region UTIL


        /// <summary>
        /// Called after loading so a subclass can resolve anything that needs other loaded objects;
        /// the base version does nothing.
        /// </summary>
        public virtual void PostLoadCleanup(dmGame theGame)
        { }


        /// <summary>
        /// Creates a string that shows exploration status using evlatro-fonts...
        /// 
        /// ^1(՞ ɡ ں !)^7
        /// ^1(_) Undiscovered
        /// 
        /// ^5(࣬ ࢷ )^7
        /// ^5- Rumored
        ///
        /// ^o(ԣ !)^7
        /// ^o- Unvisited but seen
        /// 
        /// ^2(Ϗ ذ ۀ )^7
        /// ^2- Cleared
        /// 
        /// ^1(՞ ҩ ̼ !)^7
        /// ^1- Unavenged
        /// 
        /// ^3(ॠ \u0896 Ģ )^7
        /// ^3- Visited
        /// </summary>
        /// <returns></returns>
        public virtual string GetExplorationStatusString()
        {
            // Each known status maps to a colour code, a fixed glyph group and the default colour
            // code that ends the colouring. Any status without a case leaves this null, so callers
            // get null back.
            string retStr = null;
            switch (status)
            {
                case LocationStatus.undiscovered:
                    retStr = Utilities.CRED_COLORCODE + "(՞ ɡ ں !)" + Utilities.CDEFAULT_COLORCODE;
                    break;
                case LocationStatus.rumored:
                    retStr = Utilities.CBLUE_COLORCODE + "(࣬ ࢷ )" + Utilities.CDEFAULT_COLORCODE;
                    break;
                case LocationStatus.unvisited_but_seen:
                    retStr = Utilities.CORANGE_COLORCODE + "(ԣ !)" + Utilities.CDEFAULT_COLORCODE;
                    break;
                case LocationStatus.cleared:
                    retStr = Utilities.CGREEN_COLORCODE + "(Ϗ ذ ۀ )" + Utilities.CDEFAULT_COLORCODE;
                    break;
                case LocationStatus.unavenged:
                    retStr = Utilities.CRED_COLORCODE + "(՞ ҩ ̼ !)" + Utilities.CDEFAULT_COLORCODE;
                    break;
                case LocationStatus.visited:
                    retStr = Utilities.CORANGEBROWN_COLORCODE + "(ॠ \u0896 Ģ )" + Utilities.CDEFAULT_COLORCODE;
                    break;
            }

            return retStr;
        }
        #endregion
    }

    /// <summary>
    /// Adds town-specific state, saved in a "dmGazetteerTownEntry" element that comes just before
    /// the shared base element.
    /// </summary>
    public class GazetteerTownEntry : GazetteerLocationEntry
    {
        public string townArchetype;

        /// <summary>
        /// Name of the menace threatening this town, if any.
        /// </summary>
        public string strMonsterMenace;
        /// <summary>
        /// Only the menace's name is written by WriteToSaveGame; this object is not part of the
        /// town's save element.
        /// </summary>
        public dmMenace menace;

        /// <summary>
        /// Current shop level of the town.
        /// </summary>
        public int iShopLevel;

        /// <summary>
        /// The highest shop level the town has reached.
        /// </summary>
        public int iMaxShopLevel;


        /// <summary>
        /// Name of the hero who brought the town its greatest prosperity.
        /// </summary>
        public string heroWhoBroughtMaximumProsperity;


        public override void WriteToSaveGame(XmlWriter writer, dmGame theGame)
        {


            // townArchetype has ToString called on it, so it must be non-null when saving.
            writer.WriteStartElement("dmGazetteerTownEntry");
            #region SPECIFIC BITS

            writer.WriteElementString("townArchetype", townArchetype.ToString());

            // A null menace is written as the literal "none". Loading reads that text back, so
            // after a save and load the field holds "none" instead of null.
            if (strMonsterMenace == null)
            {
                writer.WriteElementString("Menace", "none");
            }
            else
            {
                writer.WriteElementString("Menace", strMonsterMenace);
            }

            writer.WriteElementString("shoplevel", iShopLevel.ToString());
            writer.WriteElementString("maxshoplevel", iMaxShopLevel.ToString());
            writer.WriteElementString("herostatue", heroWhoBroughtMaximumProsperity);
            writer.WriteEndElement();
            #endregion
            // Must run after the town element is closed, because loading reads the town element
            // first and the base element second.
            base.WriteToSaveGame(writer, theGame);
        }


        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame, DungeonmansGazetteerVersions saveVersion)
        {
            // If the reader is not on the town element, the town fields are skipped, but the base
            // reader still runs on the current node.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmGazetteerTownEntry")
            {
                #region SPECIFIC BITS
                reader.ReadStartElement();
                townArchetype = reader.ReadElementContentAsString();
                strMonsterMenace = reader.ReadElementContentAsString();
                iShopLevel = reader.ReadElementContentAsInt();
                iMaxShopLevel = reader.ReadElementContentAsInt();
                // Saves older than the hero-statue version have no "herostatue" element, so the
                // name defaults to an empty string.
                if (saveVersion >= DungeonmansGazetteerVersions.V_03_HEROSTATUETOWN)
                {
                    heroWhoBroughtMaximumProsperity = reader.ReadElementContentAsString();
                }
                else
                {
                    heroWhoBroughtMaximumProsperity = "";
                }


                reader.ReadEndElement();
                #endregion
            }
            base.ReadFromSaveGame(reader, theGame, saveVersion);
        }


        public override void PostLoadCleanup(dmGame theGame)
        {

        }

    }

    /// <summary>
    /// Adds dungeon-specific state, saved in a "dmGazetteerDungeonEntry" element that comes just
    /// before the shared base element.
    /// </summary>
    public class GazetteerDungeonEntry : GazetteerLocationEntry
    {
        public string dungeonArchetype;
        public string strMonsterMenace;
        public string strMenacedTownName; // Name of a town archetype that this dungeon menaces.

        public string strNameOfDungeonBoss;
        public string strArchetypeOfDungeonBoss; 
        /// <summary>
        /// May be null in memory. Saving writes a null list as a count of 0, and loading always
        /// creates a list, so it is never null after a load.
        /// </summary>
        public List<string> strDefeatedDungeonmens;

        public int numFloors;

        /// <summary>
        /// The Down Stairway count on each floor allows us to have areas that never have a stairway OR have a double stair set.
        /// </summary>
        public int[] downStairwaysOnFloor;
        public bool bCanBeClaimedByDmansKiller;
        public bool bBossDefeated;



        /// <summary>
        /// Dungeons that have no spawned menaces and a dead boss count as cleared.
        /// </summary>
        public bool bAreaCleared;

        public int baseThreat;

        public string strEntryFlavorText; // stored here for permanent access



        public override void WriteToSaveGame(XmlWriter writer, dmGame theGame)
        {
            // dungeonArchetype has ToString called on it, so it must be non-null when saving.
            writer.WriteStartElement("dmGazetteerDungeonEntry");
            #region SPECIFIC BITS

            writer.WriteElementString("DungeonArch", this.dungeonArchetype.ToString());

            writer.WriteElementString("Menace", strMonsterMenace);

            writer.WriteElementString("bossname", this.strNameOfDungeonBoss); 
            writer.WriteElementString("bossarch", this.strArchetypeOfDungeonBoss); 

            

            // Dungeonmens
            int numDefeatedDungeonmen;
            // Each defeated name is written as a "d" element after the count. The reader takes
            // exactly that many elements, so the count and the loop must agree.
            if (strDefeatedDungeonmens != null)
            {
                writer.WriteElementString("numdefeateddungeonmen", strDefeatedDungeonmens.Count.ToString());
                for (numDefeatedDungeonmen = 0; numDefeatedDungeonmen < strDefeatedDungeonmens.Count; ++numDefeatedDungeonmen)
                {
                    writer.WriteElementString("d", strDefeatedDungeonmens[numDefeatedDungeonmen]);
                }
            }
            else
            {
                writer.WriteElementString("numdefeateddungeonmen", "0");
            }
            
            // Floors
            writer.WriteElementString("numfloors", numFloors.ToString());
            int numFloor;
            // One "f" element per floor, holding that floor's down-stairway count.
            // downStairwaysOnFloor must have at least numFloors entries here or the index throws.
            for (numFloor = 0; numFloor < this.numFloors; ++numFloor)
            {
                writer.WriteElementString("f", downStairwaysOnFloor[numFloor].ToString()); 
            }
            // Lowercased so ReadElementContentAsBoolean can parse these on load.
            writer.WriteElementString("bossdefeated", bBossDefeated.ToString().ToLowerInvariant());
            writer.WriteElementString("areaclear", bAreaCleared.ToString().ToLowerInvariant());
            writer.WriteElementString("canbeclaimed", bCanBeClaimedByDmansKiller.ToString().ToLowerInvariant()); 



            writer.WriteElementString("basethreat", this.baseThreat.ToString()); 

            
            
            writer.WriteElementString("entryflavor", this.strEntryFlavorText);
           
            writer.WriteEndElement();
            #endregion
            // Written after the dungeon element is closed, matching the order ReadFromSaveGame
            // expects.
            base.WriteToSaveGame(writer, theGame);


        }


        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame, DungeonmansGazetteerVersions saveVersion)
        {

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmGazetteerDungeonEntry")
            {
                #region SPECIFIC BITS

                reader.ReadStartElement();
                dungeonArchetype = reader.ReadElementContentAsString();
                strMonsterMenace = reader.ReadElementContentAsString();
                strNameOfDungeonBoss = reader.ReadElementContentAsString();
                strArchetypeOfDungeonBoss = reader.ReadElementContentAsString();

                // Dungeonmens
                int numDefeatedDungeonmen = reader.ReadElementContentAsInt();
                // Rebuilt from scratch on every load, using the count read just before, for
                // example 2 followed by two "d" elements.
                strDefeatedDungeonmens = new List<string>();
                int iLoop;
                for (iLoop = 0; iLoop < numDefeatedDungeonmen; ++iLoop)
                {
                    strDefeatedDungeonmens.Add(reader.ReadElementContentAsString());
                }

                
                numFloors = reader.ReadElementContentAsInt();
                // The array is sized from the saved floor count. For numFloors 3, three "f" values
                // fill indices 0 to 2.
                downStairwaysOnFloor = new int[numFloors];
                int numFloor;
                for (numFloor = 0; numFloor < this.numFloors; ++numFloor)
                {
                    downStairwaysOnFloor[numFloor] = reader.ReadElementContentAsInt();
                }
                bBossDefeated = reader.ReadElementContentAsBoolean();
                bAreaCleared = reader.ReadElementContentAsBoolean();
                bCanBeClaimedByDmansKiller = reader.ReadElementContentAsBoolean();
                baseThreat = reader.ReadElementContentAsInt();

                
                strEntryFlavorText = reader.ReadElementContentAsString();

                reader.ReadEndElement();
                #endregion
            }
                
            // The base reader runs whether or not the dungeon element was present, as in the town
            // entry.
            base.ReadFromSaveGame(reader, theGame, saveVersion);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {

        }




    }

}
