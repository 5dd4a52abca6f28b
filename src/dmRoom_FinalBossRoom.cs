/*
 * Builds and runs the final boss arena: a fixed 30x30 floor at world tile (140,140) inside a wall
 * border, holding a wizard boss, a warrior boss and crystal props. bossCreature points at the
 * wizard first. Whenever the tracked boss dies or is removed, the check swaps to the other boss.
 * Once both are down, BossDefeated clears the area, opens an overworld portal under the hero and
 * plays the victory sequence. Both bosses' actor IDs are saved ahead of the base room data and
 * resolved back to monsters in PostLoadCleanup, which again prefers the wizard.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmRoom_FinalBossRoom : dmRoom_BossArena
    {
        protected override void init()
        {
            base.init();
            strClassNameForSaving = "dmRoom_FinalBossRoom";
            bArenaNeedsToLockDoors = false; // Manually locking them to prevent problems!
        }

        public override void WriteToBinaryFile( ref System.IO.BinaryWriter w )
        {
            // Write out some boss nonsense here.
            if ( mazzik != null )
            {
                // A missing boss is written as ID 0, which PostLoadCleanup treats as no actor. The
                // write order (mazzik, then dreadFoom, then base data) must match
                // ReadFromBinaryFile.
                w.Write( mazzik.m_id );
            }
            else
            {
                w.Write( 0 );
            }

            if ( dreadFoom != null )
            {
                w.Write( dreadFoom.m_id );
            }
            else
            {
                w.Write( 0 );
            }

            base.WriteToBinaryFile( ref w );
        }

        public override void ReadFromBinaryFile( ref System.IO.BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID )
        {
            // Only IDs are stored here; they become monster references in PostLoadCleanup.
            mazzikID = r.ReadInt32();
            foomID = r.ReadInt32();

            base.ReadFromBinaryFile( ref r, theGame, owningLevel, roomID );
        }

        public override void PostLoadCleanup( dmDungeonLevel owningLevel )
        {
            base.PostLoadCleanup( owningLevel );

            if ( mazzikID != 0 )
            {
                mazzik = (dmMonster)dmUtilities.GetGameActorByID( mazzikID );
            }

            if ( foomID != 0 )
            {
                dreadFoom = (dmMonster)dmUtilities.GetGameActorByID( foomID );
            }

            // The wizard is tracked when it resolved; otherwise the warrior is tracked, and it may
            // also be null.
            if ( dreadFoom == null )
            {
                bossCreature = mazzik;
            }
            else
            {
                // ALWAYS FOLLOW THE ORB!
                bossCreature = dreadFoom;
            }
        }

        dmMonster dreadFoom; // It's the Dread Door-en-foom
        dmMonster mazzik;

        /// <summary>
        /// Actor IDs read from the save, with 0 meaning none; they are used only between
        /// ReadFromBinaryFile and PostLoadCleanup.
        /// </summary>
        int foomID;
        int mazzikID;

        // Work-around for the bosses' CanMove() issues.
        bool bBossesCrushed;

        public override void CreateSpecialRoomType( int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel )
        {
            dmGame theGame = dmUtilities.theGame;

            // Final boss room is hard-coded in a spot of respect near the bottom of the world.
            int boardBaseX = 140;
            int boardBaseY = 140;

            // Clear all of the non-clip edge walls.
            // Mark all of the interior walls as floors.
            for ( int iWallIter = boardBaseX - 5; iWallIter < boardBaseX + 35; iWallIter++ )
            {
                for ( int jWallIter = boardBaseY - 5; jWallIter < boardBaseY + 35; jWallIter++ )
                {
                    // This pass covers x and y from 135 to 174, a 40x40 block, and sets every tile
                    // to wall first.
                    owningLevel.ChangeTileToArchetype( iWallIter, jWallIter, TerrainType.TT_WALL, false );
                }
            }

            // Runs after the wall pass, so the 30x30 tiles from 140 to 169 on both axes end as
            // floor. A five-tile wall band remains on each side.
            for ( int iWallIter = boardBaseX + 0; iWallIter < boardBaseX + 30; iWallIter++ )
            {
                for ( int jWallIter = boardBaseY + 0; jWallIter < boardBaseY + 30; jWallIter++ )
                {
                    owningLevel.ChangeTileToArchetype( iWallIter, jWallIter, TerrainType.TT_FLOOR, false );
                }
            }

            // Add the special buffer stripe for the boss monster trigger.
            rectBossAnnounceTrigger = new Rectangle( boardBaseX, boardBaseY, 30, 30 );

            // The wizard stands at the room center (155,155), and the warrior stands three tiles
            // further along y at (155,158).
            dreadFoom = (dmMonster)owningLevel.SpawnCreature( new LocValue( boardBaseX + 15, boardBaseY + 15 ), "boss_wizard", 0 );
            mazzik = (dmMonster)owningLevel.SpawnCreature( new LocValue( boardBaseX + 15, boardBaseY + 18 ), "boss_warrior", 0 );

            // Init with some props.  Better not to place over the spawn
            for ( int iPropIter = boardBaseX + 10; iPropIter < boardBaseX + 20; iPropIter++ )
            {
                // Ten small crystals fill row 156 from x 150 to 159. Two large crystals flank the
                // wizard at (154,155) and (156,155).
                owningLevel.SpawnActorProp( iPropIter, boardBaseY + 16, "dungeon_crystal_small" );
            }

            owningLevel.SpawnActorProp( boardBaseX + 14, boardBaseY + 15, "dungeon_crystal_large" );
            owningLevel.SpawnActorProp( boardBaseX + 16, boardBaseY + 15, "dungeon_crystal_large" );

            // randomize a bit
            for ( int iRandProp = 0; iRandProp < 30; iRandProp++ )
            {
                // When RandomInt is non-negative, the offsets lie in 0..27, so props land within x
                // and y 140..167. Any spot in column 155 or row 155 is skipped, as is any tile
                // that is not empty.
                int xVal = (dmUtilities.RandomInt()%(30-2)) + boardBaseX;
                int yVal = (dmUtilities.RandomInt()%(30-2)) + boardBaseY;
                if ( xVal != boardBaseX + 15 && yVal != boardBaseY + 15 )
                {
                    if ( owningLevel.GetTile( xVal, yVal ).IsEmpty() )
                    {
                        string type_prop;
                        // A 1d100 roll below 15 (rolls 1 to 14) gives a large crystal; anything
                        // else gives a small one.
                        if ( dmUtilities.RollDice( "1d100" ) < 15 )
                        {
                            type_prop = "dungeon_crystal_large";
                        }
                        else
                        {
                            type_prop = "dungeon_crystal_small";
                        }

                        owningLevel.SpawnActorProp( xVal, yVal, type_prop );
                    }
                }
            }

            bossCreature = dreadFoom;
        }

        public override void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero)
        {
            if (bBossesCrushed == false)
            {
                // Checked on every call until the bosses are crushed. A boss counts as down when
                // it is null, has health below zero or is flagged for removal. For example, if the
                // wizard dies while tracked, tracking swaps to the living warrior and nothing else
                // happens. When the warrior later falls, the swap goes back to the dead wizard,
                // which also fails the check and triggers BossDefeated.
                if (bossCreature == null 
                    || bossCreature.health < 0 
                    || bossCreature.bRemove)
                {
                        if (bossCreature == mazzik)
                        {
                            bossCreature = dreadFoom;
                        }
                        else if (bossCreature == dreadFoom)
                        {
                            bossCreature = mazzik;
                        }

                        if (bossCreature == null || bossCreature.health < 0 || bossCreature.bRemove)
                        {
                            BossDefeated(owningLevel, hero);
                        }
                }
            }

            // And then always call the base!
            base.CheckSpecialConditionsBasedOnHeroPosition(owningLevel, hero);
        }

        public override void BossDefeated( dmDungeonLevel owningLevel, dmHero hero )
        {
            // This guard makes the victory steps run once; the flag set below also stops
            // CheckSpecialConditionsBasedOnHeroPosition from re-checking the bosses.
            if ( bBossesCrushed )
            {
                return;
            }

            dmGame theGame = dmUtilities.theGame;

            bBossesCrushed = true;
            owningLevel.myGDE.status = LocationStatus.cleared;
            owningLevel.myGDE.bBossDefeated = true;
            owningLevel.myGDE.bAreaCleared = true;

            // The portal spawns on the hero's own tile and sends them to the overworld.
            dmGateway exitGateway = (dmGateway)theGame.SpawnActorFromArchetype("post_boss_portal");
            exitGateway.bSendToOverworld = true;
            exitGateway.Location = hero.Location;
            
            owningLevel.AddObjectToTile( exitGateway, hero.Location.X, hero.Location.Y );

            dmAudio.StopMusic();
            dmAudio.PlayTrack( TrackListing.DUNGEON_VICTORY );

            dmDialogBox victoryBox = new dmDialogBox();

            victoryBox.strDialogText = "That was so awesome!!! You won!  Now you get to watch the ending!";
            // The dialog has no instigator and only one sprite entry; the hero's dialogReason is
            // set before the dialog is spawned.
            victoryBox.dialogInstigator = null;
            victoryBox.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("scorpion_compy_sprite"));

            victoryBox.iNumResponses = 1;
            victoryBox.dialogResponses[0] = "YEAH YEAH!!!";

            theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_SendFeedback;
            theGame.SpawnDialog( victoryBox );
        }
    }
}
