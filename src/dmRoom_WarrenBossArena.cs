/*
 * Builds the boss room of a warren level. It walls off a circular dugout twelve tiles in from the
 * map corner opposite the level's first up-stairs. It opens a 5x5 floor entrance four tiles from
 * the dugout along a diagonal picked from that corner, covers the entrance with the boss-announce
 * trigger and four totems, and spawns the boss at the dugout centre. Binary saving writes this
 * class's fields before the base data, and reading takes them back in the same order. The boss is
 * stored as an ID and turned back into a creature in PostLoadCleanup after the base cleanup.
 */
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
public class dmRoom_WarrenBossArena : dmRoom_BossArena
{
    public LocValue entranceLoc;

    // -----------------------------------------------------------

    protected override void init()
    {
        base.init();
        this.strClassNameForSaving = "dmRoom_WarrenBossArena";

        // This is the archetype used when nothing else names a boss.
        defaultBossArchetype = "scrobold_berserker";

        // Unlike a general boss arena, this one does not lock its doors.
        bArenaNeedsToLockDoors = false;
    }

    // -----------------------------------------------------------

    public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
    {
        dmDungeonLevel_Warren warren = (dmDungeonLevel_Warren)owningLevel;

        // A null or empty boss archetype on the level data is replaced with the same default, so
        // GenerateBoss always has a name.
        if (warren.myGDE.strArchetypeOfDungeonBoss == null ||
            warren.myGDE.strArchetypeOfDungeonBoss == "")
        {
            warren.myGDE.strArchetypeOfDungeonBoss = "scrobold_berserker";
        }

        // This needs at least one up-stair on the warren.
        LocValue darkenerLoc = warren.stairsUp[0].Location;
		
        LocValue dugoutLoc = new LocValue(0,0);
        // The dugout goes in the half away from the stairs on each axis. With width 80, stairs at
        // X 60 give dugout X 12, while stairs at X 40, which is not greater than 40, give X 68.
        if (darkenerLoc.X > iWorldSizeX / 2)
        {
            dugoutLoc.X = 12;
        }
        else
        {
            dugoutLoc.X = iWorldSizeX - 12;
        }
        if (darkenerLoc.Y > iWorldSizeY / 2)
        {
            dugoutLoc.Y = 12;
        }
        else
        {
            dugoutLoc.Y = iWorldSizeY - 12;
        }

        CompassDirection CD;

        // The dugout corner decides CD: the (12, 12) corner gets SE, low X with high Y gets NE,
        // high X with low Y gets SW, and high X with high Y gets NW.
        if (dugoutLoc.X == 12)
        {
            if (dugoutLoc.Y == 12)
            {
                CD = CompassDirection.CD_SE;
            }
            else
            {
                CD = CompassDirection.CD_NE;
            }
        }
        else
        {
            if (dugoutLoc.Y == 12)
            {
                CD = CompassDirection.CD_SW;
            }
            else
            {
                CD = CompassDirection.CD_NW;
            }
        }

        List<int> tilesList = new List<int>();

        // Collects the tiles within radius 5 of the dugout centre. Every collected tile is then
        // turned into wall.
        warren.GenerateCircularArea(warren.GetTile(dugoutLoc), 5, tilesList, 0.08f);
			
        foreach (int i in tilesList)
        {
            warren.ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
        }
			
        // bite out the outside wall
			
        LocValue whereToBite = dugoutLoc;
			
        // The four steps touch the tiles two away from the centre: (x+2, y), then (x-2, y), then
        // (x, y-2), then (x, y+2). Each is set to wall.
        whereToBite.X += 2;
			
        warren.ChangeTileToArchetype(warren.GetTile(whereToBite).iTileID, TerrainType.TT_WALL, true);
			
        whereToBite.X -= 4;

        warren.ChangeTileToArchetype(warren.GetTile(whereToBite).iTileID, TerrainType.TT_WALL, true);
			
        whereToBite.X += 2;
        whereToBite.Y -= 2;

        warren.ChangeTileToArchetype(warren.GetTile(whereToBite).iTileID, TerrainType.TT_WALL, true);

        whereToBite.Y += 4;

        warren.ChangeTileToArchetype(warren.GetTile(whereToBite).iTileID, TerrainType.TT_WALL, true);
			
        // Bake entrance based on selection of compass direction
			
        entranceLoc = dugoutLoc + dmUtilities.GetVectorFromCompassDirection(CD) * 4;

        // entranceLoc lies four steps from the dugout along CD. This clears the 5x5 square centred
        // on it to floor.
        for (int x = entranceLoc.X - 2; x <= entranceLoc.X + 2; x++)
        {
            for (int y = entranceLoc.Y - 2; y <= entranceLoc.Y + 2; y++)
            {
                warren.ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, true);
            }
        }

