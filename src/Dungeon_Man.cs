/*
 * Defines combat and world pieces of the game: an ordering for status effects, a holder for
 * derived battle numbers, special actors, an open plains encounter map, a hand-built boss lair and
 * two particle effects. Usable actors keep a list of owner actors who can refuse their use. An inn
 * bed heals whoever uses it, and a hero walking into a blocking usable actor either attacks it or
 * uses it. Owners are saved as IDs: ReadFromSaveGame stores the IDs, and PostLoadCleanup later
 * turns them back into actor references. Both maps fill every tile from a terrain archetype, then
 * place actors, then apply lighting or variants.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Runtime.InteropServices;
using Proc = DungeonMans.dmObject.Proc;

namespace DungeonMans
{
    /// <summary>
    /// Orders status effects by iPriority in ascending order, so sorting a list with it puts the
    /// lowest priority first; equal priorities compare as 0, and List.Sort does not keep their
    /// original relative order.
    /// </summary>
    public class StatusEffectSorter : IComparer<dmStatusEffect> 
    {
        public int Compare(dmStatusEffect x, dmStatusEffect y) 
        {
            // Example: priorities 5 and 2 return 1, so the effect with 5 sorts after the one with
            // 2.
            if(x.iPriority > y.iPriority)
            {
                return 1;
            }
            if (x.iPriority < y.iPriority)
            {
                return -1;
            }
            return 0;
        }
    }
    /// <summary>
    /// Plain holder of combat numbers and event script lists. Callers read and write the fields
    /// directly.
    /// </summary>
    public class CachedBattleData
    {
        public bool bCacheIsDirty;

        public int iMeleeHit;
        public int iOffhandMeleeHit;
        public int iSpellHit;
        public int iRangedHit;
        public int iDefeatArmor;
        public int iDefeatBlock;
        public int iDefeatParry;
        public int iBlock;
        public int iParry;
        public int iDodge;
        public int iArmor;
        public int iSpellPower;
        public int iMainHandAverageDamage;
        public int iOffHandAverageDamage;
        public int iRangedAverageDamage;
        public int iCritChance;
        public int iHealthChangePerTurn;
        public int iStaminaChangePerTurn;
        public int iManaChangePerTurn;
        public int iAPBonus;
        public float fAPModifier;
        public int iSecondaryRangedAttacks;
        public int iSecondaryMeleeAttacks;
        public int iBaseHealthBonus;
        public float fAdjustCoinMod;
        public float fPreventForcedMove; //when greater than zero, one cannot be the target of any forced movement
        public float on_hit_vamp_health;
        public float on_hit_vamp_stam;
        public float on_hit_vamp_mana;
        public int on_hit_gain_ire;
        public float on_kill_restore_health;
        public float on_kill_restore_stam;
        public float on_kill_restore_mana;
        public float fStamCostReduction;
        public float fManaCostReduction;
        public float fBaseHealthIncrease;
        public List<string> strOnBlockScripts;
        public List<string> strOnDealCritScripts;
        public List<string> strOnDieScripts;
        public List<string> strOnDodgeScripts;
        public List<string> strOnParryScripts;
        public List<string> strOnSoakScripts;
        public List<string> strOnTakeCritScripts;
        public List<string> strOnTakeHitScripts;
        public List<string> strOnKillTargetScripts;

        public List<string> strEvaluateHitScripts;
        public List<string> strGrantedPowers;
        public List<dmPowerModifier> powerModifiers;
        public List<Proc> procsOnSuccessfulHit;
        public List<Proc> procsOnTakeDamage;
        public bool bSpecialBleedImmunity;
        public bool bSpecialPoisonImmunity;

        /// <summary>
        /// Creates the string and power-modifier lists empty; procsOnSuccessfulHit and
        /// procsOnTakeDamage are not created by this constructor.
        /// </summary>
        public CachedBattleData()
        {
            strOnBlockScripts = new List<string>();
            strOnDealCritScripts = new List<string>();
            strOnDieScripts = new List<string>();
            strOnDodgeScripts = new List<string>();
            strOnParryScripts = new List<string>();
            strOnSoakScripts = new List<string>();
            strOnTakeCritScripts = new List<string>();
            strOnTakeHitScripts = new List<string>();
            strEvaluateHitScripts = new List<string>();
            strOnKillTargetScripts = new List<string>();
            strGrantedPowers = new List<string>();
            powerModifiers = new List<dmPowerModifier>();
        }
        /// <summary>
        /// Copies every numeric and flag field except bCacheIsDirty, so a copy starts with that
        /// flag false.
        /// </summary>
        public CachedBattleData(CachedBattleData copy)
        {
            iMeleeHit = copy.iMeleeHit;
            iOffhandMeleeHit = copy.iOffhandMeleeHit;
            iSpellHit = copy.iSpellHit;
            iRangedHit = copy.iRangedHit;
            iDefeatArmor = copy.iDefeatArmor;
            iDefeatBlock = copy.iDefeatBlock;
            iDefeatParry = copy.iDefeatParry;
            iBlock = copy.iBlock;
            iParry = copy.iParry;
            iDodge = copy.iDodge;
            iArmor = copy.iArmor;
            iCritChance = copy.iCritChance;
            iBaseHealthBonus = copy.iBaseHealthBonus;
            iSecondaryMeleeAttacks = copy.iSecondaryMeleeAttacks;
            iSecondaryRangedAttacks = copy.iSecondaryRangedAttacks;
            iHealthChangePerTurn = copy.iHealthChangePerTurn;
            iStaminaChangePerTurn = copy.iStaminaChangePerTurn;
            iManaChangePerTurn = copy.iManaChangePerTurn;
            iAPBonus = copy.iAPBonus;
            fAPModifier = copy.fAPModifier;
            iSpellPower = copy.iSpellPower;
            iMainHandAverageDamage = copy.iMainHandAverageDamage;
            iOffHandAverageDamage = copy.iOffHandAverageDamage;
            iRangedAverageDamage = copy.iRangedAverageDamage;
            fAdjustCoinMod = copy.fAdjustCoinMod;
            fPreventForcedMove = copy.fPreventForcedMove;
            on_hit_vamp_health = copy.on_hit_vamp_health;
            on_hit_vamp_stam = copy.on_hit_vamp_stam;
            on_hit_vamp_mana = copy.on_hit_vamp_mana;
            on_hit_gain_ire = copy.on_hit_gain_ire;
            on_kill_restore_health = copy.on_kill_restore_health;
            on_kill_restore_stam = copy.on_kill_restore_stam;
            on_kill_restore_mana = copy.on_kill_restore_mana;
            fBaseHealthIncrease = copy.fBaseHealthIncrease;
            fManaCostReduction = copy.fManaCostReduction;
            fStamCostReduction = copy.fStamCostReduction;
            // Each list is newly created rather than shared, so later adds or removals on the copy
            // never change the source's lists; contents are then filled from the source through
            // dmUtilities.AddAllItemsFrom.
            strOnBlockScripts = new List<string>();
            strOnDealCritScripts = new List<string>();
            strOnDieScripts = new List<string>();
            strOnDodgeScripts = new List<string>();
            strOnParryScripts = new List<string>();
            strOnSoakScripts = new List<string>();
            strOnTakeCritScripts = new List<string>();
            strOnTakeHitScripts = new List<string>();
            strEvaluateHitScripts = new List<string>();
            strGrantedPowers = new List<string>();
            strOnKillTargetScripts = new List<string>();
            procsOnSuccessfulHit = new List<Proc>();
            procsOnTakeDamage = new List<Proc>();
            powerModifiers = new List<dmPowerModifier>();

            dmUtilities.AddAllItemsFrom(strOnBlockScripts, copy.strOnBlockScripts);
            dmUtilities.AddAllItemsFrom(strOnDealCritScripts, copy.strOnDealCritScripts);
            dmUtilities.AddAllItemsFrom(strOnDieScripts, copy.strOnDieScripts);
            dmUtilities.AddAllItemsFrom(strOnDodgeScripts, copy.strOnDodgeScripts);
            dmUtilities.AddAllItemsFrom(strOnParryScripts, copy.strOnParryScripts);
            dmUtilities.AddAllItemsFrom(strOnSoakScripts, copy.strOnSoakScripts);
            dmUtilities.AddAllItemsFrom(strOnTakeCritScripts, copy.strOnTakeCritScripts);
            dmUtilities.AddAllItemsFrom(strOnTakeHitScripts, copy.strOnTakeHitScripts);
            dmUtilities.AddAllItemsFrom(strEvaluateHitScripts, copy.strEvaluateHitScripts);
            dmUtilities.AddAllItemsFrom(strOnKillTargetScripts, copy.strOnKillTargetScripts);
            dmUtilities.AddAllItemsFrom(strGrantedPowers, copy.strGrantedPowers);
            dmUtilities.AddAllItemsFrom(procsOnSuccessfulHit, copy.procsOnSuccessfulHit);
            dmUtilities.AddAllItemsFrom(procsOnTakeDamage, copy.procsOnTakeDamage);
            dmUtilities.AddAllItemsFrom(powerModifiers, copy.powerModifiers);
            bSpecialBleedImmunity = copy.bSpecialBleedImmunity;
            bSpecialPoisonImmunity = copy.bSpecialPoisonImmunity;
        } 

    }

    public class dmObstacleCreature : dmCreature
    {
        // a subclass of the dmCreature so that they are drawn later than monsters
        public bool bBlockingAPathSomewhere;

        /// <summary>
        /// Resetting before, not after, the base call means the base update always starts from zero
        /// action points on every tick, whatever was granted earlier.
        /// </summary>
        public override void Update(dmGame theGame)
        {
            iCurrentAP = 0; //never have AP. Messy hack, but hey
            base.Update(theGame);
        }
    }

    /// <summary>
    /// An actor the player or monsters can use. Any owner in actorsWhoOwnMe can refuse a use, and
    /// the inn bed flag turns a use into a full heal.
    /// </summary>
    public class dmUsableActor : dmUpdateActor
    {
        /// <summary>
        /// Live owner references. Filled by PostLoadCleanup after a load, from the IDs in
        /// iOwningActorIDs.
        /// </summary>
        public List<dmActor> actorsWhoOwnMe;
        /// <summary>
        /// Owner IDs read from a save. This list stays null until ReadFromSaveGame finds a
        /// dmUsableActor element, which is why PostLoadCleanup checks it for null.
        /// </summary>
        public List<int> iOwningActorIDs;
        public bool bInnBed;
        /// <summary>
        /// Copied from the archetype's bCanTakeDamage in InitFromArchetype; it decides in
        /// EncroachedBy whether a hero attacks this actor or uses it.
        /// </summary>
        public bool bCanBeTargetedByPlayerPowers;


        public dmUsableActor()
        {
            actorsWhoOwnMe = new List<dmActor>();
            bNeedPostLoadCleanup = false;
        }
        
        /// <summary>
        /// Writes a dmUsableActor element with the owner count, then one element per owner holding
        /// its ID. The base data follows after the element closes, which is the order
        /// ReadFromSaveGame expects. Example: owners 4 and 9 give numActorsWhoOwn 2, owningactor4 4
        /// and owningactor9 9.
        /// </summary>
        public override void WriteToSaveGame(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("dmUsableActor");
            writer.WriteElementString("numActorsWhoOwn",actorsWhoOwnMe.Count.ToString());
            foreach (dmActor actor in actorsWhoOwnMe)
            {
                writer.WriteElementString("owningactor" + actor.m_id, actor.m_id.ToString());
            }
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Reads the element back in the order it was written. ReadElementContentAsInt takes each
        /// element's content whatever its name, so the owner elements named by ID need no name
        /// matching. If the reader is not on a dmUsableActor element, no IDs are read and reading
        /// goes straight to the base.
        /// </summary>
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element &&
                              (reader.Name == "dmUsableActor"))  //if the name is the same
            {
                // Steps past the start tag so the first ReadElementContentAsInt lands on the count
                // element.
                reader.Read();

                // Marks the actor so PostLoadCleanup runs later and turns the stored IDs into
                // actors.
                bNeedPostLoadCleanup = true;
                iOwningActorIDs = new List<int>();
                int iNumOwningActors = reader.ReadElementContentAsInt();
                for (int i = 0; i < iNumOwningActors; i++)
                {
                    iOwningActorIDs.Add(reader.ReadElementContentAsInt());
                }
                // Consumes the closing tag so the base class starts reading at the element that
                // follows, matching the write order.
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }



        /// <summary>
        /// Returns false as soon as one owner's AllowObjectToBeUsed returns false, before any
        /// healing happens. With no owners, the use always goes ahead. An inn bed restores any user
        /// to maxHealth, but only the hero (theGame.dungeonMans) gets the dialog, whose text adds
        /// strPlayerName to a fixed string.
        /// </summary>
        public virtual bool UsedByActor(dmActor user,dmGame theGame)
        {
            foreach (dmActor actor in actorsWhoOwnMe)
            {
                if (actor.AllowObjectToBeUsed(this, user, theGame) == false)
                {
                    return false;
                }
            }

            //healing ER ACT
            if (bInnBed)
            {
                user.health = user.maxHealth;

                //cue the speech
                if (user == theGame.dungeonMans)
                { 
                    dmDialogBox newDia = new dmDialogBox(this,
                        "ټ ߬ " + theGame.strPlayerName + "");
                    theGame.SpawnDialog(newDia);

                }
            }
            // ok! you can use.
            return true;
        }

        /// <summary>
        /// Hero powers can target this actor only when the archetype allowed it to take damage.
        /// </summary>
        public override bool CanBeTargetedAndDamagedByHero()
        {
            return bCanBeTargetedByPlayerPowers; 
        }

        /// <summary>
        /// Looks up each stored ID among the game actors and appends the actors it finds to
        /// actorsWhoOwnMe, without clearing that list first. IDs with no matching actor are
        /// skipped, so only owners that already exist when this runs are linked.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            if(iOwningActorIDs != null)
            foreach (int id in iOwningActorIDs)
            {
            dmActor foundActor = dmUtilities.GetGameActorByID( id);
            if (foundActor != null)
                actorsWhoOwnMe.Add(foundActor);
            }


 	        base.PostLoadCleanup(theGame);
            // Cleared after the base cleanup, so the flag stays set until both levels have
            // finished.
            bNeedPostLoadCleanup = false;
        }


        /// <summary>
        /// Cases: a hero against a blocking actor attacks it if it is targetable, otherwise uses
        /// it, and in both cases returns false without the base logic. A hero against a
        /// non-blocking inn bed uses it and then falls through to the base. Any other encroacher
        /// gets the base result only. Example: a monster walking into a blocking bed reaches only
        /// base.EncroachedBy.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            //block tile entry may mean one of two things for usable objects
            //we want to attack wheen anything other than a player gets near, but we
            //want a player to interact with us (ie trigger text) before crunching up.
            if (encroacher is dmHero && bBlockTileEntry)
            {
                dmHero player = (dmHero)encroacher;

                // if I can be attacked, do so instead of useing myself.
                if (bCanBeTargetedByPlayerPowers)
                {
                    // When equipment index 7 holds a dmWeapon, that weapon is passed to
                    // MeleeAttack; otherwise the overload without a weapon is used.
                    if ((player.equippedItems[7] != null)
                        && (player.equippedItems[7] is dmWeapon))
                        dmUtilities.MeleeAttack(player, this, theGame, null, (dmWeapon)player.equippedItems[7]);
                    else
                    {
                        dmUtilities.MeleeAttack(encroacher, this, theGame, null);
                    }
                    return false;
                }
                else
                {
                    UsedByActor(encroacher, theGame);
                    return false;
                }
            }

            if (encroacher is dmHero && !bBlockTileEntry && bInnBed)
            {
                UsedByActor(encroacher, theGame);
            }
            return base.EncroachedBy(encroacher, theGame);
        }

        public override void SeenBy(dmCreature viewer, dmGame theGame)
        {
            base.SeenBy(viewer, theGame);
        }

        /// <summary>
        /// Walks the definition's key and value pairs from the start. Keys are lowercased so
        /// matching ignores case, and only innbed is handled here; every other key is left for the
        /// base class, which receives the same def.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "innbed":
                        {
                            // The value is lowercased before parsing, so spellings such as TRUE
                            // and True give the same result.
                            bInnBed = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                            break;
                        }
                }
                // Advance is called for every pair, whether the switch matched it or not.
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }


        /// <summary>
        /// The cast throws if the archetype is not a dmUsableActor; the archetype's bCanTakeDamage
        /// becomes bCanBeTargetedByPlayerPowers.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmUsableActor arc = (dmUsableActor)_arc;
            bInnBed = arc.bInnBed;
            bCanBeTargetedByPlayerPowers = arc.bCanTakeDamage;
            base.InitFromArchetype(_arc);
        }
    }

    public class dmBillboard : dmUsableActor
    {
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // The same amount is subtracted after the base draw, so the renderer's value is
            // restored for the actors drawn after this one.
            theRenderer.fForcedDrawSortValue += 0.005f; //forcibly instruct that this just be drawn a hair's width after whatever it was on.
            base.DrawActor(theGame, theRenderer);
            theRenderer.fForcedDrawSortValue -= 0.005f;
        }
    }


    /// <summary>
    /// A fixed 40 by 40 open grass map with scattered props, a gateway in the corner and encounters
    /// placed at fixed and random spots.
    /// </summary>
    public class dmOutdoorEncounter_Plains : dmOutdoorEncounter
   {
       /// <summary>
       /// Every tile counts as floor on this map, whatever it holds.
       /// </summary>
       public override bool IsFloorTile(WorldTile checkTile)
       {
           return true;
       }


        public override void InitializeFromData(dmGame theGame)
        {
            // The size is set before the base call, so the base sees 40 by 40 and 1600 tiles.
            iWorldSizeX =  40;
            iWorldSizeY =  40;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }


        /// <summary>
        /// Order of steps: common setup, all tiles as grass, gateway, start point, random props,
        /// encounters, then lighting, variants and render data. Render data comes last so it sees
        /// the final terrain.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, String strAreaName,
                                            int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
            worldTileData = new WorldTile[iMaxTiles];

            //create our basic tiles
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[(int)TerrainType.TT_GRASS]);

                //this is very bad. allow an archetype to simply have the location, for now, because we're never moving anyone
                worldTileData[i].iTileID = i;
                // The index maps row by row: with width 40, index 85 becomes X 5, Y 2.
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;

                //since tile archetypes can be shared, and we want this to persist, we need to manually force these
                worldTileData[i].bExplored = true; //we've been here already for sure.
                worldTileData[i].bHasHeroLOS = true; //or sure as hell can see it now

                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1;

                // Recomputed for every tile after a binary load as well, in ReadFromBinaryFile.
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
            }

            // The exit gateway always sits at tile 0,0, which is empty at this point since props
            // are placed afterwards.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype(@"overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            AddObjectToTile(gatewayOutOfArea, 0, 0);



            // Start condition 0 puts the hero at 5,20; any other value puts the hero at the
            // centre, 20,20.
            if ((int)theGame.oe_startCondition == 0)
            {
                startLocation = new LocValue(5, 20);
            }
            else
                startLocation = new LocValue(20, 20);


           //add some trees n sheit
            for (int i = 0; i < 200; i++)
            {
                int nextX = dmUtilities.RandomInt() % iWorldSizeX;
                int nextY = dmUtilities.RandomInt() % iWorldSizeY;

                WorldTile atThisLocation = GetTile(nextX, nextY);
                if (atThisLocation.IsEmpty())
                {
                    // With a 1d10 roll, 1 or 2 gives a tree, 3 to 6 a bush and 7 to 10 a rock.
                    int randomObject = dmUtilities.RollDice(@"1d10");
                    if (randomObject < 3)
                    {
                        AddTree(nextX, nextY);
                    }
                    else
                        if (randomObject < 7)
                        {
                            SpawnActorProp(atThisLocation, "outdoor_bush");
                        }
                        else
                        {
                            //place a rock
                            SpawnActorProp(atThisLocation, @"outdoor_rock");
                        }
                   }
            }

            //now place encouters
            PlaceEncountersInField();
            

            LightEverything(true);
            ApplyWallAndFloorVariants();

           
            CreateOokRenderDataForTiles();
            GenerateRenderTiles();
        }


        /// <summary>
        /// After the base data is built, every tile gets the same special texture ID. Grass tiles
        /// also get a floor rectangle on the top row of that texture at X 0, 64, 128 or 192.
        /// Example: a RandomInt of 7 gives 7 % 4 = 3, so X is 192.
        /// </summary>
        public override void CreateOokRenderDataForTiles()
        {
            base.CreateOokRenderDataForTiles();
            foreach (WorldTile wt in worldTileData)
            {

                wt.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
                if ((int)wt.iTerrain == (int)TerrainType.TT_GRASS)
                {
                    wt.rectOokFloor.Y =  0 ;
                    wt.rectOokFloor.X = 64 * (dmUtilities.RandomInt() % 4);
                }
            }
        }


             

        /// <summary>
        /// Returns the start point chosen in GenerateWorld, whichever gateway is passed in.
        /// </summary>
        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            //This function is called when we are traveling from area to area.
            return startLocation;
          }

        /// <summary>
        /// The ambush start is fixed at 20,15, five tiles above the centre, whatever the start
        /// condition.
        /// </summary>
        public override LocValue GetAmbushPlayerStart()
        {
             return new LocValue(20, 15);
        }

        /// <summary>
        /// Checks the four tile indices of the square whose upper-left is targetSpace: itself, +1,
        /// +iWorldSizeX and +iWorldSizeX+1. Example: with width 40 and target 85, it checks 85, 86,
        /// 125 and 126.
        /// </summary>
        bool IsClear4x4ForDecal(int targetSpace, List<int> alreadyTurned)
        {
            if (alreadyTurned.Contains(targetSpace)) return false;
            if (alreadyTurned.Contains(targetSpace + 1)) return false;
            if (alreadyTurned.Contains(targetSpace + iWorldSizeX)) return false;
            if (alreadyTurned.Contains(targetSpace + iWorldSizeX+1)) return false;
            return true;        
        }

        

        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);
        }

        /// <summary>
        /// After the base read, each tile's iXVariance is set again by
        /// GetOutdoorWildGrassTileVariance, replacing whatever value it held. The loop expects
        /// worldTileData to have iMaxTiles entries by then.
        /// </summary>
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
            }
        }

       /// <summary>
       /// Places two encounters at fixed points, 15,15 and 25,15, then eight more at random tiles,
       /// then calls the base placement. If WorldSizeX is 40, then 2 + RandomInt() % 38 gives X
       /// values from 2 to 39, so random spawns stay clear of the first two columns and rows.
       /// </summary>
       public override void PlaceEncountersInField()
        {
            //in the middle two top-roaming critters
           WorldTile spawnTile = GetTile(15, 15);
           dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, spawnTile, 5, 3, this);
            spawnTile = GetTile(25, 15);
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, spawnTile, 5, 3, this);

            //spread the remainder around liberally
            int iRoaming = 8;
            for (int i = 0; i < iRoaming; i++)
            {
               spawnTile = GetTile(2 + dmUtilities.RandomInt() % (WorldSizeX - 2),
                    2 + dmUtilities.RandomInt() % (WorldSizeY - 2));
                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, spawnTile, 3, 3, this);
            }
            base.PlaceEncountersInField();
        }
    }

    /// <summary>
    /// A hand-laid boss level: a rock field with a border wall, with walls, doors, chests,
    /// obstacles and monsters placed at fixed coordinates.
    /// </summary>
    public class dmDungeonLevel_BossLair : dmDungeonLevel_Structured
    {

        public override void InitializeFromData(dmGame theGame)
        {
            // The structured base sizes its own world: it goes first, so the lair's size stands.
            base.InitializeFromData(theGame);
            // The size grows with the floor: floor 0 gives 200 by 200 and floor 2 gives 320 by
            // 320.
            iRoomCount = 1;
            iWorldSizeX = 200 + 60 * floorNum;
            iWorldSizeY = 200 + 60 * floorNum;

            InitializeWorld(iWorldSizeX, iWorldSizeY, "dungeon", theGame);

            // Room, hall and seed lists are created fresh, so nothing from an earlier build
            // carries over.
            ListOfRooms = new List<dmDungeonRoom>();
            ListOfHalls = new List<dmDungeonHall>();
            SeedTiles = new List<WorldTile>();

            // No data names a menace, and the lair lays no traps.
            if (menace != null)
            {
                // Example: a chart base of x with threat 3 gives trap tables x_3 and x_H3.
                trapTable = menace.strTrapChartBase + "_" + iActualThreat.ToString();
                trapHallTable = menace.strTrapChartBase + "_H" + iActualThreat.ToString();
            }

            // Example: on floor 1 the roll is 3d6, so MAX_FLOOR_SECTIONS is 15 to 30.
            MAX_FLOOR_SECTIONS = 12 + dmUtilities.RollDice((1 + floorNum * 2).ToString() + @"d6");
            MAX_FAILED_EXPANSIONS = 10000;
            bHasWanderingMonsters = true;
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, 
            int _floorNum, string strGenData, int iBaseThreat)
        {
            // Seeding comes before InitializeFromData, which rolls dice for MAX_FLOOR_SECTIONS.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            // genData and dunData refer to the same archetype object, cast to dmDungeonData.
            genData = dunData = (dmDungeonData)_theGame.GetGenerationDataArchetype(strGenData);
            theGame = _theGame;
            floorNum = _floorNum;

            // The threat is set before InitializeFromData, which reads iActualThreat to build the
            // trap table names.
            SetThreatLevel(iBaseThreat);
            // The structured base sizes its world under levelName; the lair's own InitializeWorld then names it "dungeon".
            levelName = strAreaName;
            InitializeFromData(theGame);
            levelName = strAreaName;
            // Example: an area named Boss Lair on floor 3 gives the save name Boss_Lair_F_3.
            saveName = levelName.Replace(' ', '_'); //don't want any spaces in the file names.
            saveName += "_F_" + floorNum.ToString();

            int i;

            //make the allocation for posts
            for (i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[(int)TerrainType.TT_ROCK]);
                worldTileData[i].bIsLit = true;

                //this is very bad. allow an archetype to simply have the location, for now, because we're never moving anyone
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;

                //set the outer flirting to walls
                if (i % iWorldSizeX < 2 || i / iWorldSizeY < 2 || i %iWorldSizeX > iWorldSizeX - 3 || i / iWorldSizeY > iWorldSizeY - 3)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                }
            }

            WorldTile theTile= null;
            //make two boxes for up and odown
            CraftWallSection(9, 19, 22, 19, theGame);
            CraftWallSection(9, 25, 22, 25, theGame);
            CraftWallSection(9, 19, 9, 25, theGame);
            CraftWallSection(22, 19, 22, 25, theGame);

            // The up stairway sits inside the first walled box, and the door at 22,22 on the box's
            // east wall leads out.
            BuildUpStairway(new LocValue(11, 22));
            theTile = GetTile(22, 22);
            CreateDoorAtLocation(theTile, theGame);




            //wrath of god firepits
            CreateObstacle("obstacle_fire_pit_lit", 10, 20, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 12, 20, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 14, 20, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 16, 20, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 18, 20, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 20, 20, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 10 , 24, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 12 , 24, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 14 , 24, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 16 , 24, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 18 , 24, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 20 , 24, theGame);

            CreateObstacle("obstacle_fire_pit_lit", 21 , 21, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 21 , 23, theGame);

            CraftWallSection(23, 18, 24, 20, theGame);
            CraftWallSection(23, 24, 24, 26, theGame);
            //spawn wall to introductory area
            CraftWallSection(22, 26, 22, 33, theGame);
            CraftWallSection(22, 12, 22, 19, theGame);

            //now start the offical proceedings
            //women's bath
            CraftWallSection(25, 15, 28, 16, theGame);
            CraftWallSection(25, 28, 28, 29, theGame);
            CraftWallSection(26, 22, 27, 22, theGame);  //statue corridor

            //the one room
            CraftWallSection(22, 12, 30, 12, theGame);
            CraftWallSection(30, 12, 30, 16, theGame);
            CraftWallSection(31, 16, 35, 16, theGame);

            //chest for the room
            CreateChestAtLocation(27, 13, theGame);

            CraftWallSection(22, 32, 30, 32, theGame);
            CraftWallSection(30, 28, 30, 32, theGame);
            CraftWallSection(31, 28, 35, 28, theGame);

            CreateChestAtLocation(27, 32, theGame);


            CraftWallSection(34, 18, 34, 21, theGame);
            CraftWallSection(34, 23, 34, 26, theGame);
            theTile = GetTile(34, 22);
            CreateDoorAtLocation(theTile, theGame);

            CraftWallSection(36, 16, 36, 19, theGame);
            CraftWallSection(36, 25, 36, 28, theGame);
            CraftWallSection(36, 19, 40, 19, theGame);
            CraftWallSection(36, 25, 40, 25, theGame);

            //stupid door
            CraftWallSection(39, 20, 39, 21, theGame);
            CraftWallSection(39, 23, 39, 24, theGame);
            theTile = GetTile(39, 22);
            CreateDoorAtLocation(theTile, theGame);

            //begin footprints from hell
            CreateObstacle("obstacle_skull_orb", 27, 18, theGame);
            CreateObstacle("obstacle_skull_orb", 27, 26, theGame);
            CreateObstacle("obstacle_skull_orb", 30, 20, theGame);
            CreateObstacle("obstacle_skull_orb", 30, 24, theGame);
            CreateObstacle("obstacle_skull_orb", 32, 21, theGame);
            CreateObstacle("obstacle_skull_orb", 32, 23, theGame);

            //fire the entrance
            CreateObstacle("obstacle_fire_pit_lit", 33, 19, theGame);
            CreateObstacle("obstacle_fire_pit_lit", 33, 25, theGame);

            //start spawning enemies
            //lotsa vipers at the cleaning idol
            CreateObstacle("royal_cobra", 25, 17, theGame);
            CreateObstacle("royal_cobra", 26, 17, theGame);
            CreateObstacle("royal_cobra", 27, 17, theGame);
            CreateObstacle("royal_cobra", 25, 27, theGame);
            CreateObstacle("royal_cobra", 26, 27, theGame);
            CreateObstacle("royal_cobra", 27, 27, theGame);
            //tea reavers in the other rooms
            CreateObstacle("cultist_tea-reaver", 29, 21, theGame);
            CreateObstacle("cultist_tea-reaver", 29, 23, theGame);
            //ballcasters immobile and secured in the hall of the protectors
            CreateObstacle("cultist_ballcaster", 33, 21, theGame);
            CreateObstacle("cultist_ballcaster", 33, 23, theGame);
            CreateObstacle("cultist_ballcaster", 37, 21, theGame);
            CreateObstacle("cultist_ballcaster", 37, 23, theGame);
            //huge patrol at the last door
            CreateObstacle("cultist_tea-reaver", 36, 21, theGame);
            CreateObstacle("cultist_tea-reaver", 36, 22, theGame);
            CreateObstacle("cultist_tea-reaver", 36, 23, theGame);
            //final protector this side
            CreateObstacle("elemental_hydra", 37, 22, theGame);


            //begin final hall
            CraftWallSection(40, 19, 41, 19, theGame);
            CraftWallSection(40, 18, 42, 18, theGame);
            CraftWallSection(40, 17, 51, 17, theGame);

            CraftWallSection(40, 25, 41, 25, theGame);
            CraftWallSection(40, 26, 42, 26, theGame);
            CraftWallSection(40, 27, 51, 27, theGame);

            CraftWallSection(51, 17, 51, 27, theGame);

            //wall him off
            CraftWallSection(43, 20, 43, 21, theGame);
            CraftWallSection(49, 20, 49, 21, theGame);

            CraftWallSection(43, 23, 43, 24, theGame);
            CraftWallSection(49, 23, 49, 24, theGame);

            CreateObstacle("obstacle_snake_pillar", 45, 20, theGame);
            CreateObstacle("obstacle_snake_pillar", 45, 24, theGame);
            CreateObstacle("obstacle_snake_pillar", 47, 20, theGame);
            CreateObstacle("obstacle_snake_pillar", 47, 24, theGame);

            CreateObstacle("boss_wizard", 46, 22, theGame);

            //now scorpion compys everywhere
            CreateObstacle("scorpion_compy", 45, 21, theGame);
            CreateObstacle("scorpion_compy", 45, 22, theGame);
            CreateObstacle("scorpion_compy", 45, 23, theGame);
            CreateObstacle("scorpion_compy", 46, 21, theGame);
            CreateObstacle("scorpion_compy", 46, 23, theGame);
            CreateObstacle("scorpion_compy", 47, 21, theGame);
            CreateObstacle("scorpion_compy", 47, 22, theGame);
            CreateObstacle("scorpion_compy", 47, 23, theGame);


            // Every tile is marked unexplored after the build, so the player starts with the lair
            // hidden; variants are then applied once all walls are in place.
            for (int j = 0; j < iMaxTiles; j++)
            {
                worldTileData[j].bExplored = false;
            }
            ApplyWallAndFloorVariants();

        }


        /// <summary>
        /// Used for monsters and the boss as well as props. The spawned actor is given its location
        /// and added straight to the tile's contained list.
        /// </summary>
        virtual public void CreateObstacle(string obstacleName, int x, int y, dmGame theGame)
        {
            dmActor footprint = theGame.SpawnActorFromArchetype(obstacleName);
            footprint.Location = new LocValue(x, y);
            WorldTile atTile = GetTile(x, y);
            atTile.AddObjectToContainedList(footprint);
        }

        /// <summary>
        /// Turns every tile of the rectangle from x1,y1 to x2,y2 into a wall, with both ends
        /// included; tiles off the map are skipped. Example: 9,19 to 22,19 walls 14 tiles in one
        /// row. If x1 is greater than x2 or y1 greater than y2, nothing changes.
        /// </summary>
        public void CraftWallSection(int x1, int y1, int x2, int y2, dmGame theGame)
        {
            for (int xp = x1; xp <= x2; xp++)
            {
                for (int yp = y1; yp <= y2; yp++)
                {
                    WorldTile tilewp = GetTile(xp, yp);
                    if (tilewp != null)
                    {
                        ChangeTileToArchetype(xp, yp, TerrainType.TT_WALL, true);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a chest of the dungeon data's chest type and does nothing if the spawn returns
        /// null; the cast throws if the spawned actor is not a dmContainer. Every lair chest uses
        /// the same treasure table.
        /// </summary>
        public void CreateChestAtLocation(int x, int y, dmGame theGame)
        {
            dmContainer chest = (dmContainer)theGame.SpawnActorFromArchetype(genData.chestType);
            if (chest == null)
            {
                return;
            }
            chest.treasureTable = "treasure_table_10";
            // 4 plus 1d3 gives 5 to 7 items.
            chest.numItems = dmUtilities.RollDice("4+1d3");

            LocValue locChest = new LocValue(x, y);
            // The chest is added to a tile only if the location passes IsValid.
            if (!locChest.IsValid())
            {
                return;
            }
            AddObjectToTile(chest, locChest.X, locChest.Y);
        }

    }



    #region particles and vfx

    /// <summary>
    /// plays on hit with death-inducing powers. a poof! of self destruction
    /// </summary>
    class vps_necropoof : dmVertexParticleSystem
    {
        /// <summary>
        /// All settings are filled in before base.Initialize, so the base sets up the system with
        /// these values. Particles start scattered around the emitter and rise at 10 to 140 with no
        /// gravity while growing from 12 to 18 up to 32 to 38. At 40 per second with a lifetime of
        /// at most 0.5, steady emission keeps about 20 particles alive, under the cap of 40.
        /// </summary>
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = @"textures/vfx_necropoof";

            settings.MaxParticles = 40;
            settings.MaxLifetime = .5f;
            settings.DurationRandomness = .40f;

            settings.MinHorizontalVelocity = -12;
            settings.MaxHorizontalVelocity = 12;

            settings.MinVerticalVelocity = 10;
            settings.MaxVerticalVelocity = 140;

            settings.XOriginScatter = new Vector2(-32, 32);
            settings.YOriginScatter = new Vector2(-04, 32);

            settings.Gravity = new Vector3(0, 0, 0);

            settings.MinColor = new Color(128, 24, 192, 220);
            settings.MaxColor = new Color(128, 24, 192, 255);

            settings.MinStartSize = 12;
            settings.MaxStartSize = 18;

            settings.MinEndSize = 32;
            settings.MaxEndSize = 38;

            settings.ParticlesPerSecond = 40;
            settings.BlendState = BlendState.NonPremultiplied;
            base.Initialize(_theGame, _theRenderer);
        }
    }


    /// <summary>
    /// Emits from a single point, since both origin scatters are zero, and ignores the emitter's
    /// own speed, since the sensitivity is 0. At 1600 per second with a lifetime of at most 0.75,
    /// up to about 1200 particles can be alive at once, within the cap of 1600.
    /// </summary>
    class vps_small_power_dot_trail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // Set before base.Initialize, together with the settings and defaultLifespan, so the
            // base sees all of them when it runs.
            bUsePositionLerp = true;
            settings.TextureName = @"textures/vfx_powerdot";
            settings.EmitterVelocitySensitivity = 0;

            settings.MaxParticles = 1600;

            settings.MaxLifetime = .75f;
            settings.DurationRandomness = 1.00f;

            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;

            settings.MinVerticalVelocity = 10;
            settings.MaxVerticalVelocity = 10;

            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);

            settings.Gravity = new Vector3(0, 0, 0);

            settings.MinColor = new Color(225, 225, 225, 255);
            settings.MaxColor = new Color(255, 255, 255, 255);


            settings.MinStartSize = 8;
            settings.MaxStartSize = 8;

            settings.MinEndSize = 12;
            settings.MaxEndSize = 12;

            settings.ParticlesPerSecond = 1600;
            settings.BlendState = BlendState.AlphaBlend;
            defaultLifespan = 1;
            base.Initialize(_theGame, _theRenderer);
        }
    }

    #endregion

}
