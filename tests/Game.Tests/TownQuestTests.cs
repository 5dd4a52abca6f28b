/*
 * End-to-end tests that drive a running game through a town death, a town quest from offer to
 * turn-in, a named-monster quest, and the academy curator's dialog. Each test is a flat list of
 * per-tick steps handed to PlayFromAcademy, built from the step helpers of WorldJobsTests and
 * GameDriver. DoTheQuest is the one step builder made here: it keeps its spawned foe between ticks
 * in a captured variable and ends only when the quest reports ready to turn in. Quests are read
 * through dmGazetteer, so the assertions see the same shared state the game changes.
 */
using System;
using System.Linq;
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;
using static Game.Tests.WorldJobsTests;

namespace Game.Tests
{
    public class TownQuestTests
    {
        // Does what the quest asks, whatever kind it is: a monster it names (by tag, or the named one) is put east of the
        // hero and struck down; an item quest's drop is then picked up from where it fell. Until the quest is done.
        private static Func<dmGame, bool> DoTheQuest(Func<dmQuest> getQuest)
        {
            // Captured by the returned lambda, so it lasts across ticks. Null means a foe must be
            // spawned. Non-null means that foe is being fought, or its drop is being collected.
            dmMonster foe = null;
            return g =>
            {
                // The quest is read through the delegate on every tick rather than once. The test
                // rebinds its quest variable after the gazetteer reload, before this step runs.
                dmQuest q = getQuest();
                if (q.bReadyToTurnIn) return true;
                if (!HeroReady(g)) return false;
                // Health is topped up on every tick so the fights cannot kill the hero before the
                // quest is done.
                g.dungeonMans.health = g.dungeonMans.maxHealth;
                if (foe == null)
                {
                    // away from the town's edge, where a step asks to leave
                    WorldTile spot = g.theCurrentLevel.worldTileData.First(t => t.Location.X > 2 && t.Location.Y > 2 && t.Location.X < g.theCurrentLevel.WorldSizeX - 4 && !t.IsWall() && t.IsEmpty() &&
                        g.theCurrentLevel.GetTile(t.Location.X + 1, t.Location.Y) is WorldTile e && !e.IsWall() && e.IsEmpty());
                    // A named-monster quest spawns the archetype of its first named target. Any
                    // other kind takes the first creature archetype whose tags contain
                    // targetMonster, so that tag must match some archetype or First throws.
                    string arc = q.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER ? q.namedMonstersToCrush[0].monsterArc
                        : g.actorArchetypes.OfType<dmCreature>().First(c => c.tags.Contains(q.targetMonster)).ArchetypeName;
                    // The hero is teleported before the spawn, because the new monster is then
                    // read from the tile east of the spot.
                    g.ParseConsoleCommand("tp " + spot.Location.X + " " + spot.Location.Y);
                    g.ParseConsoleCommand("spawn " + arc + " 1 0");
                    foe = g.theCurrentLevel.GetTile(spot.Location.X + 1, spot.Location.Y).ContainedObjects().OfType<dmMonster>().First();
                    // One hit point lets a single blow kill it.
                    foe.health = 1;
                    // The foe is given the target's name so that it is the quest's named monster
                    // and not just one of its archetype.
                    if (q.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER) foe.Name = q.namedMonstersToCrush[0].monsterName;
                    // Spawning uses up this tick; the attack starts on the next one.
                    return false;
                }
                // While the foe stands, each tick presses the one-step direction toward it.
                // Because it is adjacent, that press is an attack.
                if (!foe.bRemove)
                {
                    GameDriver.Press(g, KeysTo(g, foe.Location));
                    return false;
                }
                // After the kill, an item quest's drop may lie where the foe died: a treasure
                // whose item has the quest's targetItemArc. Stepping onto that tile picks it up,
                // and this repeats until no such treasure is left.
                if (g.theCurrentLevel.GetTile(foe.Location).ContainedObjects().OfType<dmTreasure>().Any(t => t.containedItem.ArchetypeName == q.targetItemArc))
                {
                    GameDriver.Press(g, KeysTo(g, foe.Location));
                    return false;
                }
                // Clearing the foe makes the next tick spawn another one. The loop goes on until
                // the quest's count reaches its goal.
                foe = null;
                return false;
            };
        }

