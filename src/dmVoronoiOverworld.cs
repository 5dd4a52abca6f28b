using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    /// <summary>
    /// Overworld whose land is a Voronoi map: random anchor tiles each claim the tiles nearest to
    /// them (with a little jitter so the borders fray), and each zone gets one terrain. Zones get
    /// wilder the farther they lie from the academy. Rivers then run from mountain zones down to
    /// the south or east edge of the map.
    /// </summary>
    public class dmVoronoiOverworld : dmOverworld
    {
        // Zone terrains by a 1d100 roll raised by up to 40 with wildness; each entry holds up to its limit.
        private static readonly TerrainType[] zoneTerrains = { TerrainType.TT_PLAINS, TerrainType.TT_FOREST, TerrainType.TT_MOUNTAIN,
            TerrainType.TT_SWAMP, TerrainType.TT_BADLANDS, TerrainType.TT_DESERT, TerrainType.TT_MOUNTAIN };
        private static readonly int[] zoneTerrainLimits = { 30, 60, 72, 84, 96, 110, 140 };

        protected override void GenerateTerrain()
        {
            double fMaxDistance = Math.Sqrt(iWorldSizeX * iWorldSizeX + iWorldSizeY * iWorldSizeY);

            List<VoronoiZone> zones = new List<VoronoiZone>();
            int iZones = Math.Max(8, iMaxTiles / 160);
            for (int i = 0; i < iZones; i++)
            {
                VoronoiZone zone = new VoronoiZone();
                zone.anchorTile = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
                zone.containedTileIDs = new List<int>();
                zone.myTerrainType = PickZoneTerrain(zone.anchorTile.DistanceFrom(startLocation) / fMaxDistance);
                zones.Add(zone);
            }

            for (int i = 0; i < iMaxTiles; i++)
            {
                LocValue loc = worldTileData[i].Location;
                int iBest = 0;
                double fBest = double.MaxValue;
                for (int z = 0; z < zones.Count; z++)
                {
                    double f = loc.SquareDistanceFrom(zones[z].anchorTile) * (0.8 + 0.4 * dmUtilities.RandomDouble());
                    if (f < fBest)
                    {
                        fBest = f;
                        iBest = z;
                    }
                }
                zones[iBest].containedTileIDs.Add(i);
            }
            theGame.iThreadCompleteNumber = 15;

            foreach (VoronoiZone zone in zones)
            {
                if (zone.myTerrainType == TerrainType.TT_PLAINS)
                {
                    continue;
                }
                foreach (int iTile in zone.containedTileIDs)
                {
                    ChangeTileToArchetype(iTile, zone.myTerrainType, false);
                }
            }
            theGame.iThreadCompleteNumber = 30;

            BuildRivers(zones);
            theGame.iThreadCompleteNumber = 40;
        }

        private TerrainType PickZoneTerrain(double fWildness)
        {
            // Around the academy the land stays tame.
            if (fWildness < 0.15)
            {
                return (dmUtilities.RandomInt() % 3 == 0) ? TerrainType.TT_FOREST : TerrainType.TT_PLAINS;
            }

            int iRoll = dmUtilities.RandomInt() % 100 + (int)(fWildness * 40);
            int i = 0;
            while (i < zoneTerrainLimits.Length - 1 && iRoll >= zoneTerrainLimits[i])
            {
                i++;
            }
            return zoneTerrains[i];
        }

        private void BuildRivers(List<VoronoiZone> zones)
        {
            List<VoronoiZone> sources = zones.Where(z => z.myTerrainType == TerrainType.TT_MOUNTAIN).ToList();
            if (sources.Count == 0)
            {
                sources = zones;
            }

            dmCreature riverBuilder = new dmOverworldRiverBuilder();
            int iRivers = Math.Max(1, iMaxTiles / 3200);
            for (int r = 0; r < iRivers; r++)
            {
                LocValue source = sources[dmUtilities.RandomInt() % sources.Count].anchorTile;

                // The mouth lies on the farther of the south and east edges, so the river crosses the
                // wilds away from the academy.
                int iDrift = dmUtilities.RandomInt() % 21 - 10;
                LocValue mouth;
                if (iWorldSizeY - source.Y > iWorldSizeX - source.X)
                {
                    mouth = new LocValue(Math.Max(0, Math.Min(iWorldSizeX - 1, source.X + iDrift)), iWorldSizeY - 1);
                }
                else
                {
                    mouth = new LocValue(iWorldSizeX - 1, Math.Max(0, Math.Min(iWorldSizeY - 1, source.Y + iDrift)));
                }

                // The course is dug in legs of about a dozen tiles between jittered waypoints, so it
                // meanders and each path search stays short.
                int iLegs = Math.Max(1, source.DistanceFrom(mouth) / 12);
                LocValue from = source;
                for (int leg = 1; leg <= iLegs; leg++)
                {
                    LocValue to = mouth;
                    if (leg < iLegs)
                    {
                        to = new LocValue(Math.Max(0, Math.Min(iWorldSizeX - 1, source.X + (mouth.X - source.X) * leg / iLegs + dmUtilities.RandomInt() % 9 - 4)),
                                          Math.Max(0, Math.Min(iWorldSizeY - 1, source.Y + (mouth.Y - source.Y) * leg / iLegs + dmUtilities.RandomInt() % 9 - 4)));
                    }
                    if (FindBestPath(GetTile(from), GetTile(to), ref riverBuilder, true))
                    {
                        GenerateTerrainAlongPath(riverBuilder, theGame, true, TerrainType.TT_WATER);
                    }
                    from = to;
                }
            }
        }
    }
}
