/*
 * Drives the running game with key presses and console commands to check the world outside the
 * main quest line: overworld encounters, town trade, quests, the armorer, death and the memorial,
 * feedback, saving the gazetteer, the academy's NPCs, usable objects and the map and menus.
 * PlayFromAcademy runs a small phase machine from the title menu through a new game and the
 * greeting, then hands each tick to the test's script. A script is an array of predicates over
 * dmGame that the runner moves through only when the current one returns true. The helpers below
 * build those arrays. Test locals captured by the lambdas carry values from one step to a later
 * one, and many steps read or change the static dmGazetteer and dmArmory state directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;

namespace Game.Tests
{
    /// <summary>
    /// Each fact starts its own game through PlayFromAcademy and builds its script from the helpers
    /// here. Assertions run inside Do steps, so a failing check surfaces as an exception out of the
    /// runner, wrapped with the phase and step index reached.
    /// </summary>
    public class WorldJobsTests
    {
        // Starts the game, does what the menu does for a new game (slot 0, world, hero, BeginGameplay), closes the
        // headmaster's greeting, then runs the steps one a tick (a step returns true when done).
        internal static void PlayFromAcademy(int timeoutSeconds, params Func<dmGame, bool>[] steps)
        {
            // phase 0 waits for the title menu, 1 polls NewGame, 2 waits for the greeting and
            // closes it, 3 waits for the hero's turn, and 4 runs the script. frames counts only
            // ticks spent on the preview alert, and step indexes the current script entry.
            int phase = 0, frames = 0, step = 0;
            // The NewGame predicate is built once, outside the tick callback, so the same function
            // instance is polled on every tick of phase 1.
            Func<dmGame, bool> newGame = NewGame("testworld", "Testmans", "class_fighter");
            // Any exception out of Run is rethrown with the phase and step reached, so a stalled
            // script says where it stopped.
            try
            {
                GameDriver.Run(game =>
                {
                    // Until the game has built its main menu object, no phase looks at anything.
                    if (game.mainMenu == null) return false;
                    if (phase == 0)
                    {
                        // Because of the short-circuit &&, frames only grows while the preview
                        // alert is showing. Enter is pressed on the 25th, 50th and so on of those
                        // ticks, so the alert gets time to draw between presses.
                        if (game.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert && ++frames % 25 == 0)
                            GameDriver.Press(game, Keys.Enter);
                        // Once the title is reached, phase becomes 1 and the same tick goes
                        // straight into the phase 1 check below.
                        if (game.mainMenu.eMainMenuState != dmMainMenuInterface.MainMenuState.MMS_MainTitle) return false;
                        phase = 1;
                    }
                    if (phase == 1)
                    {
                        // NewGame returns false until its own work is done. After it reports done,
                        // this tick ends, so the greeting check begins on the next tick.
                        if (!newGame(game)) return false;
                        phase = 2;
                        return false;
                    }
                    if (phase == 2)
                    {
                        // the greeting comes when the fade-in ends
                        if (!game.bDialogBoxMode) return false;
                        // Escape closes the headmaster's greeting. The wait in phase 3 then covers
                        // the frames the game needs to leave dialog mode.
                        GameDriver.Press(game, Keys.Escape);
                        phase = 3;
                        return false;
                    }
                    if (phase == 3)
                    {
                        // This is a looser test than HeroReady: it checks only for no dialog and
                        // the hero's turn, not fade or action points. So the script's first step
                        // should do its own waiting if it presses keys.
                        if (game.bDialogBoxMode || game.gamePhase != GameTurnPhase.WaitForHeroAction) return false;
                        phase = 4;
                    }
                    // At most one step finishes per tick, even when the next one would already be
                    // true, so every step sees at least one fresh frame. An empty steps array
                    // makes steps[0] throw, and the catch below reports it as step 0.
                    if (steps[step](game)) step++;
                    return step == steps.Length;
                }, timeoutSeconds);
            }
            catch (Exception e)
            {
                // step is the zero-based index of the entry that was running, not the count of
                // finished entries. The original exception is kept as the inner exception.
                throw new Exception("stuck in setup phase " + phase + ", step " + step, e);
            }
        }

        // One tick per step: a key press, then the frames that follow see it.
        internal static Func<dmGame, bool> Key(Keys k) => g => { GameDriver.Press(g, k); return true; };

        /// <summary>
        /// The condition is returned unchanged, so a wait step is just a predicate checked once per
        /// tick until it holds.
        /// </summary>
        internal static Func<dmGame, bool> Until(Func<dmGame, bool> condition) => condition;

        /// <summary>
        /// Each call makes its own counter n captured by the returned lambda, so two Wait(5) steps
        /// count separately. The lambda returns true on its ticks-th call: Wait(3) gives false,
        /// false, true. Wait(0) or Wait(1) is done on the first call.
        /// </summary>
        internal static Func<dmGame, bool> Wait(int ticks)
        {
            int n = 0;
            return g => ++n >= ticks;
        }

        /// <summary>
        /// The scripts wait on this before pressing keys meant to make the hero act: it is the
        /// hero's turn, no fade or dialog is running, and the hero has at least 100 action points.
        /// </summary>
        internal static bool HeroReady(dmGame g) => g.gamePhase == GameTurnPhase.WaitForHeroAction && !g.theRenderer.bFadeMode && !g.bDialogBoxMode && g.dungeonMans.iCurrentAP >= 100;

        /// <summary>
        /// These keys are laid out row by row like the numeric keypad, so the index is (dy + 1) * 3
        /// + (dx + 1). For example, dx = 1, dy = -1 gives 0 * 3 + 2 = 2, which is NumPad9. Bump
        /// never uses index 4 (NumPad5) because it never presses for a zero offset.
        /// </summary>
        internal static readonly Keys[] dirKeys = { Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6, Keys.NumPad1, Keys.NumPad2, Keys.NumPad3 };

        // Stands the hero next to the first actor picked (with the console's tp, again while it wanders off) and
        // steps into it.
        internal static Func<dmGame, bool> Bump(Func<dmActor, bool> pick) => g =>
        {
            // The actor is picked again on every tick, so a target that moves is followed. First
            // throws when nothing matches, and the runner reports that with the current step.
            dmActor a = g.allActors.First(pick);
            int dx = a.Location.X - g.dungeonMans.Location.X, dy = a.Location.Y - g.dungeonMans.Location.Y;
            // Adjacent means within one tile in each axis, diagonals included, but not the hero's
            // own tile.
            if (Math.Abs(dx) <= 1 && Math.Abs(dy) <= 1 && (dx != 0 || dy != 0))
            {
                // When already beside the target but unable to act, the step only waits; it does
                // not teleport again.
                if (!HeroReady(g)) return false;
                // For example, a target at dx = -1, dy = 1 gives (1 + 1) * 3 + 0 = 6, which is
                // NumPad1. The bump itself is this single press, and the step is then done.
                GameDriver.Press(g, dirKeys[(dy + 1) * 3 + (dx + 1)]);
                return true;
            }
            // When not adjacent, the eight neighbours of the target are tried orthogonals first,
            // then diagonals. The hero is sent with the console's tp to the first one that is
            // inside the map, not a wall and empty. The step still returns false, so the next tick
            // checks adjacency again. If every neighbour is blocked, nothing happens and the step
            // keeps retrying until the run times out.
            foreach (LocValue d in new[] { new LocValue(1, 0), new LocValue(-1, 0), new LocValue(0, 1), new LocValue(0, -1), new LocValue(1, 1), new LocValue(-1, -1), new LocValue(1, -1), new LocValue(-1, 1) })
            {
                WorldTile t = g.theCurrentLevel.GetTile(a.Location.X + d.X, a.Location.Y + d.Y);
                if (t != null && !t.IsWall() && t.IsEmpty())
                {
                    g.ParseConsoleCommand("tp " + t.Location.X + " " + t.Location.Y);
                    break;
                }
            }
            return false;
        };

        // Out of the academy's north gate (its leave dialog answered yes) onto the overworld.
        internal static Func<dmGame, bool>[] LeaveAcademy() => new[]
        {
            Do(g => g.ParseConsoleCommand("tp 100 155")), Until(HeroReady), Key(Keys.Up),
            Until(g => g.bDialogBoxMode && g.dungeonMans.dialogReason == HeroDialogReason.HERODR_LeaveArea), Key(Keys.Y),
            Until(g => g.theCurrentLevel is dmOverworld && HeroReady(g)),
        };

        // From the overworld through the gateway of the first town (tp onto it, Enter).
        internal static Func<dmGame, bool>[] EnterTown() => new[]
        {
            Do(g =>
            {
                // First throws if the overworld has no town gateway near enough to be among the
                // actors.
                dmGateway gw = g.allActors.OfType<dmGateway>().First(a => a.areaGenerationData == "town_generation_data");
                // After the tp, the next step waits until the game has recorded this gateway as
                // the activated one before pressing Enter.
                g.ParseConsoleCommand("tp " + gw.Location.X + " " + gw.Location.Y);
            }),
            Until(g => HeroReady(g) && g.currentActivatedGateway?.areaGenerationData == "town_generation_data"), Key(Keys.Enter),
            Until(g => g.theCurrentLevel is dmTown && HeroReady(g)),
        };

        // A free 3x3 room for one object: the hero stands in the middle, the object goes to the east.
        private static Func<dmGame, bool> StandBesideNew(string arch, List<int> used) => g =>
        {
            // Tiles are scanned row by row over y 160 to 184 and x 60 to 137. A spot needs a block
            // four columns wide (x - 1 to x + 2) and three rows high to be inside the map,
            // wall-free, empty and unclaimed. The hero stands at (x, y), and East<T> later looks
            // on x + 1.
            for (int y = 160; y < 185; y++)
                for (int x = 60; x < 138; x++)
                {
                    bool ok = true;
                    // Both inner loops test ok in their conditions, so the check stops at the
                    // first unfit tile.
                    for (int dx = -1; dx <= 2 && ok; dx++)
                        for (int dy = -1; dy <= 1 && ok; dy++)
                        {
                            WorldTile t = g.theCurrentLevel.GetTile(x + dx, y + dy);
                            // A tile is keyed as y * 1000 + x. For example, (x 61, y 170) becomes
                            // 170061, which is unique while x stays below 1000. Tiles claimed by
                            // an earlier call in the same test are skipped even if they look
                            // empty, so each object gets its own patch.
                            ok = t != null && !t.IsWall() && t.IsEmpty() && !used.Contains((y + dy) * 1000 + x + dx);
                        }
                    if (!ok) continue;
                    // All twelve tiles of the block are claimed before teleporting, whether or not
                    // the spawn fills them.
                    for (int dx = -1; dx <= 2; dx++)
                        for (int dy = -1; dy <= 1; dy++)
                            used.Add((y + dy) * 1000 + x + dx);
                    // The hero is placed first and the spawn comes second. The whole search,
                    // teleport and spawn happen within a single tick, and the step returns true
                    // straight away.
                    g.ParseConsoleCommand("tp " + x + " " + y);
                    g.ParseConsoleCommand("spawn " + arch + " 1 0");
                    return true;
                }
            // This is reached only when no block in the scanned rectangle qualifies, and the error
            // names the archetype.
            throw new Exception("no free spot for " + arch);
        };

        /// <summary>
        /// This looks only at the tile directly east of the hero. First throws when no object of
        /// type T is there, so it is meant for use right after StandBesideNew has run.
        /// </summary>
        private static T East<T>(dmGame g) where T : dmActor =>
            g.theCurrentLevel.GetTile(g.dungeonMans.Location.X + 1, g.dungeonMans.Location.Y).ContainedObjects().OfType<T>().First();

        /// <summary>
        /// Arrays are spliced in place and a single step is wrapped in a one-element array, keeping
        /// the order. For example, Steps(LeaveAcademy(), Key(Keys.M)) gives the six LeaveAcademy
        /// entries followed by the key. Any other argument type fails the cast.
        /// </summary>
        internal static Func<dmGame, bool>[] Steps(params object[] parts) =>
            parts.SelectMany(p => p is Func<dmGame, bool>[] a ? a : new[] { (Func<dmGame, bool>)p }).ToArray();

        /// <summary>
        /// Leaves the academy, opens and closes the overworld map, walks until an encounter dialog
        /// appears, enters it, then checks that the console's soe command ignores an unknown
        /// encounter but switches to a named one.
        /// </summary>
        [Fact]
        public void OverworldOffersOutdoorEncountersAndTheConsoleSpawnsOne()
        {
            // This flips before each press, so the hero walks Left, Right, Left and stays around
            // the same tiles. The first press is Left, because false becomes true.
            bool bLeft = false;
            // This holds the first encounter level, so later steps can tell by reference whether
            // soe replaced it.
            wgWorldData field = null;
            PlayFromAcademy(150, Steps(LeaveAcademy(),
                // the overworld's map names the places known around the hero
                Key(Keys.M), Until(g => g.bAreaMapMode), Wait(10), Key(Keys.M), Until(g => !g.bAreaMapMode),
                // walk to and fro until the overworld offers an encounter (the countdown is cut short each step)
                Until(g =>
                {
                    // Once a dialog is up, the step ends only if it is an ambush or encounter
                    // prompt. Any other dialog leaves the step returning false, since no key is
                    // pressed while a dialog shows.
                    if (g.bDialogBoxMode)
                        return g.dungeonMans.dialogReason == HeroDialogReason.HERODR_OutdoorAmbush || g.dungeonMans.dialogReason == HeroDialogReason.HERODR_EnterOutdoorEncounter;
                    if (!HeroReady(g)) return false;
                    g.dungeonMans.iTicksTillEncounterChance = 1;
                    GameDriver.Press(g, (bLeft = !bLeft) ? Keys.Left : Keys.Right);
                    return false;
                }),
                Do(g => Assert.IsAssignableFrom<dmOutdoorAreaData>(g.GetGenerationDataArchetype(g.dungeonMans.strOverworldEncounterArc))), Key(Keys.Enter),
                Until(g => g.theCurrentLevel is dmOutdoorEncounter && !g.theRenderer.bFadeMode),
                Do(g =>
                {
                    // The level is stored before soe is tried with a bad name. The check five
                    // ticks later then shows that no level change happened.
                    field = g.theCurrentLevel;
                    Assert.False(g.dungeonMans.bIsInOverworld);
                    // The encounter name must be one of these four.
                    Assert.Contains(g.theCurrentLevel.levelName, new[] { "Windy Meadow", "Quiet Field", "Old Graveyard", "Mossy Graves" });
                    // Single proves there is exactly one hero on the hero's tile, and Same proves
                    // that it is the game's own hero object.
                    Assert.Same(g.dungeonMans, g.theCurrentLevel.GetTile(g.dungeonMans.Location).ContainedObjects().OfType<dmHero>().Single());
                    g.ParseConsoleCommand("soe no_such_encounter");
                }),
                Wait(5), Do(g => Assert.Same(field, g.theCurrentLevel)),
                Do(g => g.ParseConsoleCommand("soe outdoor_plains_encounter")),
                Until(g => g.theCurrentLevel is dmOutdoorEncounter_Plains && g.theCurrentLevel != field && !g.theRenderer.bFadeMode)));
        }

        [Fact]
        public void TownShopkeeperMayorAndInnkeeperTradeWithTheHero()
        {
            // These locals are filled in by earlier Do steps and compared in later ones. money
            // holds the purse just before each trade.
            dmShopkeeper keeper = null;
            dmItem ware = null;
            int money = 0, wares = 0, shopLevel = 0, places = 0;
            GazetteerTownEntry town = null;
            PlayFromAcademy(180, Steps(LeaveAcademy(), EnterTown(),
                // the shopkeeper: buying with an empty purse is refused, with coin it pays the keeper's price
                Do(g => keeper = g.allActors.OfType<dmShopkeeper>().First()), Bump(a => a == keeper), Until(g => g.bDialogBoxMode), Key(Keys.A),
                Until(g => g.bShopMode && !g.bDialogBoxMode), Do(g => { wares = keeper.GetInventoryList().Count; ware = g.displayInventoryList[0].myItem; Assert.True(wares > 0); }),
                Key(Keys.Enter), Until(g => g.bDialogBoxMode), Do(g => Assert.Equal(HeroDialogReason.HERODR_JustADialog, g.dungeonMans.dialogReason)), Key(Keys.Enter),
                Until(g => !g.bDialogBoxMode && g.bShopMode), Do(g => { Assert.Equal(wares, keeper.GetInventoryList().Count); g.ParseConsoleCommand("givecoin 100000"); }),
                Do(g => money = g.dungeonMans.iMoney), Key(Keys.Enter), Until(g => g.bDialogBoxMode && g.dungeonMans.dialogReason == HeroDialogReason.HERODR_ShopTransaction), Key(Keys.Y),
                Until(g => !g.bDialogBoxMode), Do(g =>
                {
                    // The hero pays the keeper-adjusted vendor price of the first listed ware. The
                    // ware moves into the hero's pack, and the keeper's stock drops by one.
                    Assert.Equal(money - keeper.ModifyItemSellToPlayerPrice(ware.GetBuyFromVendorPrice()), g.dungeonMans.iMoney);
                    Assert.Contains(ware, g.dungeonMans.GetInventoryList());
                    Assert.Equal(wares - 1, keeper.GetInventoryList().Count);
                }),
                // ... and sells it back (second answer of the keeper's greeting)
                Key(Keys.Escape), Until(g => !g.bShopMode), Bump(a => a == keeper), Until(g => g.bDialogBoxMode), Key(Keys.B), Until(g => g.bShopMode && !g.bDialogBoxMode),
                // an enchanted ware sells for a fifth of its value with the enchantment
                Do(g => { g.iSelectedInventoryItemIndex = g.displayInventoryList.FindIndex(h => h.myItem == ware); money = g.dungeonMans.iMoney; ware.iMagicPlusToItem = 1; }),
                Key(Keys.Enter), Until(g => g.bDialogBoxMode), Key(Keys.Y), Until(g => !g.bDialogBoxMode), Do(g =>
                {
                    // The sale is checked as a fifth of the base value, truncated by the int cast,
                    // then adjusted by the keeper. For example, a base value of 130 gives 26
                    // before the adjustment. The ware goes back into the keeper's inventory.
                    Assert.Equal(money + keeper.ModifyItemBuyFromPlayerPrice((int)(ware.GetItemBaseValue() * .2f)), g.dungeonMans.iMoney);
                    Assert.DoesNotContain(ware, g.dungeonMans.GetInventoryList());
                    Assert.Contains(ware, keeper.GetInventoryList());
                }),
                Key(Keys.Escape), Until(g => !g.bShopMode),
                // the mayor takes purloined inventory to raise the shop level
                Do(g =>
                {
                    // GetGTEForTown takes id by ref, and the value it writes back is not used
                    // here. The town entry is looked up by the current level's name, and its shop
                    // level is recorded before the hero is given three purloined inventories.
                    int id = 0;
                    town = dmGazetteer.GetGTEForTown(g.theCurrentLevel.levelName, ref id);
                    shopLevel = town.iShopLevel;
                    g.ParseConsoleCommand("giveitem item_purloined_inventory 3");
                }),
                Bump(a => a is NPCTownMayor), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 3), Key(Keys.C), Until(g => g.bGenericHowManyMode),
                Key(Keys.Right), Wait(3), Key(Keys.Enter), Until(g => !g.bGenericHowManyMode), Do(g =>
                {
                    // After one Right and Enter in the how-many prompt, exactly one item has been
                    // handed over: two of three remain and the shop level rose by one.
                    Assert.Equal(shopLevel + 1, town.iShopLevel);
                    Assert.Equal(2, g.dungeonMans.GetItemQuantity("item_purloined_inventory"));
                }),
                Key(Keys.Enter), Until(g => !g.bDialogBoxMode),
                // the innkeeper sells a rumour of a dungeon, then a night's rest
                Do(g => g.ParseConsoleCommand("spawn npc_innkeeper 1 0")), Bump(a => a is dmBartender), Until(g => g.bDialogBoxMode), Key(Keys.A), Wait(5),
                Do(g => { money = g.dungeonMans.iMoney; places = dmGazetteer.locationDictionary.Count; }), Key(Keys.A), Wait(5),
                Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 1), Do(g =>
                {
                    // The rumour costs coin and adds exactly one gazetteer location. The check
                    // takes the last dictionary value as that new entry and expects it to be
                    // rumored.
                    Assert.True(g.dungeonMans.iMoney < money);
                    Assert.Equal(places + 1, dmGazetteer.locationDictionary.Count);
                    Assert.Equal(LocationStatus.rumored, dmGazetteer.locationDictionary.Values.Last().status);
                }),
                Key(Keys.Enter), Wait(5), Key(Keys.C), Wait(5),
                // short of the room's price, accepting brings back the innkeeper's greeting and the purse stays as it was
                Do(g => { money = g.dungeonMans.iMoney; g.dungeonMans.iMoney = 10; }), Key(Keys.A), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 4),
                Do(g => { Assert.Equal(10, g.dungeonMans.iMoney); Assert.False(g.theRenderer.bFadeMode); g.dungeonMans.iMoney = money; }), Key(Keys.C), Wait(5),
                Do(g => money = g.dungeonMans.iMoney), Key(Keys.A),
                Until(g => g.theRenderer.bFadeMode), Until(g => HeroReady(g) && g.dungeonMans.HasStatusEffect("buff_well_rested")),
                Do(g => Assert.True(g.dungeonMans.iMoney < money))));
        }

        [Fact]
        public void QuestGiverOffersAQuestAndPaysOnTurnIn()
        {
            // The quest is built here rather than read from data, so its 250 coin award and goal
            // of 3 kills are known to the assertions.
            dmTownsmans giver = null;
            dmQuest quest = new dmQuest { questName = "Rat Trouble", questPetition = "Rats in the cellar.", questCompletion = "Thanks!", qtType = QuestType.QT_KILL_MONSTER,
                targetMonster = "giant_rat", iGoalQuantity = 3, iCoinAward = 250, iXPAward = 10, giverState = QuestGiverState.QGS_ReadyToGiveQuest };
            int money = 0;
            PlayFromAcademy(90,
                Do(g =>
                {
                    // The exact-type check skips subclasses of dmTownsmans such as the academy's
                    // NPCs, so this picks a plain townsman whose archetype name contains trainee.
                    giver = g.allActors.OfType<dmTownsmans>().First(t => t.GetType() == typeof(dmTownsmans) && t.ArchetypeName.Contains("trainee"));
                    // The quest must be in the gazetteer's list, and its name set on the giver,
                    // before UpdateQuestGiverStatus refreshes the giver's state, so that the next
                    // bump offers it.
                    dmGazetteer.questList.Add(quest);
                    giver.questToGive = quest.questName;
                    giver.UpdateQuestGiverStatus(g);
                }),
                Bump(a => a == giver), Until(g => g.bQuestAcceptDialogMode), Key(Keys.Y), Until(g => !g.bQuestAcceptDialogMode), Do(g =>
                {
                    // Accepting moves the quest into the hero's list and puts its giver state into
                    // the waiting-for-turn-in state.
                    Assert.Contains(quest, dmGazetteer.heroCurrentQuestList);
                    Assert.Equal(QuestGiverState.QGS_WantToAcceptTurnInButNotComplete, quest.giverState);
                    // The kills and the ready flag are set here, yet the bump below still offers
                    // nothing. Only after giverState is set to QGS_QuestComplete and the giver is
                    // refreshed does the turn-in dialog appear.
                    quest.iKillsMade = 3;
                    quest.bReadyToTurnIn = true;
                }),
                Key(Keys.J), Until(g => g.bQuestLogMode), Wait(5), Key(Keys.Escape), Until(g => !g.bQuestLogMode),
                // not done yet: bumping the giver offers nothing
                Bump(a => a == giver), Wait(10), Do(g => Assert.False(g.bQuestAcceptDialogMode || g.bQuestTurnInDialogMode)),
                Do(g => { quest.giverState = QuestGiverState.QGS_QuestComplete; giver.UpdateQuestGiverStatus(g); money = g.dungeonMans.iMoney; }),
                Bump(a => a == giver), Until(g => g.bQuestTurnInDialogMode), Key(Keys.Y), Until(g => !g.bQuestTurnInDialogMode), Do(g =>
                {
                    // Turning in pays exactly the quest's 250 coin, marks the quest completed,
                    // drops it from the hero's list and clears the giver's quest name.
                    Assert.Equal(money + 250, g.dungeonMans.iMoney);
                    Assert.True(quest.bQuestCompleted);
                    Assert.DoesNotContain(quest, dmGazetteer.heroCurrentQuestList);
                    Assert.Null(giver.questToGive);
                }));
        }

        [Fact]
        public void ArmorerMeltsGearAndKeepsWargearInTheVault()
        {
            // This is the item in equipment slot 7 right after enchantweapon. The vault checks
            // compare against this reference.
            dmItem sword = null;
            PlayFromAcademy(120,
                Do(g => { g.ParseConsoleCommand("giveitem helm_cap"); g.ParseConsoleCommand("enchantweapon wargear_of_the_bear"); sword = g.dungeonMans.equippedItems[7]; }),
                Bump(a => a is NPCAcademyArmorer), Until(g => g.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.main),
                Do(g => Assert.False(dmArmory.CanAffordUpgrade(10, 1))),
                // melt (fifth choice): the cap becomes tier-one metal
                Key(Keys.Down), Wait(3), Key(Keys.Down), Wait(3), Key(Keys.Down), Wait(3), Key(Keys.Down), Wait(3), Key(Keys.Enter),
                Until(g => dmArmory.menuState == dmArmory.ArmoryMenuState.choose_melt), Key(Keys.Enter),
                Until(g => dmArmory.menuState == dmArmory.ArmoryMenuState.confirm_melt), Key(Keys.Enter),
                Until(g => dmArmory.menuState == dmArmory.ArmoryMenuState.post_melt), Do(g =>
                {
                    // CanAffordUpgrade(10, 1) was false before the melt, so the metal from melting
                    // the cap is what changes the answer.
                    Assert.True(dmArmory.CanAffordUpgrade(10, 1));
                    Assert.Equal(0, g.dungeonMans.GetItemQuantity("helm_cap"));
                }),
                Key(Keys.Enter), Until(g => dmArmory.menuState == dmArmory.ArmoryMenuState.choose_melt), Key(Keys.Escape),
                Until(g => dmArmory.menuState == dmArmory.ArmoryMenuState.main),
                // the vault (fourth choice): store the wargear sword, then take it out again
                Key(Keys.Down), Wait(3), Key(Keys.Down), Wait(3), Key(Keys.Down), Wait(3), Key(Keys.Enter),
                Until(g => dmArmory.menuState == dmArmory.ArmoryMenuState.storage_main_menu), Key(Keys.Enter), Until(g => g.bShopMode),
                Do(g => Assert.Equal(new[] { sword }, g.displayInventoryList.Select(h => h.myItem))), Key(Keys.Enter),
                Until(g => g.bDialogBoxMode), Key(Keys.Y), Until(g => !g.bDialogBoxMode), Do(g =>
                {
                    // The vault holds only the sword. It has left the hero's pack, and equipment
                    // slot 7 is empty.
                    Assert.Equal(new[] { sword }, dmArmory.wargearStorage);
                    Assert.DoesNotContain(sword, g.dungeonMans.GetInventoryList());
                    Assert.Null(g.dungeonMans.equippedItems[7]);
                }),
                Until(g => !g.bShopMode), Key(Keys.Down), Wait(3), Key(Keys.Enter), Until(g => g.bShopMode), Key(Keys.Enter), Until(g => g.bDialogBoxMode), Key(Keys.Y),
                Until(g => !g.bDialogBoxMode), Do(g =>
                {
                    // Taking it out empties the vault and returns the same sword object to the
                    // pack.
                    Assert.Empty(dmArmory.wargearStorage);
                    Assert.Contains(sword, g.dungeonMans.GetInventoryList());
                }));
        }

        /// <summary>
        /// Kills the hero on the first floor of a standard dungeon, checks the death record and the
        /// deleted save folder, returns to the menu through the kill screen, starts a second hero
        /// by hand, and has that hero find the first one's memorial in the same dungeon.
        /// </summary>
        [Fact]
        public void DeadHeroIsRecordedTheKillScreenLeadsBackToTheMenuAndTheNextHeroFindsAMemorial()
        {
            string heroDir = null;
            // This holds the gateway's locationDataID, so the same dungeon is found again after
            // the hero changes.
            int dungeon = 0;
            dmDeadDungeonmansMemorial pyre = null;
            PlayFromAcademy(240, Steps(LeaveAcademy(),
                Do(g =>
                {
                    // First takes the first standard_dungeon_a gateway among the overworld's
                    // actors. Its id, not its archetype, is used from here on.
                    dmGateway gw = g.allActors.OfType<dmGateway>().First(a => a.areaGenerationData == "standard_dungeon_a");
                    dungeon = gw.locationDataID;
                    g.ParseConsoleCommand("tp " + gw.Location.X + " " + gw.Location.Y);
                }),
                Until(g => HeroReady(g) && g.currentActivatedGateway?.locationDataID == dungeon), Key(Keys.Enter), Until(g => g.theCurrentLevel is dmDungeonLevel_Structured && HeroReady(g)),
                Do(g =>
                {
                    // The path is built with backslashes, lowercased, then given the platform's
                    // separator. For example, worlds\testworld\Testmans becomes
                    // worlds/testworld/testmans on a system that uses slashes.
                    heroDir = (dmUtilities.GetSaveDirectory(0) + "worlds\\testworld\\Testmans").ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar);
                    Assert.True(Directory.Exists(heroDir));
                    // The folder is checked to exist first, so its absence later shows that death
                    // removed it.
                    g.ParseConsoleCommand("takedamage 1000");
                }),
                Until(g => g.bSongAndDanceMode), Do(g =>
                {
                    // The record must show the hero dead, killed by himself, holding weapon_sword,
                    // on floor 1 of the remembered dungeon. An epitaph must be set, and the game
                    // must be waiting for Enter or Space.
                    RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter("Testmans");
                    Assert.False(rec.bIsAlive);
                    Assert.Equal("Testmans", rec.strEnemyRival); // the console damage has no source: the hero killed [himself]
                    Assert.Equal("weapon_sword", rec.strWeaponArchOnDeath);
                    // The dungeon id and floor are compared as one array, so a failure shows both
                    // values.
                    Assert.Equal(new[] { dungeon, 1 }, new[] { rec.iDeathLocation_GDE_ID, rec.iDeathLocation_Floor });
                    Assert.False(string.IsNullOrEmpty(g.strEpitaph));
                    Assert.False(Directory.Exists(heroDir));
                    Assert.True(g.bWaitingForPlayerToPressEnterOrSpace);
                }),
                // [Enter] lets the kill screen come; its second choice goes back to the main menu
                Key(Keys.Enter), Until(g => g.bHideGameUI), Wait(5), Key(Keys.Down), Wait(5), Key(Keys.Enter),
                Until(g => g.bShowMainMenu), Do(g =>
                {
                    // The menu is up, and neither the feedback form nor the death sequence is
                    // still open.
                    Assert.False(g.bSendFeedbackMode || g.bSongAndDanceMode);
                    // the next hero of the academy, as the menu makes one
                    g.iSaveSlot = 0;
                    // These steps follow the menu's order for a new hero: name, gazetteer record,
                    // saved gazetteer, spawned hero with class and sprite, then BeginGameplay. If
                    // BeginGameplay returns false, the menu's error text becomes the assertion
                    // message.
                    g.strPlayerName = "Nextmans";
                    dmGazetteer.AddRecordOfPlayerCharacter(new RecordOfPlayerCharacter { strName = "Nextmans", bIsAlive = true, bIsHero = true, strClassName = "Fightermans" });
                    g.SaveGazetteerData();
                    g.dungeonMans = g.SpawnDungeonmans();
                    g.dungeonMans.strCharacterClassArch = "class_fighter";
                    g.dungeonMans.strFriendlyClassName = "Fightermans";
                    g.dungeonMans.heroData = g.heroSpriteData[0];
                    Assert.True(g.BeginGameplay(true), g.mainMenu.strErrorText);
                    // The menu is hidden by hand after BeginGameplay, and the following steps wait
                    // for the new hero's greeting.
                    g.bShowMainMenu = false;
                }),
                Until(g => g.bDialogBoxMode), Key(Keys.Escape), Until(HeroReady), LeaveAcademy(),
                Do(g =>
                {
                    // The dungeon is found by the stored id rather than by its archetype.
                    dmGateway gw = g.allActors.OfType<dmGateway>().First(a => a.locationDataID == dungeon);
                    g.ParseConsoleCommand("tp " + gw.Location.X + " " + gw.Location.Y);
                }),
                Until(g => HeroReady(g) && g.currentActivatedGateway?.locationDataID == dungeon), Key(Keys.Enter), Until(g => g.theCurrentLevel is dmDungeonLevel_Structured && HeroReady(g)),
                // the fallen hero's pyre waits on the floor where he died; it gives its experience to whoever finds it
                Do(g => pyre = g.allActors.OfType<dmDeadDungeonmansMemorial>().Single()), Bump(a => a == pyre), Until(g => g.bDialogBoxMode), Do(g =>
                {
                    // Reaching the pyre marks the dead hero's record as collected and gives the
                    // new hero some experience.
                    Assert.True(dmGazetteer.GetRecordOfPlayerCharacter("Testmans").bHasBeenCollectedByFutureGraduate);
                    Assert.True(g.dungeonMans.iCurrentXP > 0);
                })));
        }

        [Fact]
        public void FeedbackIsSentFromTheMenuAndAfterDeathWithoutHoldingUpTheGame()
        {
            // sent is stamped just before the key that sends. Each check then requires the form to
            // close within two seconds of that stamp.
            DateTime sent = DateTime.MinValue;
            PlayFromAcademy(120,
                // in-game menu, first box: category page, then the message page (message, email, send)
                Key(Keys.Tab), Until(g => g.bDrawMainInGameMenu), Do(g => g.theRenderer.ui_iMainGameMenuSelectedBox = 0), Key(Keys.Enter),
                Until(g => g.bSendFeedbackMode), Key(Keys.Down), Wait(3), Key(Keys.Enter), Until(g => g.theRenderer.ui_iFeedbackWindowPage == 1),
                Key(Keys.H), Wait(3), Key(Keys.I), Until(g => g.mainMenu.strFeedbackMessage == "hi"), Key(Keys.Down), Wait(3), Key(Keys.Down),
                Until(g => g.theRenderer.ui_iSecondFeedbackPageWindowIndex == 2), Do(g => sent = DateTime.Now), Key(Keys.Enter),
                Until(g => !g.bSendFeedbackMode), Do(g =>
                {
                    // The form closes quickly, the message is cleared, and play continues without
                    // the main menu.
                    Assert.True(DateTime.Now - sent < TimeSpan.FromSeconds(2));
                    Assert.Equal("", g.mainMenu.strFeedbackMessage);
                    Assert.False(g.bShowMainMenu);
                }),
                // end of the game: the kill screen's first choice is the feedback form; leaving it sends and opens the menu
                Do(g => g.ParseConsoleCommand("takedamage 1000")), Until(g => g.bWaitingForPlayerToPressEnterOrSpace), Key(Keys.Enter), Until(g => g.bHideGameUI),
                Wait(5), Key(Keys.Enter), Until(g => g.bSendFeedbackMode && g.theRenderer.ui_bEndGameFeedback), Key(Keys.X), Until(g => g.mainMenu.strFeedbackMessage == "x"),
                Do(g => sent = DateTime.Now), Key(Keys.Escape), Until(g => g.bShowMainMenu), Do(g =>
                {
                    // Sending from the end-game form also returns quickly, leaves feedback mode
                    // and clears the message.
                    Assert.True(DateTime.Now - sent < TimeSpan.FromSeconds(2));
                    Assert.False(g.bSendFeedbackMode);
                    Assert.Equal("", g.mainMenu.strFeedbackMessage);
                }));
        }

        [Fact]
        public void GazetteerIsSavedAndReadBackWithTheHeroRecords()
        {
            // Each location is snapshotted as name/x,y in dictionary order, so the check after
            // reloading covers both the content and the order.
            string[] places = null;
            PlayFromAcademy(90,
                Do(g =>
                {
                    // A dead hero record with five distinct fields is added, and the first town's
                    // shop level is set to 2. After the save, the clear and the reload, each of
                    // these must come back.
                    dmGazetteer.AddRecordOfPlayerCharacter(new RecordOfPlayerCharacter { strName = "Oldmans", bIsHero = true, bIsAlive = false, strClassName = "Wizardmans", iFinalLevel = 7, strEnemyRival = "Gorzo", iDeathLocation_Floor = 2, strWeaponArchOnDeath = "weapon_staff" });
                    dmGazetteer.locationDictionary.Values.OfType<GazetteerTownEntry>().First().iShopLevel = 2;
                    places = dmGazetteer.locationDictionary.Values.Select(l => l.strLocationName + "/" + l.location.X + "," + l.location.Y).ToArray();
                }),
                // F12 saves everything; the gazetteer is then read back as Continue does
                Key(Keys.F12), Wait(10), Do(g =>
                {
                    // Clearing first and checking that Oldmans is gone shows that the values seen
                    // afterwards come from the file, not from memory.
                    dmGazetteer.ClearGazetteer(g);
                    Assert.Null(dmGazetteer.GetRecordOfPlayerCharacter("Oldmans"));
                    Assert.True(g.LoadGazetteerData());
                    Assert.Equal(places, dmGazetteer.locationDictionary.Values.Select(l => l.strLocationName + "/" + l.location.X + "," + l.location.Y).ToArray());
                    Assert.Equal(2, dmGazetteer.locationDictionary.Values.OfType<GazetteerTownEntry>().First().iShopLevel);
                    RecordOfPlayerCharacter hero = dmGazetteer.GetRecordOfPlayerCharacter("Testmans"), old = dmGazetteer.GetRecordOfPlayerCharacter("Oldmans");
                    Assert.True(hero.bIsAlive && hero.bIsHero);
                    Assert.Equal("Fightermans", hero.strClassName);
                    Assert.False(old.bIsAlive);
                    // The five fields of the dead hero are compared as one array.
                    Assert.Equal(new object[] { "Wizardmans", 7, "Gorzo", 2, "weapon_staff" }, new object[] { old.strClassName, old.iFinalLevel, old.strEnemyRival, old.iDeathLocation_Floor, old.strWeaponArchOnDeath });
                }));
        }

        [Fact]
        public void AcademyNpcsServeTheHero()
        {
            // This holds the base stremf before the proof is spent, and the check after spending
            // expects it one higher.
            int stremf = 0;
            dmItem prize = null;
            dmUnidentifiedItemDescriptor potion = null;
            wgWorldData academy = null;
            PlayFromAcademy(150,
                // drill sergeant: a proof of stremf is two points to spend on base stats
                Do(g =>
                {
                    // A single proof of stremf is unlocked. After one point goes to stremf, one
                    // unspent point must remain.
                    dmGazetteer.academyProgress.AddUnlock(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF, null);
                    stremf = g.dungeonMans.GetBaseStat(CharacterStat.STAT_Stremf);
                }),
                Bump(a => a.ArchetypeName == "npc_academy_drill_sgt"), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 3), Key(Keys.A),
                Until(g => g.bSpendProofsMode), Key(Keys.Right), Wait(3), Key(Keys.Enter), Wait(3), Key(Keys.Left), Wait(3), Key(Keys.Enter), Until(g => !g.bSpendProofsMode),
                Do(g =>
                {
                    Assert.Equal(stremf + 1, g.dungeonMans.GetBaseStat(CharacterStat.STAT_Stremf));
                    Assert.Equal(1, dmGazetteer.academyProgress.iUnspentProofsOfStremf);
                    // The shard discovery flag is set and three shards are given. Moving two of
                    // them leaves one with the hero and two in the academy's count.
                    dmGazetteer.bStarshardDiscovered = true;
                    g.ParseConsoleCommand("giveitem academyitem_star_shard 3");
                }),
                // star orb: shards moved from the hero into the academy's pool
                Bump(a => a is dmStarshardOrb), Until(g => g.bMoveShardsMode), Key(Keys.Right), Wait(3), Key(Keys.Right), Wait(3), Key(Keys.Enter), Wait(3),
                Key(Keys.Left), Wait(3), Key(Keys.Enter), Until(g => !g.bMoveShardsMode), Do(g =>
                {
                    Assert.Equal(1, g.dungeonMans.GetItemQuantity("academyitem_star_shard"));
                    Assert.Equal(2, dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD));
                    // The ring is put straight into the award chest's list. Bumping the war chest
                    // must move it into the hero's pack and empty the list.
                    prize = g.SpawnItemFromArchetype("ring_of_streamer");
                    dmGazetteer.itemsInAwardChest.Add(prize);
                }),
                // war chest: hands over what the award chest holds
                Bump(a => a is dmAcademyWarchest), Until(g => g.bDialogBoxMode), Do(g =>
                {
                    Assert.Contains(prize, g.dungeonMans.GetInventoryList());
                    Assert.Empty(dmGazetteer.itemsInAwardChest);
                }),
                Key(Keys.Enter), Until(g => !g.bDialogBoxMode),
                // the crypt's unique treasure, once fetched, comes back each time the unique treasures are reset
                Do(g =>
                {
                    // A treasure taken from rank 5 is removed, so a second request gives null.
                    // Resetting the list brings the same legendary weapon back.
                    dmGazetteer.academyProgress.ResetUniqueAcademyTreasureList();
                    Assert.Equal("weapon_1h_legendary", dmGazetteer.academyProgress.GetAndRemoveUniqueTreasureFromRank(5));
                    Assert.Null(dmGazetteer.academyProgress.GetAndRemoveUniqueTreasureFromRank(5));
                    dmGazetteer.academyProgress.ResetUniqueAcademyTreasureList();
                    Assert.Equal("weapon_1h_legendary", dmGazetteer.academyProgress.GetAndRemoveUniqueTreasureFromRank(5));
                }),
                // alchemist: his training, the second answer, costs 100 gold; an empty purse gets nothing
                Do(g =>
                {
                    // The alchemist is unlocked with the loader's setter. Single fails unless
                    // exactly one random item descriptor is a potion, and that potion must still
                    // be unidentified after the empty-purse attempt.
                    dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST, 1);
                    potion = dmGazetteer.allRandomItemIDs.Single(d => d.itemType == "potion");
                    g.dungeonMans.iMoney = 0;
                }),
                Bump(a => a is NPCAcademyAlchemist), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 2), Key(Keys.B), Until(g => !g.bDialogBoxMode),
                Do(g => { Assert.False(potion.bIdentified); Assert.Equal(0, g.dungeonMans.iMoney); g.dungeonMans.iMoney = 150; }),
                Bump(a => a is NPCAcademyAlchemist), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 2), Key(Keys.B), Until(g => !g.bDialogBoxMode),
                Do(g => { Assert.True(potion.bIdentified); Assert.Equal(50, g.dungeonMans.iMoney); }),
                // librarian: with the library unlocked, the first answer takes her training and she says so
                Do(g => dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.LIBRARY, 1)),
                Bump(a => a is NPCAcademyLibrarian), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 2), Key(Keys.A),
                Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 1), Key(Keys.Enter), Until(g => !g.bDialogBoxMode),
                // gravedigger: after three necromansy unlocks he teaches it and the academy is rebuilt
                // (the rebuilt academy also gets a museum and a ghost teacher's room)
                Do(g =>
                {
                    // The current level is kept so that the rebuilt academy can be told apart from
                    // it by reference once the gravedigger's training finishes.
                    g.ParseConsoleCommand("setnecro 3");
                    academy = g.theCurrentLevel;
                    // A dead teacher record with mastery_weapons is added along with the monster
                    // knowledge unlock, before the rebuild that includes the ghost teacher's room.
                    dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE, 1);
                    dmGazetteer.AddRecordOfPlayerCharacter(new RecordOfPlayerCharacter { strName = "Oldmans", bIsHero = true, bIsTeacher = true, iFinalLevel = 10, strBestMasteryArc = "mastery_weapons", strHeroSprite = "hero_sprite" });
                }),
                Bump(a => a is NPCAcademyGravedigger), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 2), Key(Keys.A),
                Until(g => g.bDialogBoxMode && dmGazetteer.bNecromansyUnlocked), Key(Keys.Enter),
                Until(g => g.theCurrentLevel is dmAcademy && g.theCurrentLevel != academy && HeroReady(g)),
                // ghost teacher: the dead teacher's best mastery comes back in full
                Bump(a => a is NPCAcademyGhostTeacher), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 2), Key(Keys.A), Until(g => g.currentDialogBox.iNumResponses == 1),
                Do(g => Assert.Equal(2, g.dungeonMans.GetMasteryOrUseDefault((dmMastery)g.GetGameSystemDataArchetype("mastery_weapons")).iPointsSpentByPlayer)),
                Key(Keys.Enter), Until(g => !g.bDialogBoxMode),
                // saved and read back, he still knows whose ghost he is, and saves again
                Do(g =>
                {
                    // Single fails unless exactly one ghost teacher stands in the rebuilt academy.
                    var ghost = g.allActors.OfType<NPCAcademyGhostTeacher>().Single();
                    var loaded = new NPCAcademyGhostTeacher();
                    // What SavedAndReread returns for the ghost is read into a fresh instance,
                    // which must point to the very same record object. The reread ghost is then
                    // passed through SavedAndReread once more.
                    loaded.ReadFromSaveGame(SavedAndReread(ghost), g);
                    Assert.Same(ghost.myRecord, loaded.myRecord);
                    SavedAndReread(loaded);
                }),
                // curator: a mysterious item of rank one is identified into an academy treasure
                Do(g => dmGazetteer.museumIdentifiedItemsCount[0] = 1), Bump(a => a is NPCAcademyCurator), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 4),
                Key(Keys.C), Until(g => g.bMuseumItemMode), Key(Keys.Enter), Until(g => dmGazetteer.museumIdentifiedItemsCount[0] == 0), Do(g =>
                    Assert.Contains(g.dungeonMans.GetInventoryList(), i => i.ArchetypeName == "weapon_1h_legendary" || i.ArchetypeName == "weapon_bow_legendary")),
                Key(Keys.Escape), Until(g => !g.bMuseumItemMode));
        }

        [Fact]
        public void UsableWorldObjectsAnswerTheHero()
        {
            // This is one claim list for every StandBesideNew call in this test, so the coins, the
            // chests, the pool, the door, the portal and the trap each get a separate patch of
            // floor.
            List<int> used = new List<int>();
            dmContainer chest = null;
            dmMagicPool pool = null;
            dmDoor door = null;
            dmTeleportal portal = null;
            // The portal's destination is the tile diagonally up and left of the hero, so arriving
            // there shows that the teleport happened.
            LocValue target = new LocValue();
            int potions = 0, attacks = 0;
            PlayFromAcademy(150,
                // coins and a dropped item are picked up by stepping on them
                StandBesideNew("coins_gold", used), Do(g => East<dmCoins>(g).iQuantity = 25), Until(HeroReady), Key(Keys.Right), Until(g => g.dungeonMans.iMoney == 25),
                Do(g => ((dmContainer)g.actorArchetypes.Single(a => a.ArchetypeName == "chest_fancy")).bBlockWhenOpen = true),
                StandBesideNew("chest_fancy", used), Do(g =>
                {
                    // The hero's potion count is taken before a potion is dropped one tile south.
                    // Stepping Down must raise the count by exactly one, and Up goes back to the
                    // spot beside the chest.
                    potions = g.dungeonMans.GetItemQuantity("potion_healing");
                    g.DropItemAtLocation("potion_healing", new LocValue(g.dungeonMans.Location.X, g.dungeonMans.Location.Y + 1));
                }),
                Until(HeroReady), Key(Keys.Down), Until(g => g.dungeonMans.GetItemQuantity("potion_healing") == potions + 1), Key(Keys.Up), Until(HeroReady),
                // a chest opens once; this one's kind is defined to block when open (block_when_open), so it stays in the way
                Do(g => chest = East<dmContainer>(g)), Key(Keys.Right), Until(g => chest.bExhausted), Do(g => Assert.True(chest.bBlockTileEntry)),
                // a chest broken with no one to pick its loot up tosses the loot out beside it
                StandBesideNew("chest_fancy", used), Do(g =>
                {
                    // The chest is broken with a null attacker, so there is no one to collect the
                    // loot, and a delayed event carrying treasure must be queued.
                    East<dmContainer>(g).TakeDamage(1000, null);
                    Assert.Contains(g.delayedGameEvents, e => e.treasureToDrop != null);
                }),
                // a magic pool asks first, then its water takes effect and it is empty
                StandBesideNew("mysterious_pool", used), Until(HeroReady), Do(g => pool = East<dmMagicPool>(g)), Key(Keys.Right),
                Until(g => g.bDialogBoxMode), Key(Keys.Y), Until(g => pool.bEmpty), Do(g => Assert.True(g.dungeonMans.HasStatusEffect("se_pool_blessing") || g.dungeonMans.HasStatusEffect("se_pool_curse"))),
                // a closed door opens when bumped
                StandBesideNew("simple_door", used), Until(HeroReady), Do(g => { door = East<dmDoor>(g); door.TryCloseDoor(null); }), Key(Keys.Right), Until(g => door.bOpen),
                // a teleportal, set up as the levels do, asks and moves the hero
                StandBesideNew("ground_teleportal", used), Do(g =>
                {
                    // The portal is pointed at target, and its dialog text and both answers are
                    // set to empty strings before the hero steps in.
                    portal = East<dmTeleportal>(g);
                    target = new LocValue(g.dungeonMans.Location.X - 1, g.dungeonMans.Location.Y - 1);
                    portal.teleportLocation = target;
                    portal.strEntryDialogText = portal.strResponse1 = portal.strResponse2 = "";
                }),
                Until(HeroReady), Key(Keys.Right), Until(g => g.bDialogBoxMode), Key(Keys.Y), Until(g => g.dungeonMans.Location == target),
                // a trap fires its power on whoever steps on it: its bolt's roll, hit or miss, goes in the record book as an attack on the hero
                StandBesideNew("dart_trap", used), Until(HeroReady), Do(g => attacks = AttacksOnHero(g)), Key(Keys.Right), Until(g => AttacksOnHero(g) > attacks));
        }

        /// <summary>
        /// The hero's current level indexes the record book's collection, and the counts of all its
        /// lists are summed. The trap step passes once this sum rises above the value taken before
        /// stepping on the trap.
        /// </summary>
        private static int AttacksOnHero(dmGame g) => dmRecordBook.theBook.monsterAttackHeroCollection[g.dungeonMans.iLevel].Values.Sum(l => l.Count);

        [Fact]
        public void AreaMapInGameMenuHelpAndQuestLogOpenAndClose()
        {
            // This is the map anchor when the map opens. One Left press must move its X by exactly
            // -1.
            LocValue anchor = new LocValue();
            PlayFromAcademy(90,
                Key(Keys.M), Until(g => g.bAreaMapMode), Do(g => anchor = g.dungeonMans.drawAreaMapAnchor), Key(Keys.Left),
                Until(g => g.dungeonMans.drawAreaMapAnchor.X == anchor.X - 1), Key(Keys.M), Until(g => !g.bAreaMapMode && !g.bGameMenuIsOpen),
                // the menu's third box is the map
                Key(Keys.Tab), Until(g => g.bDrawMainInGameMenu), Do(g => g.theRenderer.ui_iMainGameMenuSelectedBox = 0), Key(Keys.Right), Wait(3), Key(Keys.Right),
                Until(g => g.theRenderer.ui_iMainGameMenuSelectedBox == 2), Key(Keys.Enter), Until(g => g.bAreaMapMode && !g.bDrawMainInGameMenu), Key(Keys.Escape),
                Until(g => !g.bAreaMapMode),
                Key(Keys.H), Until(g => g.bHelpMode), Do(g => g.iReadMeLine = 0), Key(Keys.Down), Until(g => g.iReadMeLine == 3), Key(Keys.H), Until(g => !g.bHelpMode),
                Key(Keys.J), Until(g => g.bQuestLogMode), Wait(5), Key(Keys.J), Until(g => !g.bQuestLogMode && !g.bOptionsMode));
        }
    }
}
