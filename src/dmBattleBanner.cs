/*
 * Defines a banner actor that is configured either from definition key/value pairs or by copying
 * an archetype. Once placed and given an owner, ActivateBanner claims the tiles around it that are
 * in line of sight and raises each tile's banner count. It then applies status effects and an
 * optional power to creatures standing on those tiles, at most once per round until
 * EndOfTurnRecovery clears the flag. Every frame, Update tints the claimed tiles with a pulse that
 * ripples outward, shown red where banners overlap. RemoveMeFromGame lowers the tile counts again
 * and unregisters the banner from its owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmBattleBanner : dmUpdateActor
    {
        /// <summary>
        /// Null until ActivateBanner runs and null again after removal, so code that reads it
        /// checks for null first.
        /// </summary>
        public List<WorldTile> affectedTiles;
        public List<dmCreature> affectedCreatures;
        public string strSummonEffect;
        public string strPowerOnTargets;
        public string strStatusEffect_Enemy;
        public string strStatusEffect_Friendly;
        public string strStatusEffect_All;
        public int iRange;
        public dmCreature bannerOwner;
        /// <summary>
        /// Gates CollectAndEngageTargets so nothing is applied before ActivateBanner.
        /// </summary>
        bool bActivated;
        public bool bPreventSpawning;
        public bool bPreventTeleporting;
        /// <summary>
        /// Limits target engagement to once per round; EndOfTurnRecovery resets it.
        /// </summary>
        bool bUsedPowerOnTargetsThisRound;

        /// <summary>
        /// Keys are matched case-insensitively and unknown keys are skipped; effect and power names
        /// are lowercased so later lookups see one casing.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                switch (strKey)
                {
                    case "summon":
                        strSummonEffect = strValue.ToLowerInvariant();
                        break;
                    case "power":
                        strPowerOnTargets = strValue.ToLowerInvariant();
                        break;
                    case "range":
                        iRange = dmUtilities.GetIntValue(strValue);
                        break;
                    case "preventspawn":
                        bPreventSpawning = dmUtilities.ParseBoolean(strValue);
                        break;
                    case "preventbamf":
                        bPreventTeleporting = dmUtilities.ParseBoolean(strValue);
                        break;
                    case "statuseffect_enemy":
                        strStatusEffect_Enemy = strValue.ToLowerInvariant();
                        break;
                    case "statuseffect_friendly":
                        strStatusEffect_Friendly = strValue.ToLowerInvariant();
                        break;
                    case "statuseffect_all":
                        strStatusEffect_All = strValue.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Copies configuration only, not runtime state such as tiles, creatures or owner; the cast
        /// throws if the archetype is not a banner.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmBattleBanner bArc = (dmBattleBanner)_arc;
            strSummonEffect = bArc.strSummonEffect;
            strStatusEffect_All = bArc.strStatusEffect_All;
            strStatusEffect_Enemy = bArc.strStatusEffect_Enemy;
            strStatusEffect_Friendly = bArc.strStatusEffect_Friendly;
            strPowerOnTargets = bArc.strPowerOnTargets;
            iRange = bArc.iRange;
            bPreventTeleporting = bArc.bPreventTeleporting;
            bPreventSpawning = bArc.bPreventSpawning;

            base.InitFromArchetype(_arc);
        }

        public override void Update(dmGame theGame)
        {
            if (affectedTiles != null)
            {
                // The owner must already be set, since it is dereferenced whenever tiles are
                // claimed.
                Color glowColor = (bannerOwner.strMyAllegiance == "allegiance_dungeonmans" ? Color.DarkGoldenrod : Color.Purple);
                float curGlow = theGame.dungeonMans.glowEffectTimer;
                // Keeps only the fractional part of the timer, so the pulse cycles from 0 to 1.
                curGlow = curGlow - (int)curGlow;
                foreach (WorldTile wt in affectedTiles)
                {
                    float curV = curGlow;
                    int tileDist = wt.Location.FlatTileDistanceFrom(this.Location);
                    // Offsetting by distance makes the pulse ripple outward: with glow 0.4, a tile
                    // 2 away gives 0.1 and a tile 3 away gives |-0.05| = 0.05; a tile 10 away
                    // gives 1.1, reduced to 0.1 by the next lines.
                    curV -= 0.15f * tileDist;
                    curV = Math.Abs(curV);
                    curV = curV - (int)curV;
                    // A count above 1 means another banner also covers this tile.
                    if (wt.iBannerCount > 1)
                    {
                        wt.bannerTintColor = Color.Lerp(Color.White, Color.Red, curV);
                    }
                    else
                    {
                        wt.bannerTintColor = Color.Lerp(Color.White, glowColor, curV);
                    }
                }
            }

            if (theGame.bUpdateWorldThisTick)
            {
                base.Update(theGame);
            }
            else
            {
                base.Update(theGame);
            }
        }

        /// <summary>
        /// Scans a square of (2*iRange+1)^2 positions around the banner, for example 25 when iRange
        /// is 2. bannerOwner must be set before this call.
        /// </summary>
        public void ActivateBanner()
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            affectedTiles = new List<WorldTile>();
            for (int i = iRange * -1; i <= iRange; i++)
            {
                for (int j = iRange * -1; j <= iRange; j++)
                {
                    LocValue l = Location;
                    l.X = l.X + i;
                    l.Y = l.Y + j;
                    // Only positions that are in line of sight from the banner and resolve to an
                    // existing tile are claimed and counted.
                    if (theLevel.LineOfSightBetween(Location, l))
                    {
                        WorldTile wt = theLevel.GetTile(l);
                        if (wt != null)
                        {
                            wt.iBannerCount++;
                            affectedTiles.Add(wt);
                        }
                    }
                }
            }
            // Must be set before the call below, or CollectAndEngageTargets would return at once.
            bActivated = true;
            CollectAndEngageTargets();
            bDontDrawMe = false;
            bannerOwner.AddActiveBanner(this);
            sprite.PlayAnim(strIdleAnimation, theGame.theRenderer);
        }

        /// <summary>
        /// Returns false before activation and after removal, because the tile list is null then.
        /// </summary>
        public bool CreatureInRange(dmCreature c)
        {
            if(affectedTiles != null)
            {
                foreach(WorldTile wt in affectedTiles)
                {
                    if (wt.ContainsObject(c))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the target list from the current contents of the claimed tiles, then applies
        /// effects by allegiance relative to the banner's owner.
        /// </summary>
        public void CollectAndEngageTargets()
        {
            if (!bActivated || bUsedPowerOnTargetsThisRound)
                return;

            dmGame theGame = dmUtilities.theGame;
            if (affectedCreatures == null)
            { 
                affectedCreatures = new List<dmCreature>(); 
            }
            affectedCreatures.Clear();
            foreach (WorldTile wt in affectedTiles)
            {
                foreach (dmActor c in wt.ContainedObjects())
                {
                    if(c is dmCreature)
                    {
                        dmCreature crit = (dmCreature)c;
                        // A creature found on more than one tile is added only once, so it is not
                        // affected twice.
                        if (!affectedCreatures.Contains(crit))
                        {
                            affectedCreatures.Add(crit);
                        }
                    }
                }
            }
            dmSpecialPower useOnTargets = null;
            if (strPowerOnTargets != null)
            {
                useOnTargets = (dmSpecialPower)theGame.GetGenerationDataArchetype(strPowerOnTargets);
            }

            foreach (dmCreature crit in affectedCreatures)
            {
                // Records whether the friend or enemy branch already used the power, so the
                // target_anyone check below does not apply it a second time.
                bool bUsedPower = false;
                // Friend is tested before enemy, so a creature that counts as both is treated as a
                // friend. A creature that is neither gets only the "all" effect and, if the
                // power's type is target_anyone, the power.
                if (crit.IsFriendOf(bannerOwner.strMyAllegiance))
                {
                    if (strStatusEffect_Friendly != null)
                    {
                        dmStatusEffect s = crit.AddNewStatusEffect(strStatusEffect_Friendly, bannerOwner);
                        s.AssignBanner(this);
                    }
                    // Friendlies get the power for any type except target_enemies.
                    if (useOnTargets != null && useOnTargets.friendlyFireType != PowerFriendlyFireType.target_enemies)
                    {
                        useOnTargets.UsePowerOnTarget(bannerOwner, crit, null);
                        bUsedPower = true;
                    }
                }
                else if (crit.IsEnemyOf(bannerOwner.strMyAllegiance))
                {
                    if (strStatusEffect_Enemy != null)
                    {
                        dmStatusEffect s = crit.AddNewStatusEffect(strStatusEffect_Enemy, bannerOwner);
                        s.AssignBanner(this);
                    }
                    // Enemies get the power for any type except only_target_friendlies.
                    if (useOnTargets != null && useOnTargets.friendlyFireType != PowerFriendlyFireType.only_target_friendlies)
                    {
                        useOnTargets.UsePowerOnTarget(bannerOwner, crit, null);
                        bUsedPower = true;
                    }
                }
                // Applied in addition to any friend or enemy effect above.
                if (strStatusEffect_All != null)
                {
                    dmStatusEffect s = crit.AddNewStatusEffect(strStatusEffect_All, bannerOwner);
                    s.AssignBanner(this);
                }
                if (useOnTargets != null && !bUsedPower && useOnTargets.friendlyFireType == PowerFriendlyFireType.target_anyone)
                {
                    useOnTargets.UsePowerOnTarget(bannerOwner, crit, null);
                }
            }
            // Later calls in the same round do nothing until EndOfTurnRecovery.
            bUsedPowerOnTargetsThisRound = true;
        }

        public override void RemoveMeFromGame(dmGame theGame)
        {
            // Reverses the increments made in ActivateBanner, so overlap tinting on other banners'
            // tiles stays correct.
            if(affectedTiles != null)
            {
                foreach (WorldTile t in affectedTiles)
                {
                    t.iBannerCount--;
                }
            }
            // Setting this to null stops the tinting in Update and makes CreatureInRange return
            // false.
            affectedTiles = null;
            if (bannerOwner != null)
            {
                bannerOwner.RemoveActiveBanner(this);
            }
            base.RemoveMeFromGame(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            // Allows CollectAndEngageTargets to run again in the next round.
            bUsedPowerOnTargetsThisRound = false;
            base.EndOfTurnRecovery();
        }
    }
}
