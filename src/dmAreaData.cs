using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    // Generator Data is a collection of data used to build a LocationEntry.
    // This gets used by the gazetteer and the games and aggregated to make
    // decisions about how to generate Gazetteer location entries.



    /// <summary>
    // Area Data:
    // Extends Generator Data with required area data.
    /// </summary>
    public class dmAreaData : dmGeneratorData
    {
        public string[] terrainTileTypes;
        public int[] terrainTextureIDs;
        public string doorType;        
        public string treeActorType;          // Looking at the levels I've made so far, I'm going to want this and not the tile typeh
        public string chestType;               // Handled by Treasure tables.
        public string baseGroundType;     // Default unless map says otherwise.   
        public WorldTile groundTile;
        public Color bgColor;
        public Color unlitColor;
        public string masterAreaTreasureTable; // Should generate boss specific treasure, tips.  Handled by Treasure tables.
        public int iAreaTreasureChance;  // Chance to make it to the boss (this game doesn't have any guaranteed prizes).
        public string worldArchetype;     // What visual representation do we use on the giant map?
        public string strNamingTable;       // What naming table are we referencing for words?
        public string strOverworldGatewaySprite;
        public string trackEntryStinger;
        public string trackBGM;

        public dmAreaData()
        {
            this.Init();
        }
        public virtual void Init()
        {
            terrainTileTypes = new string[39];
            terrainTextureIDs = new int[39];
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // Load key-values from the definition
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                // Find terrain types
                TerrainType terrainLevel;
                if (Enum.TryParse(key.ToUpperInvariant(), out terrainLevel))
                {
                    terrainTileTypes[(int)terrainLevel] = val.ToLowerInvariant();
                }
                string[] treasureTableParam;
                switch (key.ToLowerInvariant())
                {
                    case "doortype":
                        doorType = val.ToLowerInvariant();
                        break;
                    case "chesttype":
                        chestType = val.ToLowerInvariant();
                        break;
                    case "treeactortype":
                        treeActorType = val.ToLowerInvariant();
                        break;
                    case "basegroundtype":
                        baseGroundType = val.ToLowerInvariant();
                        break;
                    case "bgcolor":
                        bgColor = dmUtilities.ConvertStringToColor(val.ToLowerInvariant());
                        break;
                    case "unlitcolor":
                        unlitColor = dmUtilities.ConvertStringToColor(val.ToLowerInvariant());
                        break;
                    case "treasuretable":
                        treasureTableParam = val.Split(',');
                        masterAreaTreasureTable = treasureTableParam[0].ToLowerInvariant();
                        iAreaTreasureChance = dmUtilities.GetIntValue(treasureTableParam[1]);
                        break;
                    case "overworldgatewaysprite":
                        strOverworldGatewaySprite = val.ToLowerInvariant();
                        break;
     
                    case "nametable":
                        strNamingTable = val.ToLowerInvariant();
                        break;
                    case "track_entry":
                        trackEntryStinger = val.ToLowerInvariant();
                        break;
                    case "music_entry":
                        trackEntryStinger = val.ToLowerInvariant();
                        break;
                    case "track_bgm":
                        this.trackBGM = val.ToLowerInvariant();
                        break;
                    case "music_bgm":
                        this.trackBGM = val.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
            // Anything else, let generic generator handle.
            base.BuildFromEntityDef(def);
        }
        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            dmAreaData arc = (dmAreaData)_arc;
            chestType = arc.chestType;
            doorType = arc.doorType;
            treeActorType = arc.treeActorType;
            baseGroundType = arc.baseGroundType;
            bgColor = arc.bgColor;
            unlitColor = arc.unlitColor;
            trackBGM = arc.trackBGM;
            trackEntryStinger = arc.trackEntryStinger;
            masterAreaTreasureTable = arc.masterAreaTreasureTable;
            iAreaTreasureChance = arc.iAreaTreasureChance;
            strOverworldGatewaySprite = arc.strOverworldGatewaySprite;
            strNamingTable = arc.strNamingTable;
            dmGame theGame = dmUtilities.theGame;
            terrainTileTypes = new string[39];
            terrainTextureIDs = new int[39];

            // Deep copy the terrain tile types
            for (int i = 0; i < terrainTileTypes.Length; i++)
            {
                terrainTileTypes[i] = arc.terrainTileTypes[i];
                if (terrainTileTypes[i] != null && terrainTileTypes[i] != "")
                {
                    WorldTile t = theGame.GetTileArchetype(terrainTileTypes[i]);
                    terrainTextureIDs[i] = t.iTextureID;
                }
            }
            groundTile = theGame.GetTileArchetype(this.baseGroundType);
        }
    }
}