        // The trigger covers exactly the 5x5 floor square just cleared.
        this.rectBossAnnounceTrigger = new Rectangle(entranceLoc.X - 2, entranceLoc.Y - 2, 5, 5);

        // The totems sit on the four diagonal neighbours of the entrance centre, inside the
        // cleared square.
        warren.SpawnActorProp(new LocValue(entranceLoc.X - 1, entranceLoc.Y - 1), "scrobold_totem_01");
        warren.SpawnActorProp(new LocValue(entranceLoc.X + 1, entranceLoc.Y - 1), "scrobold_totem_01");
        warren.SpawnActorProp(new LocValue(entranceLoc.X - 1, entranceLoc.Y + 1), "scrobold_totem_01");
        warren.SpawnActorProp(new LocValue(entranceLoc.X + 1, entranceLoc.Y + 1), "scrobold_totem_01");

        this.bossSpawnLocation = dugoutLoc;

        GenerateBoss(owningLevel, bossSpawnLocation);
    }

    // ----------------------------------------------------------------------------

    public override void WriteToBinaryFile(ref BinaryWriter w)
    {
        // The write order must mirror ReadFromBinaryFile: two flags, the boss ID, four
        // trigger-rectangle ints, two door ints, then the base data.
        w.Write(bBossAnnouncementMade);

        w.Write(bArenaDoorsLocked);

        if (bossCreature != null)
        {
            w.Write(bossCreature.m_id);
        }
        else
        {
            // 0 marks "no boss", and PostLoadCleanup skips the lookup for it.
            w.Write(0);
        }

        w.Write(rectBossAnnounceTrigger.X);
        w.Write(rectBossAnnounceTrigger.Y);
        w.Write(rectBossAnnounceTrigger.Width);
        w.Write(rectBossAnnounceTrigger.Height);

        w.Write(doorLocation.X);
        w.Write(doorLocation.Y);

        base.WriteToBinaryFile(ref w);
    }

    // ----------------------------------------------------------------------------

    public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
    {
        bBossAnnouncementMade = r.ReadBoolean();

        bArenaDoorsLocked = r.ReadBoolean();

        // Only the ID is kept here. The creature is looked up in PostLoadCleanup.
        bossID = r.ReadInt32();

        rectBossAnnounceTrigger = new Rectangle();

        rectBossAnnounceTrigger.X = r.ReadInt32();
        rectBossAnnounceTrigger.Y = r.ReadInt32();
        rectBossAnnounceTrigger.Width = r.ReadInt32();
        rectBossAnnounceTrigger.Height = r.ReadInt32();

        doorLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

        base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
    }

    // ----------------------------------------------------------------------------

    public override void PostLoadCleanup(dmDungeonLevel owningLevel)
    {
        // Base cleanup runs before the boss is looked up by ID.
        base.PostLoadCleanup(owningLevel);

        if (bossID != 0)
        {
            bossCreature = (dmMonster)dmUtilities.GetGameActorByID(bossID);
        }
    }
}
}
