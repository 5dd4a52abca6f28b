using System;
using System.Collections.Generic;

namespace DungeonMans
{
    /// <summary>
    /// A map walked in overworld mode: the parchment is carved away around the hero, the threat
    /// grows with the distance from the start location (the academy), only the clipped rim stops
    /// the hero, and every so many turns the wilds may throw an outdoor encounter at the hero.
    /// </summary>
    public class dmOverworldArea : dmDungeonLevel
    {
        // Tiles of distance from the start per point of threat.
        protected const int kTilesPerThreat = 8;
        // Percent chance that an encounter check finds something.
        protected const int kEncounterChance = 50;

        public override bool enforceLOS()
        {
            return false;
        }

        public override int GetSightRadiusForMapType()
        {
            return 6;
        }

        public override LocValue GetStartLocation(dmGateway gateway)
        {
            return startLocation;
        }

        public override string GetAreaStringForTitleBar()
        {
            return levelName;
        }

        public override string GetDescriptionString()
        {
            return levelName;
        }

        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            return 1 + new LocValue(xLoc, yLoc).DistanceFrom(startLocation) / kTilesPerThreat;
        }

        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            WorldTile tile = GetTile(iXLoc, iYLoc);
            return tile != null && !tile.bClipped;
        }

        // Everything within the sight radius of the hero is seen and explored.
        public override void ProcessFogOfWar(dmGame theGame)
        {
            LocValue hero = theGame.dungeonMans.Location;
            int r = GetSightRadiusForMapType();
            for (int x = hero.X - r; x <= hero.X + r; x++)
            {
                for (int y = hero.Y - r; y <= hero.Y + r; y++)
                {
                    WorldTile tile = GetTile(x, y);
                    if (tile == null || (x - hero.X) * (x - hero.X) + (y - hero.Y) * (y - hero.Y) > r * r)
                    {
                        continue;
                    }
                    tile.bHasHeroLOS = true;
                    tile.fBrightness = 1.0f;
                    OnTileExplored(tile);
                }
            }
        }

        public override void EndOfHeroTurnUpdate()
        {
            base.EndOfHeroTurnUpdate();

            dmHero hero = theGame.dungeonMans;
            if (hero == null || !hero.bIsInOverworld || dunData.strEncounterTable == null || --hero.iTicksTillEncounterChance > 0)
            {
                return;
            }
            hero.iTicksTillEncounterChance = 20 + dmUtilities.RollDice("1d20");

            // Nothing waits on a site's own tile.
            if (GetTile(hero.Location).ContainedObjects().Exists(o => o is dmGateway) || dmUtilities.RollDice("1d100") > kEncounterChance)
            {
                return;
            }

            string strArc = dmUtilities.RollOnTable(dunData.strEncounterTable, DetermineThreatFromLocation(hero.Location));
            dmOutdoorAreaData data = theGame.GetGenerationDataArchetype(strArc) as dmOutdoorAreaData;
            if (data == null)
            {
                return;
            }

            bool bAmbush = dmUtilities.RollDice("1d100") <= data.iAmbushChance;
            hero.strOverworldEncounterArc = strArc;
            hero.overworldEncounterStartCondition = bAmbush ? OverworldEncounterStartCondition.player_ambushed : OverworldEncounterStartCondition.normal;
            hero.dialogReason = bAmbush ? HeroDialogReason.HERODR_OutdoorAmbush : HeroDialogReason.HERODR_EnterOutdoorEncounter;

            string[] responses = bAmbush ? new string[] { "OK" } : new string[] { "Yes", "No" };
            dmDialogBox encounterDialog = new dmDialogBox(hero, bAmbush ? data.strDialogAmbush : data.strDialogNormal, responses);
            if (data.strSpriteForDialog != null)
            {
                encounterDialog.bUseInstigatorSpriteList = true;
                encounterDialog.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName(data.strSpriteForDialog));
            }
            theGame.SpawnDialog(encounterDialog);
        }

        // Saved maps come back fully lit; only explored ground stays uncovered.
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            foreach (WorldTile tile in worldTileData)
            {
                tile.bIsInOverworld = true;
                tile.bIsLit = tile.bExplored;
                tile.bHasHeroLOS = false;
            }
            base.PostLoadMapCleanup(theGame);
        }
    }
}
