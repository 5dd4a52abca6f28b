using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Boss arena of the last crypt floor: the crypt cell at bossArenaNWCorner is emptied inside its
    /// rim (the rim keeps the template's exits) and the boss waits in the middle with its posse.
    /// </summary>
    public class dmRoom_CryptBossArena : dmRoom_BossArena
    {
        protected override void init()
        {
            base.init();
            strClassNameForSaving = "dmRoom_CryptBossArena";
            // Crypt cells have no doors to lock.
            bArenaNeedsToLockDoors = false;
        }

        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            dmDungeonLevel_Crypt crypt = (dmDungeonLevel_Crypt)owningLevel;

            NWCorner = crypt.bossArenaNWCorner;
            SECorner = new LocValue(NWCorner.X + 6, NWCorner.Y + 6);
            roomCenter = new LocValue(NWCorner.X + 3, NWCorner.Y + 3);
            roomWidth = 7;
            roomHeight = 7;

            for (int x = NWCorner.X + 1; x < SECorner.X; x++)
            {
                for (int y = NWCorner.Y + 1; y < SECorner.Y; y++)
                {
                    WorldTile tile = crypt.ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                    tile.iOwningRoom = iRoomID;
                    tile.bNotFreeSpaceOrStairs = true;
                    tilesInRoom.Add(tile.iTileID);
                }
            }

            rectBossAnnounceTrigger = new Rectangle(NWCorner.X, NWCorner.Y, 7, 7);

            // The crypt's own boss comes from its dungeon data when the gazetteer has none yet.
            if (string.IsNullOrEmpty(crypt.myGDE.strArchetypeOfDungeonBoss) && !string.IsNullOrEmpty(crypt.dunData.bossArchetype))
            {
                crypt.myGDE.strArchetypeOfDungeonBoss = crypt.dunData.bossArchetype;
            }

            GenerateBoss(crypt, roomCenter);

            dmUtilities.PlaceEncounterInThisRoom(this, crypt);
            dmUtilities.PlaceEncounterInThisRoom(this, crypt);
        }
    }
}
