/*
 * Builds a fixed boss arena around tile (50,50). The whole level is walled, then a central plaza,
 * four cross arms, a square ring and four corner camps are carved as floor. The boss is spawned
 * before the statues because each statue is linked to it, and spike traps are laid in alternating
 * starting states. The boss's ID is kept so PostLoadCleanup can relink bossCreature after loading,
 * and the read and write overrides add nothing to the base room's save data.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmRoom_TempleBossArena : dmRoom_BossArena
    {
        protected override void init()
        {
            base.init();
            this.bRoomHasAmbientLight = true;
            this.bHasPurpose = true;
            this.bForbidStairs = true;

            this.strClassNameForSaving = "dmRoom_TempleBossArena";

            this.bArenaNeedsToLockDoors = true;

            this.defaultBossArchetype = "scrobold_berserker";
        }

        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            int i;

            //first turn entire arena to wall so we dont escape in any direction.
            for (i = 0; i < owningLevel.worldTileData.Length; i++)
            {
                // Uses the linear-index overload, so every entry of worldTileData becomes wall
                // whatever the level's width.
                owningLevel.ChangeTileToArchetype(i, TerrainType.TT_WALL, false);
            }

            // All coordinates below are fixed offsets from this centre, so the carved layout spans
            // tiles 39 to 61 on each axis.
            LocValue origin = new LocValue(50, 50);


            //make inner ring (open plaza in the center)
            for (int x = origin.X - 3; x <= origin.X + 3; x++)
            {
                for (int y = origin.Y - 3; y <= origin.Y + 3; y++)
                {
                    // The plaza is 7x7, covering tiles 47 to 53.
                    owningLevel.ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            int offset;
            //make cross roads
            for (int i2 = origin.X - 2; i2 <= origin.X + 2; i2++)
            {
                for (offset = 4; offset <= 8; offset++)
                {
                    // Each arm is five tiles wide (48 to 52) and runs from offset 4, just past the
                    // plaza, to offset 8. The vertical arms reuse origin.X's range, which relies
                    // on origin.X equalling origin.Y.
                    owningLevel.ChangeTileToArchetype(i2, origin.Y + offset, TerrainType.TT_FLOOR, false);
                    owningLevel.ChangeTileToArchetype(i2, origin.Y - offset, TerrainType.TT_FLOOR, false);
                    owningLevel.ChangeTileToArchetype(origin.X - offset, i2, TerrainType.TT_FLOOR, false);
                    owningLevel.ChangeTileToArchetype(origin.X + offset, i2, TerrainType.TT_FLOOR, false);
                }
            }


            //make diagonal roads
            for (int i2 = origin.X - 8; i2 <= origin.X + 8; i2++)
            {
                for (offset = 7; offset <= 8; offset++)
                {
                    // Rows and columns at offsets 7 and 8 across 42 to 58 form a two-tile-thick
                    // square ring that meets the end of each arm.
                    owningLevel.ChangeTileToArchetype(i2, origin.Y + offset, TerrainType.TT_FLOOR, false);
                    owningLevel.ChangeTileToArchetype(i2, origin.Y - offset, TerrainType.TT_FLOOR, false);
                    owningLevel.ChangeTileToArchetype(origin.X - offset, i2, TerrainType.TT_FLOOR, false);
                    owningLevel.ChangeTileToArchetype(origin.X + offset, i2, TerrainType.TT_FLOOR, false);
                }
            }


            // The boss goes in the west arm at (44,50), and it must exist before the statues below
            // read bossCreature.
            GenerateBoss(owningLevel, new LocValue(origin.X - 6, origin.Y));

            //identify the tiles at the corners where players can set up camp.


            Rectangle rect = new Rectangle(origin.X - 11, origin.Y - 11, 5, 5);
            // rect is reused and moved clockwise to (39,39), (57,39), (57,57) and (39,57). The
            // inner corners overlap the ring at 42 to 43 or 57 to 58, which joins each camp to it.
            TurnRectangleToFloor(rect, owningLevel);

            rect.X = origin.X + 7;
            TurnRectangleToFloor(rect, owningLevel);

            rect.Y = origin.Y + 7;
            TurnRectangleToFloor(rect, owningLevel);

            rect.X = origin.X - 11;
            TurnRectangleToFloor(rect, owningLevel);



            bool bFlip = true;
            //put oscillating floor traps on the cross roads between them
            for (int i2 = origin.X - 2; i2 <= origin.X + 2; i2++)
            {
                // bFlip toggles once per column and after each trap except the fourth per offset,
                // which gives a checkerboard. At x 48 the north traps at offsets 3 and 4 start
                // false and true, and at x 49 they start true and false. Offset 3 is the plaza's
                // edge and offset 4 is the first arm tile.
                bFlip = !bFlip;
                for (offset = 3; offset <= 4; offset++)
                {
                    dmOscillatingTrap trap;

                    // The casts expect this archetype to spawn a dmOscillatingTrap, and any other
                    // type throws InvalidCastException.
                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(i2, origin.Y - offset, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                    bFlip = !bFlip;

                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(i2, origin.Y + offset, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                    bFlip = !bFlip;

                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(origin.X + offset, i2, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                    bFlip = !bFlip;

                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(origin.X - offset, i2, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                }
            }


            for (int s = 7; s <= 8; s++)
            {
                //put more traps on the diagonal bits
                for (int s2 = 7; s2 <= 8; s2++)
                {
                    dmOscillatingTrap trap;

                    // Fills a 2x2 block at each ring corner. The extra toggle after each s pass
                    // keeps these blocks checkerboarded too, continuing from whatever state the
                    // cross-road loop left.
                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(origin.X - s, origin.Y - s2, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                    bFlip = !bFlip;

                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(origin.X + s, origin.Y - s2, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                    bFlip = !bFlip;

                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(origin.X - s, origin.Y + s2, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                    bFlip = !bFlip;

                    trap = (dmOscillatingTrap)owningLevel.SpawnActorProp(origin.X + s, origin.Y + s2, "trap_oscillating_spike_1rd");
                    trap.ForceTrapState(bFlip, 1);
                }
                bFlip = !bFlip;
            }

            for (int posX = -11; posX <= 11; posX += 22)
            {
                for (int posY = -11; posY <= 11; posY += 22)
                {
                    // Statues sit at (39,39), (39,61), (61,39) and (61,61), the outer corner tile
                    // of each camp.
                    dmTempleBossStatueMonster statue = (dmTempleBossStatueMonster)owningLevel.SpawnActorProp(origin.X + posX, origin.Y + posY, "obstacle_temple_boss_statue");
                    statue.attachedBoss = bossCreature;
                }
            }



            // The trigger spans tiles 0 to 99 on both axes, which covers the whole carved layout.
            this.rectBossAnnounceTrigger = new Rectangle(0, 0, 100, 100);

            // The gateway is flagged to send to the overworld, and wandering monsters are switched
            // off for this level.
            dmGateway gw = (dmGateway)owningLevel.SpawnActorProp(13, 12, "post_boss_portal");
            gw.bSendToOverworld = true;
            owningLevel.bHasWanderingMonsters = false;
        }

        protected override void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc)
        {
            dmGame theGame = dmUtilities.theGame;
            this.bossSpawnLocation = bossloc;
            this.bossCreature = (dmMonster)owningLevel.SpawnCreature(bossloc, "boss_temple_dungeon", -1);
            bossCreature.AddNewStatusEffect("temple_boss_battle_effect", bossCreature);

            // Cooldowns are cleared after OnFirstActivation runs. Promotion uses the dungeon level
            // plus one, so level 4 promotes at 5.
            bossCreature.OnFirstActivation(theGame);

            foreach (dmSpecialPower sp in bossCreature.specialPowers)
            {
                sp.iCooldownRounds = 0;
            }
            {
                int iLevel = theGame.dungeonMans.iLevel + 1;
                this.bossCreature.PromoteToUltraChampion(theGame, false, iLevel);
                owningLevel.myGDE.strNameOfDungeonBoss = "";
                owningLevel.myGDE.strArchetypeOfDungeonBoss = "boss_temple_dungeon";
                this.bossCreature.bIsBossMonster = true;
                this.bossCreature.iBossTreasureRank = 1;
                owningLevel.AddObjectToTile(this.bossCreature, this.bossCreature.Location.X, this.bossCreature.Location.Y);
                this.bossID = bossCreature.m_id;
            }
        }

        void TurnRectangleToFloor(Rectangle rect, dmDungeonLevel owningLevel)
        {
            // Right and Bottom are exclusive, so a 5x5 rect carves X to X+4 and the flame pillar
            // at X+2, Y+2 lands in its centre.
            for (int x = rect.X; x < rect.Right; x++)
            {
                for (int y = rect.Y; y < rect.Bottom; y++)
                {
                    owningLevel.ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }
            owningLevel.SpawnActorProp(rect.X + 2, rect.Y + 2, "trap_rotating_flame_pillar");
        }

        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
        }

        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            base.PostLoadCleanup(owningLevel);
            // An ID of 0 leaves bossCreature unset. Otherwise the cast expects the stored actor to
            // be a dmMonster.
            if (this.bossID != 0)
            {
                this.bossCreature = (dmMonster)dmUtilities.GetGameActorByID(this.bossID);
            }
        }
    }
}
