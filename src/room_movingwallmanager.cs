using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Diagnostics;

namespace DungeonMans
{
    // This is the "wall group".  Basically I needed to be able to have
    // a list of the wall tiles.
    // These are the walls that will be activated or deactivated.
    public class WallGroup
    {
        public WallGroup()
        {
            wallTiles = new List<int>();
        }

        public List<int> wallTiles;
        public bool bIsWallUp;
    }

    // I can't base this one on dmDungeonRoom, which is a pre-generic room.
    // So this is simpler.
    public class dmMovingWallManager : dmUpdateActor
    {
        private List<WallGroup> listWallGroups;
        private dmDungeonLevel level;
        private dmGame theGame;
        private int iActiveSectionIndex;
        private bool bNeedToUpdate;
        private List<int> batchUpdateList;

        // Normally we play an emitter when a wall we uncovered.  However, if we're loading a level then we don't want to.
        public bool bDontPlayFXOnSwitchFirstTime;

        public void Initialize(dmGame _game, dmDungeonLevel _level)
        {
            level = _level;
            theGame = _game;
            batchUpdateList = new List<int>();
        }

        //  Add a new set of wall tiles and create a wall group out of them
        //  Returns the group count, which is one past that group's index.
        public int AddNewWallSection(List<int> tileIDList, bool bDesiredState)
        {
            WallGroup myGroup = new WallGroup();

            myGroup.wallTiles.AddAllItemsFrom(tileIDList);
            myGroup.bIsWallUp = bDesiredState;

            if (listWallGroups == null)
            {
                listWallGroups = new List<WallGroup>();
            }

            listWallGroups.Add(myGroup);

            // Make sure to update when we're ready.
            bNeedToUpdate = true;

            return listWallGroups.Count;
        }

        public override void TriggeredBy(dmActor trigger)
        {
            FireTrigger();
        }

        public void FireTrigger()
        {
            batchUpdateList.Clear();

            if (listWallGroups == null || listWallGroups.Count == 0)
            {
                return;
            }

            listWallGroups[iActiveSectionIndex].bIsWallUp = !listWallGroups[iActiveSectionIndex].bIsWallUp;

            iActiveSectionIndex++;
            iActiveSectionIndex %= listWallGroups.Count;

            listWallGroups[iActiveSectionIndex].bIsWallUp = !listWallGroups[iActiveSectionIndex].bIsWallUp;

            bNeedToUpdate = true;
        }

        public override void Update(dmGame theGame)
        {
            if (bNeedToUpdate)
            {
                // Only update the wall here, outside of any iterators.
                foreach (var group in listWallGroups)
                {
                    foreach (var tileInGroup in group.wallTiles)
                    {
                        WorldTile wt = level.GetTile(tileInGroup);

                        if (wt == null || wt.bClipped)
                        {
                            // Missing and clipped tiles can't be modified.
                            continue;
                        }

                        if (group.bIsWallUp && wt.iTerrain == TerrainType.TT_FLOOR)
                        {
                            // The desired state is for the wall to be up and its currently down.
                            level.ChangeTileToArchetype(tileInGroup, TerrainType.TT_WALL, true);

                            // Instead of just updating the single tile that we changed, update something
                            // like a 3x3 grid around it.
                            BatchThisTile(tileInGroup);

                            if (bDontPlayFXOnSwitchFirstTime == false)
                            {
                                dmEmitter smokeEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
                                WorldTile changedTile = level.GetTile(tileInGroup);
                                smokeEmitter.Location = changedTile.Location;
                            }
                        }
                        else if (group.bIsWallUp == false && wt.IsWall())
                        {
                            // the desired state is for the wall to be down and it is currently operational.

                            // World generation requires that walls on the outer edge of the world be clip while mod-generated walls are not.
                            Debug.Assert(wt.bClipped == false);

                            // You might note that changing a wall into a floor technically violates the perimeter wall rule.
                            // However, it is considered to be far more desirable to have create a dead end than to cordon off the room.
                            level.ChangeTileToArchetype(tileInGroup, TerrainType.TT_FLOOR, true);

                            // Instead of just updating the single tile that we changed, update something
                            // like a 3x3 grid around it.
                            BatchThisTile(tileInGroup);

                            if (bDontPlayFXOnSwitchFirstTime == false)
                            {
                                dmEmitter smokeEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
                                WorldTile changedTile = level.GetTile(tileInGroup);
                                smokeEmitter.Location = changedTile.Location;
                            }
                        }
                    }
                }

                BatchUpdateChangedWalls();

                bNeedToUpdate = false;
                bDontPlayFXOnSwitchFirstTime = false;
            }


            base.Update(theGame);
        }

        // For this single tile that we just updated for its in-level activation,
        // also update a single-width area around it.  This fixes the issue
        // of singleton floor tiles and resolves some other sorta wierd stuff.
        void BatchThisTile(int iTileIdx)
        {
            for (int iCurTile = iTileIdx - 1; iCurTile <= iTileIdx + 1; iCurTile++)
            {
                batchUpdateList.Add(iCurTile - level.WorldSizeX); // North tile
                batchUpdateList.Add(iCurTile);                    // same tile
                batchUpdateList.Add(iCurTile + level.WorldSizeX); // South tile
            }
        }

        void BatchUpdateChangedWalls()
        {
            // First, re-create all of the render tiles.
            foreach (int tileIndex in batchUpdateList)
            {
                level.CreateSingleRenderTile(tileIndex);
            }

            // Then, run the tile cleanup code on all of them
            foreach (int iTileIndex in batchUpdateList)
            {
                level.CreateOokRenderDataForThisOneTileHereOnly(level.GetTile(iTileIndex));
            }
        }
    }
}