        /// <summary>
        /// Gives the key for one step toward a location. The sign of each difference (-1, 0 or 1)
        /// indexes dirKeys by (dy+1)*3+(dx+1). For example, a target at X+3, Y-2 gives signs 1 and
        /// -1, so the index is 0*3+2 = 2, which is NumPad9. The hero's own tile gives index 4,
        /// NumPad5.
        /// </summary>
        private static Keys KeysTo(dmGame g, LocValue to) =>
            dirKeys[(Math.Sign(to.Y - g.dungeonMans.Location.Y) + 1) * 3 + Math.Sign(to.X - g.dungeonMans.Location.X) + 1];

        /// <summary>
        /// Kills the hero in the first town with console damage. It checks the death record, the
        /// dead-heroes list, that the epitaph names the town, and that the game waits for Enter,
        /// then walks from the kill screen back to the main menu.
        /// </summary>
        [Fact]
        public void HeroWhoDiesInATownReachesTheKillScreenAndIsRecordedDead()
        {
            string town = null;
            PlayFromAcademy(150, Steps(LeaveAcademy(), EnterTown(),
                Do(g =>
                {
                    // The town name is kept before the death, because the epitaph is checked for
                    // it afterwards.
                    town = g.theCurrentLevel.levelName;
                    g.ParseConsoleCommand("takedamage 1000");
                }),
                Until(g => g.bSongAndDanceMode), Do(g =>
                {
                    RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter("Testmans");
                    Assert.False(rec.bIsAlive);
                    Assert.Contains(rec, dmGazetteer.GetDeadHeroCharacters()); // the academy raises a memorial stone to each of these
                    Assert.Contains(town, g.strEpitaph);
                    Assert.True(g.bWaitingForPlayerToPressEnterOrSpace);
                }),
                // [Enter] lets the kill screen come; its second choice goes back to the main menu
                Key(Keys.Enter), Until(g => g.bHideGameUI), Wait(5), Key(Keys.Down), Wait(5), Key(Keys.Enter),
                Until(g => g.bShowMainMenu)));
        }

