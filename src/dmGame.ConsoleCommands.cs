/*
 * Runs one typed debug-console line. The line is pushed onto the front of a fixed history in
 * consoleCommands, split on spaces, and the first token, lowercased, picks a case in one switch.
 * Each case reads its own arguments from the later tokens and acts directly on shared game state:
 * the hero in dungeonMans, theCurrentLevel, theWorld, dmGazetteer, dmArmory or the renderer.
 * Nothing runs after the switch, so break and return end a command the same way. A few cases call
 * ParseConsoleCommand again to chain other commands, and every such call adds its own line to the
 * history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;

using System.Windows.Forms;

using System.Xml.Serialization;

using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace DungeonMans
{
    public partial class dmGame
    {
        // DebugConsoleStuff

        public void ParseConsoleCommand(String strCmd)
        {
            // Moves every history entry down one slot, from the end toward the front, so each
            // entry is copied before it is overwritten. The entry in slot 254 is dropped, so
            // consoleCommands needs at least 255 entries.
            for (int i = 254; i > 0; i--)
            {
                consoleCommands[i] = consoleCommands[i - 1];
            }
            consoleCommands[0] = strCmd;

            // Splitting on single spaces turns repeated spaces into empty tokens. For example,
            // "giveitem  sword" puts an empty string in toks[1] and the name in toks[2].
            String[] toks = strCmd.Split(' ');

            if (toks.Length < 1)
                return;

            // Only the command word is matched without regard to case. Each case decides whether
            // to lowercase its own arguments.
            switch (toks[0].ToLowerInvariant())
            {
                case "revealall":
                    // Passes every tile through OnTileExplored, so the level treats the whole map
                    // as explored, not just drawn.
                    for (int i = 0; i < theCurrentLevel.worldTileData.Count(); ++i)
                    {
                        WorldTile tile = theCurrentLevel.GetTile(i);
                        theCurrentLevel.OnTileExplored(tile);
                    }
                    break;
                case "help":
                    ShowConsoleCommandHelp();
                    return;
                case "?":
                    ShowConsoleCommandHelp();
                    return;
                case "addperk":
                    {
                        // Perk names are lowercased before the archetype lookup, which matches how
                        // the other lookups here are keyed.
                        String strPerkName = toks[1].ToLowerInvariant();
                        dmPerk thePerk = (dmPerk)GetGameSystemDataArchetype(strPerkName);
                        if (thePerk == null)
                        {
                            AddStringToConsole(MyLoc.s("_debugcommand_noperk") + strPerkName);
                            return;
                        }
                        dungeonMans.AssignPerk(thePerk);
                        // The confirmation shows the perk's display Name after the localized
                        // preface, not the typed key.
                        AddStringToConsole(MyLoc.s("_debugcommand_addperk_preface", strPerkName) + thePerk.Name);
                        return;
                    }
                case "giveitem"://requires at least 1 param, could have two
                    {
                        if (toks.Count() < 2)
                        {

                            AddStringToConsole(MyLoc.s("_debugcommand_giveItemNoArg"));
                            return;
                        }
                        // The optional third token gives the count; "giveitem potion 3" spawns and
                        // gives three separate items. If the count is zero or less, the loop never
                        // runs and the message shows no item name.
                        int iCount = 1;
                        if (toks.Count() > 2)
                            iCount = dmUtilities.GetIntValue(toks[2]);
                        String strItemName = null;
                        for (int i = 0; i < iCount; ++i)
                        {
                            // A new item is spawned on every pass, so each copy is its own object
                            // and not one shared instance.
                            dmItem newItem = SpawnItemFromArchetype(toks[1].ToLowerInvariant());
                            if (newItem == null)
                            {
                                AddStringToConsole("Give: '" + toks[1] + "' exists.");
                                return;
                            }
                            // Only the last item's name is kept for the summary line, which is
                            // fine because every copy comes from the same archetype.
                            strItemName = newItem.GetName();

                            dungeonMans.GiveItemToCharacter(newItem);
                        }
                        AddStringToConsole("Ϗ د ț " + strItemName + " x " + iCount + "");
                        return;
                    }
                case "clearconsole":
                    {
                        ClearLog();
                        return;
                    }
                case "clearlog":
                    {
                        ClearLog();
                        return;
                    }
                case "givecoin":
                    {
                        if (toks.Count() < 2)
                        {

                            AddStringToConsole(MyLoc.s("_debugcommand_givecoinnoarg"));
                            return;
                        }
                        // The parsed amount is added straight to iMoney, with no other checks, and
                        // then echoed in coin format.
                        int iCoin = dmUtilities.GetIntValue(toks[1].ToLowerInvariant());
                        dungeonMans.iMoney += iCoin;

                        AddStringToConsole("Ϗ د ț " + dmUtilities.ConvertIntToCoinString(iCoin) + "");
                        return;
                    }
                case "giveall":
                    {
                        // Gives one freshly spawned copy of every item archetype. Blueprint items
                        // are skipped, and each gift is logged by name.
                        foreach (dmItem it in itemArchetypes)
                        {
                            if (it is dmBlueprintItem)
                                continue;
                            dmItem item = SpawnItemFromArchetype(it.ArchetypeName);
                            dungeonMans.GiveItemToCharacter(item);
                            AddStringToConsole("Ϗ د ț " + item.Name + "");
                        }
                        return;
                    }
                case "setalch":
                    {
                        // Byte.Parse accepts only 0 to 255 and throws on anything else. The value
                        // is handed to the gazetteer's unlock-count setter for the alchemist
                        // unlock.
                        byte iAlchemyCount = Byte.Parse(toks[1]);
                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST,iAlchemyCount);

                        AddStringToConsole("" + iAlchemyCount);
                        return;
                    }
                case "setlib":
                    {
                        // Same pattern as setalch, for the library unlock count.
                        byte iLibraryCount = Byte.Parse(toks[1]);
                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.LIBRARY, iLibraryCount);

                        AddStringToConsole("" + iLibraryCount);
                        return;
                    }
                case "setnecro":
                    {
                        // Same pattern as setalch, for the necromansy unlock count.
                        byte iNecroCount = Byte.Parse(toks[1]);
                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.NECROMANSY,iNecroCount);

                        AddStringToConsole("" + iNecroCount);
                        return;
                    }

                case "showtileroomid":
                    {
                        // This and the next few cases only flip a debug display flag and report
                        // it. The rendering code reads the flags.
                        bDebugShowTileRoomID = !bDebugShowTileRoomID;
                        AddStringToConsole("Toggling bDebugShowTileRoomID");
                        return;
                    }
                case "showtileroomdepth":
                    {
                        bDebugShowTileRoomDepth = !bDebugShowTileRoomDepth;
                        AddStringToConsole("Toggling bDebugShowTileRoomDepth");
                        return;
                    }
                case "showtilewilderness":
                    {
                        bDebugShowTileWilderness = !bDebugShowTileWilderness;
                        AddStringToConsole("Toggling bDebugShowTileWilderness");
                        return;
                    }

                case "showtabtargetnumber":
                    {
                        bDebugShowCreatureTabTargetNumber = !bDebugShowCreatureTabTargetNumber;
                        AddStringToConsole("Toggling bDebugShowCreatureTabTargetNumber");
                        return;
                    }
                case "drawcreatureap":
                    {
                        bDebugDrawCreatureAP = !bDebugDrawCreatureAP;
                        AddStringToConsole("Toggling bDebugDrawCreatureAP");
                        return;
                    }

                case "quit":
                    {
                        // Calls the XNA Game.Exit on this game object, which ends the run loop.
                        base.Exit();
                        return;
                    }

                case "rolltable":
                    {//roll on table or chart named by param

                        // Takes exactly one argument. Any other token count only prints usage.
                        if (toks.Count() == 2)
                        {
                            String strTableName = toks[1].ToLowerInvariant();
                            // If the first roll returns null, the same call is made once more
                            // before the table is reported missing.
                            String result = dmUtilities.RollOnTable(strTableName, 0);
                            if (result == null)
                            {
                                result = dmUtilities.RollOnTable(strTableName, 0);
                            }

                            if (result == null)
                            {
                                AddStringToConsole("No table or chart named " + strTableName);
                                return;
                            }
                            else
                            {
                                AddStringToConsole("Rolled on " + strTableName + ": result == " + result);
                                return;
                            }
                        }
                        else
                        {
                            AddStringToConsole("rolltable has one parameter: the table or chart name to roll on.");
                            return;
                        }

                    }

                case "sdp": //set deadpulses
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("sdp SetDeadpulses: Needs a number to set.");
                            return;
                        }
                        // SetDeadpulses returns the count the hero ends up with, and that value is
                        // what gets echoed.
                        int iNewDP = dungeonMans.SetDeadpulses(dmUtilities.GetIntValue(toks[1]));
                        AddStringToConsole("sdp: Player has " + iNewDP + " Deadpulses.");
                        return;
                    }
                case "awardmp":
                    {
                        if (toks.Count() < 2)
                        {
                            // With no argument, 100 mastery points are added.
                            dungeonMans.iUnspentMasteryPoints = dungeonMans.iUnspentMasteryPoints + 100;
                            return;
                        }
                        // With an argument, the parsed amount is added to the unspent points
                        // instead.
                        dungeonMans.iUnspentMasteryPoints = dungeonMans.iUnspentMasteryPoints + dmUtilities.GetIntValue(toks[1].ToLowerInvariant());
                        break;
                    }
                case "awardxp":
                    {
                        if (toks.Count() < 2)
                        {
                            // With no argument, 9999999 XP is awarded in one call to AwardXP.
                            dungeonMans.AwardXP(9999999);
                            return;
                        }
                        // Otherwise the parsed amount goes through AwardXP, so the normal level-up
                        // handling applies.
                        dungeonMans.AwardXP(dmUtilities.GetIntValue(toks[1].ToLowerInvariant()));
                        break;
                    }

                case "testrotation":
                    // Rotates the unit vector (1,0) in 45-degree steps up to 360, converting each
                    // angle with Deg2Rad, and prints each result. The 360 result can be checked
                    // against the starting vector.
                    AddStringToConsole("Testing rotation of vector 1,0:");
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(45)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(90)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(135)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(180)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(225)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(270)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(315)));
                    AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(new Vector2(1, 0), dmUtilities.Deg2Rad(360)));
                    break;

                case "spawnactor":
                    // Without an archetype argument, nothing happens. The spawn itself is done by
                    // ConsoleDebugSpawnActor.
                    if (toks.Count() > 1)
                        ConsoleDebugSpawnActor(toks[1].ToLowerInvariant());

                    break;

                case "spawn":
                    // params: archetype, [xoff, yoff]


                    Vector2 v = dungeonMans.Location;
                    // The optional offsets in toks[2] and toks[3] are added to the hero's
                    // position. Without them, the actor appears on the hero's own tile.
                    if (toks.Count() > 2) v = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(toks[2]), dungeonMans.Location.Y + dmUtilities.GetIntValue(toks[3]));


                    if (toks.Count() > 1)
                    {
                        dmActor newthing = SpawnActorFromArchetype(toks[1].ToLowerInvariant());
                        if (newthing == null) AddStringToConsole("There's no actor called " + toks[1]);
                        else
                        {
                            // Location is set first because AddObjectToTile is given the
                            // coordinates read back from it.
                            newthing.Location = v;
                            theCurrentLevel.AddObjectToTile(newthing, newthing.Location.X, newthing.Location.Y);
                        }
                    }

                    break;
                case "spawnemitter":
                    // params: archetype, [xoff, yoff]


                    Vector2 vE = dungeonMans.Location;
                    if (toks.Count() > 2) vE = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(toks[2]), dungeonMans.Location.Y + dmUtilities.GetIntValue(toks[3]));


                    if (toks.Count() > 1)
                    {
                        // Emitters only get a Location and are not added to a tile list. They are
                        // placed relative to the hero like the spawn case.
                        dmEmitter newEmitter = SpawnEmitterFromArchetype(toks[1].ToLowerInvariant());
                        newEmitter.Location = vE;
                    }

                    break;
                case "spawnmonster":
                    // params: archetype, [champ/king,boss]


                    if (toks.Count() > 1)
                    {
                        dmMonster newMonst = (dmMonster)ConsoleDebugSpawnActor(toks[1].ToLowerInvariant());
                        // The three rank words are checked one after another, and each adds its
                        // own promotion. Champion promotion uses the higher of the monster's and
                        // the hero's level; a level-3 monster beside a level-10 hero is promoted
                        // at level 10.
                        if (newMonst != null && toks.Count() > 2 && toks[2].ToLowerInvariant() == "champ")
                        {
                            newMonst.PromoteToChampion(this, true, Math.Max(newMonst.iLevel, dungeonMans.iLevel));
                        }
                        if (newMonst != null && toks.Count() > 2 && toks[2].ToLowerInvariant() == "king")
                        {
                            newMonst.PromoteToUltraChampion(this, true, Math.Max(newMonst.iLevel, dungeonMans.iLevel));
                        }

                        // "boss" only sets the flag, with no promotion or level change.
                        if (newMonst != null && toks.Count() > 2 && toks[2].ToLowerInvariant() == "boss")
                        {
                            newMonst.bIsBossMonster = true;
                        }


                    }

                    break;
                case "undying":
                    // Flips the hero's bUndying flag and echoes its new value.
                    dungeonMans.bUndying = !dungeonMans.bUndying;
                    AddStringToConsole("Ē ׅ ࡌ ৴ ੳ " + dungeonMans.bUndying);
                    break;
                case "wargod":
                    // Flips the hero's bWargod flag and echoes its new value.
                    dungeonMans.bWargod = !dungeonMans.bWargod;
                    AddStringToConsole("ѻ ܺ ࡌ ৴ ੳ " + dungeonMans.bWargod);
                    break;
                case "showspriteborders":
                    // Flips the renderer's sprite-border debug drawing.
                    theRenderer.bShowDebugSpriteBorder = !theRenderer.bShowDebugSpriteBorder;
                    break;

                case "warp_stairsdown":
                    {
                        // Stairs are chosen by index, which defaults to 0, the first down stair.
                        int iStairsDownNumber = 0;
                        if (toks.Count() > 1)
                            iStairsDownNumber = dmUtilities.GetIntValue(toks[1]);

                        if (theCurrentLevel is dmDungeonLevel)
                        {
                            dmDungeonLevel currentDungeon = (dmDungeonLevel)theCurrentLevel;

                            if (currentDungeon.stairsDown == null)
                            {
                                AddStringToConsole(MyLoc.s("_debugcommand_nostairsdown"));
                                return;
                            }

                            // Any index at or past the number of down stairs only reports the
                            // count and does nothing else.
                            if (iStairsDownNumber >= currentDungeon.stairsDown.Count)
                            {
                                AddStringToConsole("ɫ Օ " + currentDungeon.stairsDown.Count + "" + iStairsDownNumber);
                                return;
                            }
                            else
                            {
                                // The hero must leave the old tile's list while Location still
                                // points at it, so this removal has to come before Location
                                // changes.
                                WorldTile oldTile = currentDungeon.GetTile(dungeonMans.Location);
                                oldTile.RemoveObjectFromContainedList(dungeonMans);

                                WorldTile newTile = currentDungeon.GetTile(currentDungeon.stairsDown[iStairsDownNumber].Location);
                                dungeonMans.Location = newTile.Location;
                                newTile.AddObjectToContainedList(dungeonMans);
                                // Makes the stair the active gateway, the same way arriving on it
                                // would.
                                currentActivatedGateway = currentDungeon.stairsDown[iStairsDownNumber];
                            }
                        }
                    }
                    break;
                case "helpstuck":
                    {
                        if (theCurrentLevel is dmDungeonLevel)
                        {
                            dmDungeonLevel currentDungeon = (dmDungeonLevel)theCurrentLevel;
                            // A dungeon with no up stairs falls back to the level's start
                            // location.
                            if (currentDungeon.stairsUp == null || currentDungeon.stairsUp.Count == 0)
                            {
                                AddStringToLog(MyLoc.s("warpstairsDown_whereisyourwayup"));
                                TeleportHeroToLocation(theCurrentLevel.GetStartLocation(null));
                                return;
                            }
                            AddStringToLog("^1ɲ ̪ ǀ ੳ ׀ ź ६ ȅ ʂ Đ ۲ ֬ ֟ ć^7");
                            // Sends the hero to the first up stair.
                            TeleportHeroToLocation(currentDungeon.stairsUp[0].Location);
                        }
                        else
                        {
                            // A level that isn't a dmDungeonLevel also falls back to its start
                            // location.
                            AddStringToLog(MyLoc.s("warpstairsDown_whereisyourwayup"));
                            TeleportHeroToLocation(theCurrentLevel.GetStartLocation(null));
                            return;
                        }
                        break;
                    }
                case "warp_stairsup":
                    {
                        // Works like warp_stairsdown, using the up-stair list and its own error
                        // message.
                        int iStairsUpNumber = 0;
                        if (toks.Count() > 1)
                            iStairsUpNumber = dmUtilities.GetIntValue(toks[1]);

                        if (theCurrentLevel is dmDungeonLevel)
                        {
                            dmDungeonLevel currentDungeon = (dmDungeonLevel)theCurrentLevel;

                            if (currentDungeon.stairsUp == null)
                            {
                                AddStringToConsole(MyLoc.s("_debugcommand_nostairsup"));
                                return;
                            }

                            if (iStairsUpNumber >= currentDungeon.stairsUp.Count)
                            {
                                AddStringToConsole("ɫ Օ " + currentDungeon.stairsUp.Count + "" + iStairsUpNumber);
                                return;
                            }
                            else
                            {
                                WorldTile oldTile = currentDungeon.GetTile(dungeonMans.Location);
                                oldTile.RemoveObjectFromContainedList(dungeonMans);

                                WorldTile newTile = currentDungeon.GetTile(currentDungeon.stairsUp[iStairsUpNumber].Location);
                                dungeonMans.Location = newTile.Location;
                                newTile.AddObjectToContainedList(dungeonMans);
                                currentActivatedGateway = currentDungeon.stairsUp[iStairsUpNumber];
                            }
                        }
                    }
                    break;

                case "takedamage":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("takedamage requires a number value to damage the player with");
                            return;
                        }
                        int iDamage = dmUtilities.GetIntValue(toks[1].ToLowerInvariant());
                        // Health is lowered directly, which skips any resistance or armor
                        // handling. DamagedBy is then called with no source so the usual damage
                        // reaction still runs.
                        dungeonMans.health = dungeonMans.health - iDamage;
                        dungeonMans.DamagedBy(null);
                        break;
                    }

                case "hermithouse":
                    {
                        // Spawns a hermit house on the overworld at the hero's position. The save
                        // name is the level name with underscores and "_F_0" added, and the
                        // house's generation data is the "hermit_merchant" entry.
                        dmGateway generatedHouse = (dmGateway)SpawnActorFromArchetype("overworld_hermit_house");
                        generatedHouse.levelName = "ܺ ݈ ৮ ̵ Ι ή ";
                        generatedHouse.saveName = generatedHouse.levelName.Replace(' ', '_') + "_F_0";
                        generatedHouse.areaGenerationData = "hermit_merchant";
                        currentActivatedGateway = generatedHouse;
                        generatedHouse.Location = dungeonMans.Location;
                        theWorld.AddObjectToTile(generatedHouse, generatedHouse.Location.X, generatedHouse.Location.Y);

                        // Registers the house with the gazetteer, using the threat at its
                        // location, so it is known like a found town.
                        dmGazetteer.AddTownInfo(generatedHouse.levelName, generatedHouse.areaGenerationData, generatedHouse.Location, theCurrentLevel.DetermineThreatFromLocation(generatedHouse.Location));

                        String[] dialogNames = new String[2];
                        dialogNames[0] = "";
                        dialogNames[1] = "";

                        // The dialog reason must be set before the dialog box is built from the
                        // hero, so the dialog shows the found-location text.
                        dungeonMans.dialogReason = HeroDialogReason.HERODR_FoundOverworldLocation;
                        dmDialogBox dd = new dmDialogBox(dungeonMans, "", dialogNames);
                        SpawnDialog(dd);

                    }
                    break;

                case "test_statuscodes":
                    {
                        List<String> effectsList = new List<string>();
                        // Lists the name of every status effect archetype whose strStatusCode is
                        // null or empty.
                        foreach (dmStatusEffect se in statusEffectArchetypes)
                        {
                            if (se.strStatusCode == null || se.strStatusCode == "")
                                effectsList.Add(se.ArchetypeName);
                        }
                        foreach (String s in effectsList)
                            AddStringToConsole(s + "ĝ ͅ ۲ ৷ Ƶ ");
                        break;
                    }
                case "test_academytreasuretable":
                    {
                        // Asks the gazetteer for a unique academy treasure up to rank 1. A null
                        // result gets the localized message.
                        String testitem = dmGazetteer.GetUniqueAcademyTreasureUpToRank(1);
                        if (testitem == null)
                        {
                            AddStringToConsole(MyLoc.s("_debugcommand_testTreasureTable_boring"));
                            break;
                        }
                        AddStringToConsole("" + testitem);
                        break;
                    }

                case "testtreasures":
                    // Stress-tests item generation. Every non-enchantment treasure table whose
                    // name contains one of the four gear keys generates 1000 items at each level
                    // from 0 to 14, which is 15000 items per table.
                    foreach (dmTable t in dmUtilities.allTables)
                    {
                        if (t is dmTreasureTable)
                        {
                            dmTreasureTable dmTT = (dmTreasureTable)t;
                            if (!dmTT.bIsEnchantmentTable)
                            {
                                if (dmTT.Name.Contains("tt_weapons") || dmTT.Name.Contains("tt_armor") || dmTT.Name.Contains("tt_hats") || dmTT.Name.Contains("tt_gloves"))
                                {
                                    for (int iFoo = 0; iFoo < 1000; ++iFoo)
                                    {
                                        for (int iBar = 0; iBar < 15; ++iBar)
                                        {
                                            dmItem newItem = dmTT.GenerateItem(iBar);
                                            if (newItem == null)
                                            {
                                                // Stops in an attached debugger when a table returns
                                                // no item, so the failing table and level can be
                                                // inspected.
                                                Debugger.Break();
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case "rtt":
                    if (toks.Count() < 2)
                    {
                        AddStringToConsole("rtt: requires a treasure table");
                        return;
                    }

                    // Unlike most commands, the table name is passed exactly as typed, without
                    // lowercasing.
                    dmTable wipTable = dmUtilities.GetTableIfExists(toks[1]);
                    if (wipTable == null)
                    {
                        AddStringToConsole("rtt: There's no table named " + toks[1]);
                        return;
                    }
                    if (!(wipTable is dmTreasureTable))
                    {
                        AddStringToConsole("rtt: " + wipTable.Name + " is not a treasure table. The rules for parsing the entries are different.");
                        return;
                    }

                    int rttCount = 1;
                    // A count is read only when there are exactly three tokens. Otherwise one item
                    // is rolled.
                    if (toks.Count() == 3)
                    {
                        rttCount = dmUtilities.GetIntValue(toks[2]);
                    }

                    for (int rttIt = 0; rttIt < rttCount; ++rttIt)
                    {
                        dmTreasureTable todt = (dmTreasureTable)wipTable; //todt for "temp overworld dungeon table"
                        // Each item is rolled at the threat of the hero's current location.
                        dmItem item = todt.GenerateItem(theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location));
                        dungeonMans.GiveItemToCharacter(item);
                        AddStringToConsole("Ϗ د ț " + item.Name + "");
                    }

                    break;

                case "rumordungeon":
                    {
                        LocValue searchLoc = dungeonMans.Location;
                        // Inside a dungeon, the search starts from the last overworld position and
                        // not the hero's tile.
                        if (!dungeonMans.bIsInOverworld)
                            searchLoc = lastOverworldPosition;

                        GazetteerDungeonEntry newGDE = dmGazetteer.GenerateRumoredDungeonBasedOnLocation(searchLoc);
                        if (newGDE == null)
                        {
                            AddStringToConsole("rumordungeon: No dungeon was generated, tried 10000 times.");
                            break;
                        }
                        AddStringToConsole("rumordungeon: " + newGDE.strLocationName + " generated at " + newGDE.location);
                        break;
                    }

                case "diststring":
                    {
                        if (toks.Count() < 3)
                        {
                            AddStringToConsole("diststring: enter two digits to create a location value, console will return a distance string. No commas!");
                            return;
                        }
                        // int.Parse throws on text that isn't a plain number, which is why the
                        // usage text warns against commas. Prints the direction from the hero to
                        // the typed location.
                        AddStringToConsole("diststring: location is " + dmUtilities.GetConversationalDirectionString(dungeonMans.Location, new LocValue(int.Parse(toks[1]), int.Parse(toks[2]))) + " of here.");
                        break;
                    }

                case "testphonehome":
                    {
                        // Both flags are reset so GoPhoneHome sends again, even if it already ran
                        // this session.
                        bAllowPhoneHome = true;
                        bPhoneHomeSent = false;
                        GoPhoneHome();
                        AddStringToConsole("Attempted to PhoneHome()");
                        break;
                    }

                case "duckaudio":
                    {
                        // The float in toks[1] is the duck amount passed to DuckMusic.
                        float volumeAmount = dmUtilities.GetFloatValue(toks[1]);
                        dmAudio.DuckMusic(volumeAmount);
                        break;
                    }
                case "crashme":
                    {
                        int byZero = 0;
                        // Integer division by the zero held in a variable throws a
                        // DivideByZeroException when it runs.
                        int result = 1 / byZero;
                        break;
                    }
                case "checkencounters":
                    {
                        // Runs Debug_CheckEncounterTable on three fixed encounter master tables.
                        Debug_CheckEncounterTable("generic_dungeon_master_table");
                        Debug_CheckEncounterTable("graveyard_crypt_master_table");
                        Debug_CheckEncounterTable("tower_master_table");
                        AddStringToConsole("");
                        break;
                    }
                case "checkmonsters":
                    {
                        // Every monster archetype is spawned onto this one tile, one step along +X
                        // from the hero, so they all stack there.
                        WorldTile tile = theCurrentLevel.GetTile(dungeonMans.Location.X + 1, dungeonMans.Location.Y);

                        foreach (dmActor a in actorArchetypes)
                        {
                            if (a is dmMonster)
                            {
                                // Each archetype is spawned again by name to check that it builds.
                                // Any that return null are logged in red.
                                dmMonster monster = (dmMonster)SpawnActorFromArchetype(a.ArchetypeName);
                                if (monster == null)
                                {
                                    AddStringToLog("^1Tcheckmonstersੳ у ږ " + a.ArchetypeName + "");
                                }
                                else
                                {
                                    monster.Location = tile.Location;
                                    tile.AddObjectToContainedList(monster);
                                }
                            }
                        }
                        break;
                    }
                case "purgeroadblocks":
                    {
                        // Removes every roadblock the gazetteer holds.
                        dmGazetteer.PurgeAllRoadblocks();
                        break;
                    }
                case "adsm":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("adsm: add dungeon sense message. Requires a second parameter for delay");
                            return;
                        }
                        if (theCurrentLevel == null)
                        {
                            return;
                        }
                        // Queues a fixed dungeon-sense message, using toks[1] as the delay. With
                        // no current level, nothing happens.
                        theCurrentLevel.AddDungeonSenseMessage("Debug Dungeon Sense Message!", dmUtilities.GetIntValue(toks[1]));

                        break;
                    }
                case "tp":
                    {
                        if (toks.Count() < 3)
                        {
                            AddStringToConsole("tp: teleport x y");
                            return;
                        }

                        // Moves the hero to the absolute map coordinates given, not to an offset.
                        TeleportHeroToLocation(new LocValue(dmUtilities.GetIntValue(toks[1]), dmUtilities.GetIntValue(toks[2])));

                        break;
                    }
                case "foommath":
                    {
                        // toks[1] and toks[2] are passed to GetManaValueForLevelAndFoom in that
                        // order, and the message labels them.
                        float manaResult5 = dungeonMans.GetManaValueForLevelAndFoom(dmUtilities.GetIntValue(toks[1]), dmUtilities.GetIntValue(toks[2]));
                        AddStringToConsole("Manapool at level " + toks[2] + " and foom value " + toks[1] + " == " + manaResult5);
                        break;
                    }

                case "testpowers":
                    {
                        List<String> powersList = new List<string>();
                        // Sets unspent mastery points to 9001 so the three points per mastery
                        // below have plenty to draw from.
                        dungeonMans.iUnspentMasteryPoints = 9001;

                        // The names are collected first and then spent in a separate loop, so
                        // AddPointToMastery never runs while gameSystemArchetypes is being
                        // enumerated.
                        foreach (dmObject obj in gameSystemArchetypes)
                        {
                            if (obj.ArchetypeName.Contains("mastery"))
                                powersList.Add(obj.ArchetypeName);
                        }
                        foreach (String s in powersList)
                        {
                            AddStringToLog("^oد ț 3٬ ࠭ ੳ " + s);
                            dungeonMans.AddPointToMastery(s);
                            dungeonMans.AddPointToMastery(s);
                            dungeonMans.AddPointToMastery(s);
                        }

                        break;
                    }


                case "testboxes":
                    {
                        LocValue startHere = dungeonMans.Location;
                        // Three chests are placed in a row at Y - 2, at X - 2, X and X + 2: an
                        // item box, a monster box and a rank-2 champion box.
                        startHere.Y = startHere.Y - 2;

                        dmSingleUseConjuringBox box1 = (dmSingleUseConjuringBox)SpawnActorFromArchetype("single_use_fancy_chest");
                        theCurrentLevel.AddObjectToTile(box1, startHere.X - 2, startHere.Y);
                        box1.strArchetypeOfThingToSpawn = "weapon_1h_sword_t3";
                        box1.bIsItem = true;

                        dmSingleUseConjuringBox box2 = (dmSingleUseConjuringBox)SpawnActorFromArchetype("single_use_fancy_chest");
                        theCurrentLevel.AddObjectToTile(box2, startHere.X, startHere.Y);
                        box2.strArchetypeOfThingToSpawn = "scrobold_normal";

                        dmSingleUseConjuringBox box3 = (dmSingleUseConjuringBox)SpawnActorFromArchetype("single_use_fancy_chest");
                        theCurrentLevel.AddObjectToTile(box3, startHere.X + 2, startHere.Y);
                        box3.strArchetypeOfThingToSpawn = "purpleated_goon_destroyer";
                        box3.iChampionRank = 2;

                        // Every box is linked to both of the others, so each one knows its two
                        // partners.
                        box1.LinkToBox(box2);
                        box1.LinkToBox(box3);
                        box2.LinkToBox(box1);
                        box2.LinkToBox(box3);
                        box3.LinkToBox(box1);
                        box3.LinkToBox(box2);

                        break;
                    }
                case "fstack":
                    {
                        // Flips the debug UI frame display.
                        bDebugUIFrames = !bDebugUIFrames;
                        break;
                    }

                case "ook":
                    // Flips bOokMode.
                    bOokMode = !bOokMode;
                    break;

                case "itemnewnesstest":
                    {
                        IList<dmItem> invList = dungeonMans.GetInventoryList();
                        foreach (dmItem it in invList)
                        {
                            // An item is marked new when its random roll modulo kMaxInventoryTabs
                            // comes out below 2. Every other item has the flag cleared, so the
                            // whole inventory is reshuffled.
                            if (dmUtilities.RandomInt() % kMaxInventoryTabs < 2)
                                it.bNewItem = true;
                            else
                                it.bNewItem = false;
                        }
                        break;

                    }

                case "monsterforge":
                    {
                        // Opens the editMainForm window without blocking; the game keeps running
                        // alongside it.
                        monsterForgeForm = new editMainForm();
                        monsterForgeForm.Show();
                        break;
                    }
                case "attachparticle":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("attachparticle [name]: attach a particle to the player");
                            return;
                        }
                        String whichEffect = toks[1];

                        dmParticleEffect particle = SpawnParticleEffectFromArchetype(whichEffect);

                        // Anchors the effect to the hero with no offset.
                        particle.SetAnchorActor(dungeonMans, new Vector2(0.0f, 0.0f));
                        // Effects with no end condition are left as they are.
                        if (particle.endCond == ParticleEndCondition.PEC_None)
                            break;

                        // Effects with an end condition are switched to the lifespan kind:
                        // maxLifespan is set to 10000 and the age is reset to 0.
                        particle.endCond = ParticleEndCondition.PEC_Lifespan;
                        particle.maxLifespan = 10000.0d;
                        particle.lifespan = 0.0d;

                        break;
                    }
                case "spawnparticle":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("spawnparticle [name] [destx?] [desty?]: spawns a particle at the player location");
                            return;
                        }

                        int iCount = 1;
                        // The count is read only when a fifth token exists, after the name and the
                        // two destination offsets.
                        if (toks.Count() > 4)
                            iCount = dmUtilities.GetIntValue(toks[4]);

                        String whichEffect = toks[1];

                        // Every copy starts on the hero's tile. If offsets are given, each one
                        // travels to the hero's position plus those offsets.
                        for (int i = 0; i < iCount; ++i)
                        {
                            dmParticleEffect particle = SpawnParticleEffectFromArchetype(whichEffect);
                            particle.Location = dungeonMans.Location;
                            if (toks.Count() > 2)
                                particle.destination = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(toks[2]), dungeonMans.Location.Y + dmUtilities.GetIntValue(toks[3]));
                        }

                        break;
                    }
                case "dropbanner":
                    {
                        // Works like spawn: the banner name is in toks[1], with optional offsets
                        // from the hero in toks[2] and toks[3].
                        Vector2 v2 = dungeonMans.Location;
                        if (toks.Count() > 2)
                            v2 = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(toks[2]), dungeonMans.Location.Y + dmUtilities.GetIntValue(toks[3]));

                        dmBattleBanner banner;
                        dmUtilities.SpawnBannermansBanner(toks[1], v2, theCurrentLevel, dungeonMans, out banner);
                        break;
                    }
                case "test_giveui":
                    {
                        ui_genericHowMany testUi = new ui_genericHowMany();
                        // Opens the how-many dialog with the hero on both sides and a fixed sword
                        // archetype.
                        testUi.InitDialog(dungeonMans, dungeonMans, "weapon_1h_sword_t0");
                        SpawnDialog(testUi);
                        break;
                    }
                case "killall":
                    {
                        // Removes every actor with allegiance "allegiance_monster", then adds 500
                        // to camShakeTime to shake the camera.
                        dmUtilities.RemoveAllMonstersOfThisAllegiance("allegiance_monster");
                        this.camShakeTime += 500.0;
                        break;
                    }


                case "madstemf":
                    {
                        // Spawns an activated boss_warrior on every tile that exists in the square
                        // reaching kMaxInventoryTabs tiles out from the hero on each axis, the
                        // hero's own tile included. That is (2k+1)² tiles when all of them exist.
                        for (int i = dungeonMans.Location.X - kMaxInventoryTabs; i <= dungeonMans.Location.X + kMaxInventoryTabs; ++i)
                        {
                            for (int j = dungeonMans.Location.Y - kMaxInventoryTabs; j <= dungeonMans.Location.Y + kMaxInventoryTabs; ++j)
                            {
                                WorldTile spot = theCurrentLevel.GetTile(i, j);
                                if (spot != null)
                                {
                                    dmMonster spawnedBoss = (dmMonster)theCurrentLevel.SpawnActorProp(spot, "boss_warrior");

                                    spawnedBoss.bActivated = true;
                                }
                            }
                        }
                        break;
                    }

                case "madstremf":
                    {
                        // Sets bUndying before the rest of the setup and runs the hero's
                        // DebugMadstremf routine.
                        dungeonMans.bUndying = true;
                        dungeonMans.DebugMadstremf();

                        // Reuses the giveall command by sending it back through this method.
                        ParseConsoleCommand("giveall");

                        dmItem newItem3 = SpawnItemFromArchetype("weapon_1h_legendary");
                        // Each legendary item gets its matching enchantment before it is given and
                        // equipped, so it is equipped already enchanted.
                        newItem3.AddEnchantment("mm_legendary_1h");
                        dungeonMans.GiveItemToCharacter(newItem3);
                        dungeonMans.EquipItemInSlot(newItem3, ESlot.ES_RightHand);

                        // Reuses addperk through this method to grant perk_bow_2 before the bow is
                        // equipped in the ranged slot.
                        ParseConsoleCommand("addperk perk_bow_2");

                        dmItem newbow = SpawnItemFromArchetype("weapon_bow_legendary");
                        newbow.AddEnchantment("mm_legendary_bow");
                        dungeonMans.GiveItemToCharacter(newbow);
                        dungeonMans.EquipItemInSlot(newbow, ESlot.ES_Ranged);


                        break;
                    }
                case "flayflavor":
                    {
                        // Calls FlayPotionFlavor on the gazetteer.
                        dmGazetteer.FlayPotionFlavor();
                        break;
                    }

                case "testnewresistcalc":
                    {
                        // Passes the float in toks[1] to GetModifiedElementalResist, with true as
                        // the second argument, and prints the result.
                        float sampleValue = dungeonMans.GetModifiedElementalResist(dmUtilities.GetFloatValue(toks[1]), true);

                        AddStringToConsole("ң с Ф Ƿ " + toks[1] + " means " + sampleValue + "");
                        break;
                    }

                case "testbookmerchant":
                    {
                        // Places a bookshop merchant one tile along +X from the hero.
                        dmShopkeeper bookShop = (dmShopkeeper)theCurrentLevel.SpawnActorProp(dungeonMans.Location.X + 1, dungeonMans.Location.Y, "npc_dungeon_merchant_bookshop");

                        // Runs 100000 cycles of ranking, stocking and purging the shop. Progress
                        // is logged every 100 rounds, which gives 1000 log lines.
                        for (int i = 0; i < 100000; ++i)
                        {
                            bookShop.CalculateShopRank();
                            bookShop.PrepareShopInventory(this);
                            bookShop.Debug_PurgeInventory();
                            if (i % 100 == 0)
                                AddStringToLog("^1ShopTest Round " + i + "\u0379 ѷ ć");
                        }

                        break;
                    }

                case "setarmoryupgrade":
                    {
                        if (toks.Count() < 3)
                        {
                            AddStringToConsole("setarmoryupgrade: [upgradeenum] [count]");
                            break;
                        }
                        // The first number is cast straight to the ArmoryUpgradeItems enum, so
                        // upgrades are picked by their numeric value.
                        dmArmory.SetUpgradeValue((dmArmory.ArmoryUpgradeItems)dmUtilities.GetIntValue(toks[1]), dmUtilities.GetIntValue(toks[2]));
                        break;
                    }
                case "giveupgradehammer":
                    {
                        // The hammer is generated at the hero's level unless exactly one argument
                        // gives another level.
                        int levelGenForHammer = dungeonMans.iLevel;
                        if (toks.Count() == 2)
                        {
                            levelGenForHammer = dmUtilities.GetIntValue(toks[1]);
                        }
                        dmUpgradeHammer uh = dmUtilities.GenerateUpgradeHammerIfPossible(levelGenForHammer);
                        dungeonMans.AddItemToInventoryList(uh);

                        break;
                    }
                case "setwargearstorage":
                    {
                        // Sets the armory storage slot count straight from toks[1].
                        dmArmory.iNumArmoryStorageSlots = dmUtilities.GetIntValue(toks[1]);
                        break;
                    }
                case "cleararmoryhammer":
                    {
                        // Runs the armory's debug reset of the hammer upgrade list.
                        dmArmory.DebugNukeHammerUpgradeList();
                        AddStringToConsole("boosh!");
                        break;
                    }
                case "unlockallarmoryhammer":
                    {
                        // Runs the armory's debug routine that unlocks every hammer upgrade.
                        dmArmory.DebugUnlockAllArmoryHammer();
                        AddStringToConsole("Kabloooosh!");
                        break;
                    }

                case "addrandomblueprinttoarmory":
                    {
                        dmBlueprintData newbpd = new dmBlueprintData();
                        // Generates blueprint data at the hero's level, adds it to the armory and
                        // logs the item name.
                        newbpd.GenerateBrandNewBlueprintData(dungeonMans.iLevel);
                        dmArmory.AddBlueprintData(newbpd);
                        AddStringToLog("Added Blueprint Data for " + newbpd.GetItemName(), dungeonMans);
                        break;
                    }
                case "newoverworld":
                    {
                        // Basic set up stage, copied from "New" menu option
                        bDuringUpdate = false;
                        // Actor and object lists are emptied and the loading flags set before the
                        // new world is built, so nothing from the old overworld stays live.
                        allActors.Clear();
                        allObjects.Clear();
                        allUpdateActors.Clear();
                        bBuildingNewOverworldInGame = true;
                        bGameNotLoadedYet = true;

                        // Moves the gazetteer over to the new overworld while keeping academy
                        // progress.
                        dmGazetteer.TransferGazetteerToNewOverworldButKeepAcademy();

                        // The thread completion counters start from zero so progress for the new
                        // generation thread is tracked from the start.
                        iThreadCompleteNumber = 0;
                        iOldThreadCompleteNumber = 0;

                        theWorld = new dmVoronoiOverworld();
                        theWorld.InitializeWorld(80, 80, "̉ ࢛ ė ۖ ", strActiveWorldName, this);

                        // The seed is kept in iLastOverworldRandSeed so the same overworld can be
                        // generated again.
                        iLastOverworldRandSeed = dmUtilities.RandomInt();
                        // PrepareForThread must finish before the thread starts, because
                        // GenerateWorldViaThread works from what it sets up.
                        theWorld.PrepareForThread(iLastOverworldRandSeed, this, strActiveWorldName, 0, "base_overworld", null);

                        WorldGenThread = new Thread(theWorld.GenerateWorldViaThread);
                        // Generation runs on its own thread, so this command returns at once.
                        WorldGenThread.Start();
                        break;
                    }

                case "edit_mountain":
                    {
                        ToggleMountainEditMode();
                        break;
                    }
                case "edit_savelevel":
                    {
                        // The level name in toks[1] is passed exactly as typed.
                        EditMode_SaveLevel(toks[1]);
                        break;
                    }
                case "edit_loadlevel":
                    {
                        // The level name in toks[1] is passed exactly as typed.
                        EditMode_LoadLevel(toks[1]);
                        break;
                    }
                case "edit_pulse":
                    {
                        // Pulses every editor actor.
                        EditMode_PulseAllEditorActors();
                        break;
                    }

                case "soe":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("soe: spawn outdoor encounter. Requires an encounter data");
                            return;
                        }

                        // Checks that the generation data exists before it is fetched and cast to
                        // dmOutdoorAreaData.
                        if (!CheckExistsGenerationData(toks[1]))
                        {
                            AddStringToConsole("soe: there is no outdoor encounter named '" + toks[1] + "'");
                            return;
                        }

                        dmGateway spawningGateway = (dmGateway)SpawnActorFromArchetype("default_gateway");

                        dmOutdoorAreaData generationData = (dmOutdoorAreaData)GetGenerationDataArchetype(toks[1]);
                        spawningGateway.levelName = dmUtilities.RollOnTable(generationData.strNamingTable);

                        // Encounters that leave a gateway on the map get a real entrance,
                        // registered as a gazetteer dungeon entry and flagged to be added to the
                        // overworld. Other encounters use the plain default gateway.
                        if (generationData.bLeaveGatewayOnMap)
                        {
                            spawningGateway = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location, toks[1]);

                            //register the new entrance with the Gazetteer
                            int iDungeonEntryNumber = dmGazetteer.GenerateDungeonEntryForLocation(theCurrentLevel.GetTile(dungeonMans.Location), theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location), toks[1]);
                            GazetteerDungeonEntry newGDE = dmGazetteer.GetGDEForDungeon(iDungeonEntryNumber);
                            newGDE.bNeedsToBeAddedToOverworld = true;

                            spawningGateway.levelName = newGDE.strLocationName;
                            spawningGateway.saveName = spawningGateway.levelName.Replace(' ', '_');
                            spawningGateway.saveName += "_f_1";
                            spawningGateway.sprite = theRenderer.GetSpriteByName(generationData.strOverworldGatewaySprite);
                        }
                        // oe_LaunchNonUniqueOutdoorEncounter is true only when no gateway stays on
                        // the map.
                        oe_LaunchNonUniqueOutdoorEncounter = !generationData.bLeaveGatewayOnMap;
                        spawningGateway.Location = dungeonMans.Location;
                        // The launching gateway is never saved or drawn; it only carries the data
                        // for the trip to floor 1.
                        spawningGateway.bDontSave = true;
                        spawningGateway.bDontDrawMe = true;
                        spawningGateway.areaGenerationData = toks[1];
                        spawningGateway.iDestinationFloor = 1;
                        spawningGateway.nextAreaThreat = theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location);
                        spawningGateway.worldArchetypeToLoad = generationData.worldArchetype;
                        spawningGateway.direction = GatewayDirection.down;

                        // Setting the active gateway and bChangeMapThisFrame together starts the
                        // map change on this frame.
                        currentActivatedGateway = spawningGateway;
                        bChangeMapThisFrame = true;

                        break;
                    }
                case "sd":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("sd: requires a dungeon type to spawn");
                            return;
                        }

                        if (!CheckExistsGenerationData(toks[1]))
                        {
                            AddStringToConsole("sd: there is no dungeon type named '" + toks[1] + "'");
                            return;
                        }

                        // Registers a new dungeon of the given type at the hero's tile, using the
                        // local threat. The returned entry supplies the entrance's name and base
                        // threat.
                        int generatedDungeonEntry = dmGazetteer.GenerateDungeonEntryForLocation(theCurrentLevel.GetTile(dungeonMans.Location), theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location), toks[1]);
                        GazetteerDungeonEntry testGDE = dmGazetteer.GetGDEForDungeon(generatedDungeonEntry);

                        dmGateway test = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location, toks[1]);
                        test.iDestinationFloor = 1;
                        test.levelName = testGDE.strLocationName;
                        // The save name is the level name with underscores and "_F_1" added, for
                        // floor 1.
                        test.saveName = test.levelName.Replace(' ', '_');
                        test.saveName += "_F_1";
                        test.nextAreaThreat = testGDE.baseThreat;
                        test.direction = GatewayDirection.down;

                        break;
                    }
                case "st":
                    {
                        //this spawns a town with no town archetype.  It'll be basically a dungeon with Town City Data.
                        //Should auto register the new entrance with the Gazetteer
                        int generatedDungeonEntry4 = dmGazetteer.AddTownInfo("towm", "town_generation_data", dungeonMans.Location, theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location)); ;
                        GazetteerTownEntry testGDE4 = dmGazetteer.GetGTEForTown("towm", ref generatedDungeonEntry4);

                        dmGateway test = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location, "town_generation_data");
                        test.iDestinationFloor = 1;
                        test.levelName = "towm";
                        test.saveName = test.levelName.Replace(' ', '_');
                        test.saveName += "_F_1";
                        // locationDataID ties the entrance to the new town entry.
                        test.locationDataID = generatedDungeonEntry4;
                        test.direction = GatewayDirection.down;

                        break;
                    }
                case "spawnbraviantown":
                    {
                        // Places a bravian town gateway on the overworld at the hero's position,
                        // with a fixed level name.
                        dmGateway newGate = (dmGateway)SpawnActorFromArchetype("bravian_town");

                        newGate.Location = dungeonMans.Location;
                        newGate.iDestinationFloor = 1;
                        newGate.levelName = "Wurmrest Ranch";
                        newGate.saveName = newGate.levelName.Replace(' ', '_');

                        newGate.areaGenerationData = "bravian_town_generation_data";

                        theWorld.AddObjectToTile(newGate, newGate.Location.X, newGate.Location.Y);

                        break;
                    }
                case "spawnacademy":
                    {
                        dmGateway newGate = (dmGateway)SpawnActorFromArchetype("overworld_academy");

                        newGate.Location = dungeonMans.Location;
                        newGate.iDestinationFloor = 1;
                        // A random 1d65536 suffix keeps each debug academy's level and save name
                        // from colliding with earlier ones.
                        newGate.levelName = "DebugAcademy_" + dmUtilities.RollDice("1d65536");
                        newGate.saveName = newGate.levelName.Replace(' ', '_');


                        newGate.areaGenerationData = "academy_data";

                        theWorld.AddObjectToTile(newGate, newGate.Location.X, newGate.Location.Y);

                        break;
                    }

                case "kirkdice":
                    {
                        // Counts all 81 ways that four values from -1 to 1 can add up. Each sum
                        // from -4 to 4 is stored at index sum + 4. The printed split is 1, 4, 10,
                        // 16, 19, 16, 10, 4, 1 out of 81; for example, a sum of 0 comes up 19
                        // times.
                        int total = 0;
                        int[] results = new int[9];
                        for (int a = -1; a < 2; ++a)
                        {
                            for (int b = -1; b < 2; ++b)
                            {
                                for (int c = -1; c < 2; ++c)
                                {
                                    for (int d = -1; d < 2; ++d)
                                    {
                                        int indexValue = a + b + c + d;
                                        indexValue += 4;
                                        results[indexValue]++;
                                        total++;
                                    }
                                }
                            }
                        }
                        for (int i = 0; i < 9; ++i)
                        {
                            AddStringToConsole(" " + (i - 4) + ": " + results[i] + " / " + total);
                        }
                        break;
                    }

                case "reloadtextures":
                    {
                        AddStringToConsole("Reloading textures:");
                        // Calls the renderer's LoadTextures.
                        theRenderer.LoadTextures();
                        break;
                    }

                case "statuseffect":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("statuseffect [effect] : Applies that status effect to the player.");
                            return;
                        }
                        // The hero is both the target of the status effect and its source.
                        dungeonMans.AddNewStatusEffect(toks[1].ToLowerInvariant(), dungeonMans);
                        break;
                    }
                case "testdamagestrings":
                    {
                        // Each line builds a damage string for a random amount from the
                        // RandomInt() % 400 roll, one line per damage type.
                        AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt() % 400, DamageTypes.DMG_FIRE)) + "Ż ΅ ੯ ");
                        AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt() % 400, DamageTypes.DMG_ICE)) + "Ż ΅ ੯ ");
                        AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt() % 400, DamageTypes.DMG_POISON)) + "Ż ΅ ੯ ");
                        AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt() % 400, DamageTypes.DMG_STARLIGHT)) + "Ż ΅ ੯ ");
                        AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt() % 400, DamageTypes.DMG_PURPLE)) + "Ż ΅ ੯ ");
                        break;
                    }
                case "removecurse":
                    {
                        // Slot 7 is the one the messages here call the right hand. Casting to
                        // object makes the null test a plain reference check.
                        if ((object)dungeonMans.equippedItems[7] == null)
                        {
                            AddStringToConsole("removecurse: Removes any curses from the right hand weapon.");
                            return;
                        }
                        // Removes all curses from the item in slot 7.
                        dungeonMans.equippedItems[7].RemoveAllCurses();
                        break;
                    }
                case "enchantequipped":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("enchantequipped [enchant] : Applies the enchant to all gear");
                            return;
                        }
                        // Existence is checked with the token as typed, but the lookup below uses
                        // the lowercased token.
                        if (!CheckExistsGameSystemData(toks[1]))
                        {
                            AddStringToConsole("enchantequipped [enchant] : Applies the enchant to all gear '" + toks[1] + "'");
                            return;
                        }
                        dmMagicModifier zomgEnchant = (dmMagicModifier)GetGameSystemDataArchetype(toks[1].ToLowerInvariant());

                        // Goes through equipment slots 0 to 12 and adds the enchantment to every
                        // slot that holds an item.
                        for (int i = 0; i < 13; ++i)
                        {
                            if ((object)dungeonMans.equippedItems[i] != null)
                            {
                                dungeonMans.equippedItems[i].AddEnchantment(zomgEnchant);
                            }
                        }
                        break;
                    }
                case "legenditem":
                    {
                        if ((object)dungeonMans.equippedItems[7] == null)
                            break;
                        // Flags the slot-7 item as legendary and tints its sprite's magic effect
                        // gold. An empty slot does nothing.
                        dungeonMans.equippedItems[7].bLegendary = true;
                        dungeonMans.equippedItems[7].sprite.magicEffectDrawColor = Color.Gold;
                        break;
                    }
                case "purgeinventory":
                    {
                        // Calls the hero's Debug_PurgeInventory.
                        dungeonMans.Debug_PurgeInventory();
                        break;
                    }

                case "enchantweapon":
                    {
                        if (toks.Count() < 2)
                        {
                            AddStringToConsole("enchantweapon [enchant] : Applies a prefix or suffix to the righthand weapon");
                            return;
                        }
                        if (!CheckExistsGameSystemData(toks[1]))
                        {
                            AddStringToConsole("enchantweapon [enchant] : No prefix or suffix named '" + toks[1] + "'");
                            return;
                        }
                        dmMagicModifier fooBarBaz = (dmMagicModifier)GetGameSystemDataArchetype(toks[1].ToLowerInvariant());

                        if ((object)dungeonMans.equippedItems[7] == null)
                        {
                            AddStringToConsole("enchantweapon [enchant] : Need a weapon in the right hand.");
                            return;
                        }

                        // Adds the enchantment to the slot-7 weapon and echoes the resulting item
                        // name, which includes the new prefix or suffix.
                        dungeonMans.equippedItems[7].AddEnchantment(fooBarBaz);
                        AddStringToConsole("enchantweapon [enchant] : Produced " + dungeonMans.equippedItems[7].GetName());
                        break;
                    }

                default:

                    // Unknown commands are echoed back lowercased, as they were matched.
                    AddStringToConsole("No command '" + toks[0].ToLowerInvariant() + "'");
                    break;
            }
        }
    }
}