        /// <summary>
        /// Follows one town quest through its life: offered by the single townsman holding it,
        /// declined, accepted, viewed in the quest log, saved and reloaded, completed by
        /// DoTheQuest, and turned in. Money and XP are taken just before the turn-in so the awards
        /// can be checked exactly.
        /// </summary>
        [Fact]
        public void TownsmanOffersTheTownsQuestWhichIsDeclinedAcceptedSavedDoneAndTurnedInForItsAwards()
        {
            dmTownsmans giver = null;
            dmQuest quest = null;
            string name = null;
            int money = 0, xp = 0;
            PlayFromAcademy(150, Steps(LeaveAcademy(), EnterTown(),
                // the world made the town a quest; the town gave it to one townsman
                Do(g =>
                {
                    // Single asserts that exactly one townsman holds a quest. His questToGive is a
                    // quest name, which the gazetteer resolves to the quest object.
                    giver = g.allActors.OfType<dmTownsmans>().Single(t => t.questToGive != null);
                    quest = dmGazetteer.GetQuest(giver.questToGive);
                    name = quest.questName;
                    Assert.Equal(g.theCurrentLevel.levelName, quest.questGiverAreaName);
                    Assert.Contains(g.theCurrentLevel.levelName, quest.questName);
                    // Petition, completion text and area name must all be non-empty.
                    Assert.False(string.IsNullOrEmpty(quest.questPetition) || string.IsNullOrEmpty(quest.questCompletion) || string.IsNullOrEmpty(quest.areaName));
                    Assert.True(quest.iXPAward > 0 && quest.iCoinAward > 0);
                }),
                // bumped, he offers it: declined once, then accepted with its a) key
                Bump(a => a == giver), Until(g => g.bQuestAcceptDialogMode), Key(Keys.N), Until(g => !g.bQuestAcceptDialogMode),
                Do(g => Assert.DoesNotContain(quest, dmGazetteer.heroCurrentQuestList)),
                Bump(a => a == giver), Until(g => g.bQuestAcceptDialogMode), Key(Keys.A), Until(g => !g.bQuestAcceptDialogMode),
                Do(g =>
                {
                    Assert.Contains(quest, dmGazetteer.heroCurrentQuestList);
                    Assert.Equal(QuestGiverState.QGS_WantToAcceptTurnInButNotComplete, giver.questGiverStatus);
                }),
                Until(HeroReady), Key(Keys.J), Until(g => g.bQuestLogMode), Wait(5), Key(Keys.J), Until(g => !g.bQuestLogMode),
                // saved with the gazetteer and read back as Continue does, it is still the hero's
                Until(HeroReady), Key(Keys.F12), Wait(10), Do(g =>
                {
                    // Loading the gazetteer back replaces its quest objects. The local quest is
                    // therefore rebound by name and must be the very instance the gazetteer now
                    // returns.
                    Assert.True(g.LoadGazetteerData());
                    quest = dmGazetteer.heroCurrentQuestList.Single(q => q.questName == name);
                    Assert.Same(quest, dmGazetteer.GetQuest(name));
                }),
                // done: the count reached its goal (kills or items gathered, or the named monster crushed)
                DoTheQuest(() => quest), Do(g =>
                {
                    // A named-monster quest is done when every named target is crushed; any other
                    // kind is done when its kills equal its goal.
                    Assert.True(quest.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER ? quest.namedMonstersToCrush.All(t => t.bCrushed) : quest.iKillsMade == quest.iGoalQuantity);
                    // Taken after completion but before the turn-in, so the next checks measure
                    // only the awards.
                    money = g.dungeonMans.iMoney;
                    xp = g.dungeonMans.iCurrentXP;
                }),
                // turned in: coin and XP paid, the townsman has no more to give
                Until(g => giver.questGiverStatus == QuestGiverState.QGS_QuestComplete), Bump(a => a == giver), Until(g => g.bQuestTurnInDialogMode), Key(Keys.Y), Until(g => !g.bQuestTurnInDialogMode), Do(g =>
                {
                    // Each award is paid exactly once. For example, 300 coins before and a
                    // 250-coin award must read 550.
                    Assert.Equal(money + quest.iCoinAward, g.dungeonMans.iMoney);
                    Assert.Equal(xp + quest.iXPAward, g.dungeonMans.iCurrentXP);
                    Assert.True(quest.bQuestCompleted);
                    // Turning in clears the giver's quest and drops it from the hero's list.
                    Assert.Null(giver.questToGive);
                    Assert.DoesNotContain(quest, dmGazetteer.heroCurrentQuestList);
                })));
        }

        /// <summary>
        /// Rebuilds the gazetteer's first quest as a named-monster quest aimed at floor 1 of its
        /// own area, accepts it, and enters that dungeon through its gateway. It checks that the
        /// floor was generated with the named monster on it, and that killing the monster crushes
        /// the target and readies the quest.
        /// </summary>
        [Fact]
        public void AcceptedQuestsNamedMonsterWaitsOnItsDungeonFloorAndItsDeathCompletesTheQuest()
        {
            dmQuest quest = null;
            dmMonster foe = null;
            PlayFromAcademy(150, Steps(LeaveAcademy(),
                // the first quest made the named-monster kind, its monster sent to the first floor of its dungeon, and accepted
                Do(g =>
                {
                    // The first quest archetype of the named-monster kind; First throws if the
                    // game data has none.
                    dmQuestData def = g.gameSystemArchetypes.OfType<dmQuestData>().First(d => d.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER);
                    quest = dmGazetteer.questList[0];
                    quest.InitFromArchetype(def);
                    // Any targets from the archetype are replaced by one set on floor 1 of
                    // quest.areaName, so the monster waits on the first floor entered.
                    quest.namedMonstersToCrush.Clear();
                    quest.namedMonstersToCrush.Add(new QuestNamedMonsterTarget { monsterArc = def.targetMonster, monsterName = def.targetNPCName, strDungeonToSpawnIn = quest.areaName, iFloorToSpawnIn = 1 });
                    dmGazetteer.HeroAcceptQuest(quest);
                    // The overworld gateway leading to the quest's area. Standing on it activates
                    // it, so that Enter goes in.
                    dmGateway gw = g.allActors.OfType<dmGateway>().First(a => a.levelName == quest.areaName);
                    g.ParseConsoleCommand("tp " + gw.Location.X + " " + gw.Location.Y);
                }),
                Until(g => HeroReady(g) && g.currentActivatedGateway?.levelName == quest.areaName), Key(Keys.Enter),
                Until(g => g.theCurrentLevel is dmDungeonLevel && HeroReady(g)),
                // the floor was made with the monster on it, named
                Do(g =>
                {
                    // Single requires exactly one actor on the floor to carry the target's name.
                    foe = g.allActors.OfType<dmMonster>().Single(m => m.Name == quest.targetNPCName);
                    Assert.Equal(quest.targetMonster, foe.ArchetypeName);
                    Assert.Contains(foe, g.theCurrentLevel.GetTile(foe.Location).ContainedObjects());
                    foe.health = 1;
                }),
                // struck down, it is crushed and the quest is ready to turn in
                Until(g =>
                {
                    // Each tick refills the hero's health and, while the monster lives, runs one
                    // Bump toward it. The step ends once the game flags the monster for removal.
                    g.dungeonMans.health = g.dungeonMans.maxHealth;
                    if (!foe.bRemove) Bump(a => a == foe)(g);
                    return foe.bRemove;
                }),
                Do(g =>
                {
                    Assert.True(quest.namedMonstersToCrush.Single().bCrushed);
                    Assert.True(quest.bReadyToTurnIn);
                })));
        }

        /// <summary>
        /// Spawns the curator and checks that his greeting, his four answers, and the page behind
        /// his first answer all come from the string table. No shown text may still hold a raw key
        /// prefix.
        /// </summary>
        [Fact]
        public void MuseumCuratorSpeaksHisLinesFromTheStrings()
        {
            PlayFromAcademy(90,
                Do(g => g.ParseConsoleCommand("spawn npc_academy_curator 0 1")),
                Bump(a => a is NPCAcademyCurator), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 4), Do(g =>
                {
                    // StartsWith is used because the greeting may carry more text after the
                    // looked-up line.
                    Assert.StartsWith(Strings.Get("academycurator_welcome_0"), g.currentDialogBox.strDialogText);
                    // The first four responses must be the looked-up strings, in exactly this
                    // order.
                    Assert.Equal(new[] { "knowledge", "ongoing", "identifiable", "goodbye" }.Select(k => Strings.Get("academycurator_" + k)), g.currentDialogBox.dialogResponses.Take(4));
                    Assert.DoesNotContain("academycurator_", g.currentDialogBox.strDialogText + string.Concat(g.currentDialogBox.dialogResponses));
                }),
                Key(Keys.A), Until(g => g.bDialogBoxMode && g.currentDialogBox.iNumResponses == 1), Do(g =>
                {
                    Assert.Equal(Strings.Get("academycurator_university"), g.currentDialogBox.strDialogText);
                    Assert.Equal(Strings.Get("academycurator_knowledge_back"), g.currentDialogBox.dialogResponses[0]);
                    Assert.DoesNotContain("academycurator_", g.currentDialogBox.strDialogText + string.Concat(g.currentDialogBox.dialogResponses));
                }));
        }
    }
}
