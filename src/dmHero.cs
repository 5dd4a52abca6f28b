using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using System.Xml;

#if WINDOWS
using System.Windows.Forms;
#endif

namespace DungeonMans
{
    public class dmHero : dmCreature
    {
        public bool bIsInOverworld;

        public int iCurrentFloor;

        public dmActor lastTargetedActor;
        public TargetingReason targetReason;

        public int iCurrentXP;
        public int iXPToNextLevel;

        public int iUnspentMasteryPoints;

        public HeroDialogReason dialogReason;


        public bool bUndying;

        public bool bWargod;

        public string strHeroSprite;
        public string currentAdventureString;

        public bool bNeverLeftAcademy;
        public bool bHeardIntroductoryTalk;

        public int engagedWithBosses = 0;

        public List<int> visitedLocationIDs;

        public dmItem itemInDialogBox;

        public LocValue drawAreaMapAnchor;

        // looting
        public bool[] academyBookstandsLooted;

        // overworld encounters
        public int iTicksTillEncounterChance;
        public string strOverworldEncounterArc;
        public OverworldEncounterStartCondition overworldEncounterStartCondition;

        // lore
        public List<RecordOfPlayerCharacter> ghostDungeonmensMet;

        public dmHeroData heroData = null;

        #region constructors and destructors

        public dmHero()
            : base()
        {
            iCurrentAP = 100;
            iCurrentXP = 0;
            iLevel = 1;
            iLightRadius = 7;

            iUnspentMasteryPoints = 0;

            engagedWithBosses = 0;

            visitedLocationIDs = new List<int>();

            academyBookstandsLooted = new bool[4];

            targetReason = TargetingReason.TR_None;

            fRageDecayPerSecondWhileBurning = 10.0f;
            fRageDecayPerSecondOOC = 2.0f;

            if (dmUtilities.theGame.heroSpriteData != null)
            {
                heroData = dmUtilities.theGame.heroSpriteData[0];
            }
        }

        #endregion

        #region virtual functions

        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);

            strHeroSprite = _sprite.Name;
            sprite.drawSort = 0.1f;
        }

        public override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            bShouldInterruptRest = true;
            dmUtilities.theGame.theInput.ClearQueuedMovement();

            if (dmUtilities.theGame.bOokMode)
            {
                sprite.PlayAnim(heroData.GetFlinchAnim());
            }

            // pet-related stuff:
            dmGame theGame = dmUtilities.theGame;
            if (damageSource is dmMonster)
            {
                foreach (dmActor actor in theGame.allUpdateActors)
                {
                    if (actor is dmMonster)
                    {
                        dmMonster attacker = actor as dmMonster;
                        if (attacker.strMyAllegiance == "allegiance_dmans_pet")
                        {
                            // only set goal object if it doesn't already have one.
                            // we don't want to be changing pets' targets all the time
                            // to whoever damaged the hero last.
                            if (attacker.goalObject == null || attacker.goalObject == this)
                            attacker.goalObject = damageSource;
                        }
                    }
                }
            }

            return base.TakeDamage(incomingDamage, damageSource);
        }


        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            WorldTile currentTile = theGame.theCurrentLevel.GetTile(Location);
            if (currentTile == null)
                return;

            int spriteOffset = 0;
            if ((theGame.theCurrentLevel is dmOverworldArea))
            {
                spriteOffset = sprite.Width;
                if (currentTile.iTerrain == TerrainType.TT_FOREST)
                    spriteOffset += sprite.Width;
                iVerticalOffsetFromBottomOfSprite = -4;
            }
            else if (HalfDoneSmoothMoving())
            {
                iVerticalOffsetFromBottomOfSprite = -8;
            }
            else if (!DoneSmoothMoving())
            {
                iVerticalOffsetFromBottomOfSprite = -12;
            }
            else
            {
                iVerticalOffsetFromBottomOfSprite = -4;
            }

            sprite.xLoc += spriteOffset;
            base.DrawActor(theGame, theRenderer);
            sprite.xLoc -= spriteOffset;

            theGame.bDebugHeroDrawPosition = false;
        }

        public override void EndOfTurnRecovery()
        {
            if (lastCreatureToTargetMe != null)
            {
                if (lastCreatureToTargetMe.bRemove || lastCreatureToTargetMe.bKilledAndNeedToHandleDeadEvent)
                    lastCreatureToTargetMe = null;
            }

            if (lastTargetedActor != null)
            {
                if (lastTargetedActor.bRemove || lastTargetedActor.bKilledAndNeedToHandleDeadEvent)
                    lastTargetedActor = null;
            }

            foreach (dmMastery mastery in masteries)
            {
                mastery.PrerequisitesMet(this);
            }

            if (iRangerFocusRounds > 0)
                iRangerFocusRounds--;

            base.EndOfTurnRecovery();

            bChampionGlowEffect = false;

            foreach (dmStatusEffect statusEffect in statusEffects)
            {
                if (statusEffect.bRemove)
                    continue;

                if (statusEffect.bMakeChampionGlow)
                {
                    bChampionGlowEffect = true;
                    glowEffectColor = new Color(255, 0, 0, 64);
                }
            }

            bShouldInterruptRest = false;
        }

        public override void Update(dmGame theGame)
        {
            UpdateActorUpdate(theGame);

            if (bIsRaging)
            {
                GiveIre((float)theGame.frameDeltaTime * fRageDecayPerSecondWhileBurning * -1.0f);

                if (ireValue <= 0.0f)
                {
                    EndRage();
                }
            }

            fTimerTillOOC -= (float)theGame.frameDeltaTime;

            if ((fTimerTillOOC <= 0.0f) && (ireValue > 0.0f))
            {
                GiveIre((float)theGame.frameDeltaTime * fRageDecayPerSecondOOC * -1.0f);
            }

            if (fFootstepDelay > 0.0f)
            {
                fFootstepDelay -= (float)theGame.frameDeltaTime;
            }


            if (theGame.bOokMode)
            {
                if (sprite.Name != heroData.strSpriteName)
                {
                    sprite = theGame.theRenderer.GetSpriteByName(heroData.strSpriteName);
                }

                if (sprite.currentAnim == null)
                    sprite.PlayAnim(heroData.GetIdleAnim());
            }

            if ((theGame.theCurrentLevel != null) && (theGame.theCurrentLevel.GetTile(Location) != null))
            {
                iRoomNum = theGame.theCurrentLevel.GetTile(Location).iOwningRoom;
            }

            if (bKilledAndNeedToHandleDeadEvent)
            {
                Died(myKiller);
                return;
            }

            if (theGame.bDelayingUpdate || (theGame.gamePhase != GameTurnPhase.WaitForHeroAction))
                return;

            theGame.currentActivatedGateway = null;
            if (theGame != null)
            {
                if (theGame.theCurrentLevel != null)
                {
                    WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);

                    if (myTile != null)
                    {
                        List<dmActor> tempCopy = myTile.ContainedObjects();
                        foreach (dmActor a in tempCopy)
                        {
                            if (a is dmGateway)
                                theGame.currentActivatedGateway = (dmGateway)a;
                        }
                    }
                }
            }

            if (chamberedConsumable != null)
            {
                UpdateChamberedConsumable(theGame);
                return;
            }

            if (bResting)
            {
                if ((health >= maxHealth)
                    && (stamina >= maxStamina)
                    && (mana >= maxMana))
                {
                    theGame.AddStringToLog("");
                    bResting = false;
                }
                else
                {
                    if (bShouldInterruptRest)
                    {
                        theGame.AddStringToLog("");
                        fActorShake += 0.5f;
                        bResting = false;
                        bShouldInterruptRest = false;
                    }

                    if (lastCreatureToTargetMe == null)
                    {
                        iCurrentAP -= 100;

                        ireValue -= 10.0f;
                        if (ireValue < 0.0f)
                            ireValue = 0.0f;
                    }
                    else
                    {
                        theGame.AddStringToLog("");
                        fActorShake += 0.5f;
                        bResting = false;
                    }
                }
            }

            if (bIsDazed)
            {
                iCurrentAP = 0;
                iTicksToRemainDazed--;
                if (iTicksToRemainDazed <= 0)
                {
                    RemoveDazeCondition();
                }
                else
                {
                    theGame.AddStringToLog("^3" + Name + "^7  ");
                    theGame.bWaitingForPlayerToPressEnterOrSpace = true;
                }
            }

            if (bIsPinned)
            {
                iCurrentAP = 0;
                iTicksToRemainParalyzed--;
                if (iTicksToRemainParalyzed <= 0)
                {
                    RemoveParalyzedCondition();
                }
                else
                {
                    theGame.AddStringToLog("^3" + Name + "  ");
                    theGame.bWaitingForPlayerToPressEnterOrSpace = true;
                }
            }

            if ((iCurrentAP >= 100) && (powerImCasting != null))
            {
                if (powerImCasting.iRoundsSpentCasting == powerImCasting.iCastingTime)
                {
                    int drainedAP;
                    TryUseChamberedSpecialPower(theGame, chamberedEndLoc, chamberedTargetActor, out drainedAP);

                    iCurrentAP -= drainedAP;

                    return;
                }
                else
                {
                    theGame.bWaitingForPlayerToPressEnterOrSpace = true;
                    theGame.AddStringToLog("^3" + Name + "^7  ^3" + powerImCasting.strPowerName + "^7.");
                    powerImCasting.iRoundsSpentCasting++;
                    iCurrentAP -= 100;
                }
            }
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmHero");

            writer.WriteElementString("herodata", heroData.strName);
            writer.WriteElementString("bIsInOverworld", bIsInOverworld.ToString().ToLowerInvariant());
            writer.WriteElementString("iCurrentFloor", iCurrentFloor.ToString());
            writer.WriteElementString("iCurrentXP", iCurrentXP.ToString());
            writer.WriteElementString("iXPToNextLevel", iXPToNextLevel.ToString());
            writer.WriteElementString("unspentMasteryPoints", iUnspentMasteryPoints.ToString());
            writer.WriteElementString("spritestring", strHeroSprite);
            writer.WriteElementString("adventurestring", GenerateAdventureString());

            writer.WriteElementString("name", Name);

            writer.WriteElementString("neverLeftAcademy", bNeverLeftAcademy.ToString().ToLowerInvariant());

            writer.WriteElementString("introtalk", bHeardIntroductoryTalk.ToString().ToLowerInvariant());

            writer.WriteElementString("enagagedwithbosses", engagedWithBosses.ToString());

            writer.WriteElementString("encounterticks", iTicksTillEncounterChance.ToString());
            for (int i = 0; i < 4; i++)
            {
                writer.WriteElementString("bookshelf_looted_" + i, academyBookstandsLooted[i].ToString().ToLowerInvariant());
            }

            //  1) Write number of tiles visited
            int i2 = 0;
            writer.WriteElementString("visitedLocationCount", visitedLocationIDs.Count.ToString());
            //  2) For each tile, write i2, i2++
            foreach (int a in visitedLocationIDs)
            {
                writer.WriteElementString("idx_" + i2, a.ToString());
                i2++;
            }

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            LoadHeroWithSavedData(reader, theGame);
            base.ReadFromSaveGame(reader, theGame);
        }

        public void LoadHeroWithSavedData(XmlReader reader, dmGame theGame)
        {
            if ((reader.NodeType == XmlNodeType.Element) &&
                        (reader.Name == "dmHero"))
            {
                reader.ReadStartElement();

                string strHeroName = reader.ReadElementContentAsString();
                for (int i = 0; i < theGame.heroSpriteData.Count; i++)
                {
                    if (strHeroName == theGame.heroSpriteData[i].strName)
                        heroData = theGame.heroSpriteData[i];
                }

                bIsInOverworld = reader.ReadElementContentAsBoolean();
                iCurrentFloor = reader.ReadElementContentAsInt();
                iCurrentXP = reader.ReadElementContentAsInt();
                iXPToNextLevel = reader.ReadElementContentAsInt();
                iUnspentMasteryPoints = reader.ReadElementContentAsInt();
                strHeroSprite = reader.ReadElementContentAsString();
                currentAdventureString = reader.ReadElementContentAsString();

                Name = reader.ReadElementContentAsString();

                bNeverLeftAcademy = reader.ReadElementContentAsBoolean();

                bHeardIntroductoryTalk = reader.ReadElementContentAsBoolean();

                engagedWithBosses = reader.ReadElementContentAsInt();

                iTicksTillEncounterChance = reader.ReadElementContentAsInt();

                for (var i = 0; i < 4; i++)
                {
                    academyBookstandsLooted[i] = reader.ReadElementContentAsBoolean();
                }

                int iCount = reader.ReadElementContentAsInt();

                visitedLocationIDs = new List<int>();
                for (int i = 0; i < iCount; i++)
                {
                    visitedLocationIDs.Add(reader.ReadElementContentAsInt());
                }

                reader.ReadEndElement();
            }

            // This should always run.
            AssignSprite(theGame.theRenderer.GetSpriteByName(strHeroSprite));
        }

        public override void LoadUpSpecialPowers(dmGame theGame)
        {
            base.LoadUpSpecialPowers(theGame);
            foreach (dmPerk perk in perks)
            {
                proficientEquippableTypes |= perk.proficienciesGranted;
                enabledClassFeatures |= perk.classFeaturesGranted;

                foreach (string s in perk.strGrantedPowers)
                {
                    specialPowers.Add((dmSpecialPower)(theGame.GetGenerationDataArchetype(s)));
                }
            }
        }

        public override bool PickupCoins(dmCoins coinGet)
        {
            iMoney += coinGet.iQuantity;

            dmRecordBook.AddMoney(coinGet.iQuantity);

            dmAudio.PlayFX("pickup_coin");

            return true;
        }


        public float GetBonusCoinDropPercent()
        {
            if (battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }

            return battleDataCache.fAdjustCoinMod;
        }


        public override bool CanUnlockDoor(dmDoor door, dmGame theGame)
        {
            theGame.AddStringToLog(Name + "");
            return false;
        }

        public override bool CanOpenDoor(dmDoor door)
        {
            return true;
        }

        public override void OpenDoor(dmDoor door, dmGame theGame)
        {
            theGame.AddStringToLog(Name + "  ");
        }

        public override bool TryPickupItem(dmItem itam)
        {
            dmAudio.PlayFX(itam.GetPickupSFX());

            GiveItemToCharacter(itam);
            dmGazetteer.UpdateQuestsBasedOnCollectionOf(itam);
            return true;
        }

        public override void PrepareForSpecialMovement(LocValue rushEndLoc)
        {
            dmUtilities.theGame.theInput.ClearQueuedMovement();
            base.PrepareForSpecialMovement(rushEndLoc);
        }

        public void ProcessSelectedActor(dmActor selectee, LocValue castLoc, dmGame theGame)
        {
            // This should get ignored outside of shooting bow
            if (targetReason == TargetingReason.TR_SpecialAttack)
            {
                WorldTile targetTile = theGame.theCurrentLevel.GetTile(castLoc);

                // We don't want players casting blindly:
                bool bRayOverride = false;
                dmSpecialPower currentSpecialPower = chamberedSpecialPower;
                if (currentSpecialPower != null
                    && currentSpecialPower.iRayLength > 0)
                {
                    bRayOverride = true;
                }
                if (theGame.theCurrentLevel is dmVoronoiOverworld)
                {
                    bRayOverride = true;
                }
                if (!(targetTile.bHasHeroLOS) && !(bRayOverride))
                {
                    theGame.AddStringToLog("");
                    return;
                }
                else if (bRayOverride && (theGame.theCurrentLevel is dmVoronoiOverworld))
                {
                    if (!(targetTile.bExplored))
                    {
                        theGame.AddStringToLog("");
                        return;
                    }
                }

                int drainedAP;
                bool spellCastSuccess = TryUseChamberedSpecialPower(theGame, castLoc, selectee, out drainedAP);
                if (chamberedConsumable == null)
                {
                    if (spellCastSuccess)
                        iCurrentAP -= drainedAP;
                }

                theGame.strTargetingReason = "";
                targetReason = TargetingReason.TR_None;
                return;
            }

            if (targetReason == TargetingReason.TR_RangedAttack)
            {
                if (equippedItems[ (int)(ESlot.ES_Ranged) ] == null)
                    return;

                if (selectee == null)
                    return;

                if (!(selectee.CanBeTargetedAndDamagedByHero()))
                    return;

                dmWeapon weaponToUse = (dmWeapon)(equippedItems[ (int)(ESlot.ES_Ranged) ]);

                if (weaponToUse.bProcIfAvailableInsteadOfAttack && selectee is dmCreature)
                {
                    if (dmUtilities.FireProc(weaponToUse.procsOnSuccessfulHit[0], this, (dmCreature)selectee, weaponToUse))
                    {
                        iCurrentAP -= 100;
                    }
                    return;
                }

                if (selectee == this)
                {
                    dialogReason = HeroDialogReason.HERODR_TryingToShootSelf;

                    string[] dialogResponses = new string[]{
                        "",
                        ""
                    };
                    dmDialogBox dialog = new dmDialogBox(this, "", dialogResponses);
                    dialog.bUseSmallBox = true;
                    theGame.SpawnDialog(dialog);

                    return;
                }

                int iDistanceAway = selectee.Location.FlatTileDistanceFrom(Location);
                if (iDistanceAway > ((dmWeapon)(equippedItems[ (int)(ESlot.ES_Ranged) ])).iRange)
                {
                    theGame.AddStringToLog("");
                    dmAudio.PlayUIFX("ui_failure");
                    return;
                }

                WorldTile tileAtSelectee = theGame.theCurrentLevel.GetTile(selectee.Location);
                if (!(tileAtSelectee.bHasHeroLOS))
                {
                    theGame.AddStringToLog("");
                    dmAudio.PlayUIFX("ui_failure");
                    return;
                }

                dmWeapon arrowSource = (dmWeapon)(equippedItems[ (int)(ESlot.ES_Ranged) ]);

                if (arrowSource is dmPolearm)
                {
                    dmUtilities.MeleeAttack(this, selectee, theGame, null, arrowSource);
                }
                else
                {
                    dmUtilities.RangedAttack(this, selectee, theGame, null, arrowSource);
                    iRangerFocusRounds = 4; // this is totally a magic number btw
                }

                lastTargetedActor = selectee;

                iCurrentAP -= 100;
                return;
            }
        }

        public override bool Equip(dmEquippable equipMe, bool bAltSlot, ref dmItem swappedItem)
        {
            dmGame theGame = dmUtilities.theGame;
            ESlot equipSlot = ESlot.ES_Pants;

            if (equipMe is dmArmor)
            {
                equipSlot = ESlot.ES_Chest;
                if (equipMe is dmShoulders)
                    equipSlot = ESlot.ES_Shoulders;
                else if (equipMe is dmPants)
                    equipSlot = ESlot.ES_Pants;
                else if (equipMe is dmBoots)
                    equipSlot = ESlot.ES_Boots;
                else if (equipMe is dmShield)
                    equipSlot = ESlot.ES_LeftHand;
                else if (equipMe is dmHelm)
                    equipSlot  = ESlot.ES_Head;
                else if (equipMe is dmGlove)
                    equipSlot = ESlot.ES_Glove;
            }
            else if (equipMe is dmRing)
            {
                if (equippedItems[ (int)(ESlot.ES_RingRight) ] == null)
                {
                    equipSlot = ESlot.ES_RingRight;
                }
                else if (equippedItems[ (int)(ESlot.ES_RingLeft) ] == null)
                {
                    equipSlot = ESlot.ES_RingLeft;
                }
                else
                {
                    equipSlot = bAltSlot ? ESlot.ES_RingLeft : ESlot.ES_RingRight;
                }
            }
            else if (equipMe is dmWeapon)
            {
                if ((equipMe is dmWizardStaff) || (equipMe is dmRangedWeapon))
                {
                    equipSlot = ESlot.ES_Ranged;
                }
                else
                {
                    equipSlot = bAltSlot ? ESlot.ES_LeftHand : ESlot.ES_RightHand;
                }
            }

            EquipItemInSlot(equipMe, equipSlot, ref swappedItem);

            if (equipMe.bEquipped)
            {
                dmAudio.PlayFX(equipMe.GetPickupSFX());
            }

            DirtyBattleCache();

            return equipMe.bEquipped;
        }

        public override bool CanMove()
        {
            foreach (dmStatusEffect se in statusEffects)
            {
                if (!(se.AllowMovement()))
                {
                    dmUtilities.theGame.AddStringToLog(Name + "  ");

                    se.iDurationRemaining -= 100;

                    fActorShake = 0.5f;

                    iCurrentAP -= 100;
                    return false;
                }
            }

            return true;
        }

        public bool CanRangedAttack()
        {
            if (iCurrentAP < 100)
            {
                return false;
            }

            dmGame theGame = dmUtilities.theGame;

            if ((currentEquipped & 8192ul) > 0
                || (currentEquipped & 128ul) > 0)
            {
                dmDialogBox dialog = new dmDialogBox(this, "");
                dialog.iNumResponses = 1;
                string snarkyMessage = null;
                int roll = dmUtilities.RandomInt() % 5;
                switch (roll)
                {
                    case 0:
                        snarkyMessage = "   ";
                        break;
                    case 1:
                        snarkyMessage = "  ";
                        break;
                    case 2:
                        snarkyMessage = "";
                        break;
                    case 3:
                        snarkyMessage = "  ";
                        break;
                    case 4:
                        snarkyMessage = "  ";
                        break;
                }
                dialog.dialogResponses[0] = snarkyMessage;
                dialogReason = HeroDialogReason.HERODR_JustADialog;

                dialog.bUseSmallBox = true;
                theGame.SpawnDialog(dialog);
                return false;
            }

            if (equippedItems[ (int)(ESlot.ES_Ranged) ] != null)
            {
                return true;
            }
            else
            {
                theGame.AddStringToLog(Name + "   ");
                return false;
            }
        }

        public void PrepareRangedAttack(dmGame theGame)
        {
            theGame.bTargetingMode = true;
            targetReason = TargetingReason.TR_RangedAttack;
            theGame.strTargetingReason = "    ";

            if (theGame.lastFrameMouseLocForTargeting.IsValid())
            {
                theGame.CreateTargetingIcon(theGame.lastFrameMouseLocForTargeting);
            }
            else if ((lastTargetedActor != null)
                && (!lastTargetedActor.bRemove)
                && (lastTargetedActor != this))
            {
                // Having lastTargeted actor indicates that this is 
                // subsequent fire.  In this case, we don't care about
                // pressing space (or clicking) because it would be impossible
                // to click on a target again due to the AP (which makes hud stuff invisible) 

                dmWeapon quiver = (dmWeapon)(equippedItems[ (int)(ESlot.ES_Ranged) ]);
                if ((quiver != null)
                    && (lastTargetedActor.Location.FlatTileDistanceFrom(Location) <= quiver.iRange))
                {
                    theGame.CreateTargetingIcon(lastTargetedActor.Location);
                }
                else
                {
                    theGame.CreateTargetingIcon();
                }
            }
            else
            {
                theGame.CreateTargetingIcon();
            }
        }

        public void PrintCantAffordCastMessages(dmSpecialPower d)
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.AddStringToLog("^1" + d.strPowerName + "");

            int iStaminaCost = d.GetStaminaCost(this);
            if ((iStaminaCost > 0) && ((d.iCooldownRounds) > 0))
            {
                theGame.AddStringToLog(d.strPowerName + "" + iStaminaCost + "  "
                    + d.iCooldownRounds + "  ^7.");
            }
            else if ((iStaminaCost > 0) && (iStaminaCost > stamina))
            {
                theGame.AddStringToLog(d.strPowerName + "  ^3" + iStaminaCost + "  ^7");
            }

            int iManaCost = d.GetManaCost(this);
            if ((iManaCost > 0) && (iManaCost > mana))
            {
                theGame.AddStringToLog(d.strPowerName + "  ^5" + iManaCost + " ^7.");
            }

            int iIreCost = dmUtilities.GetIntValue( d.strIreCost );
            if ((iIreCost > 0) && (iIreCost > ireValue))
            {
                theGame.AddStringToLog(d.strPowerName + "  ^o" + iIreCost + "  ^7");
            }

            int iDeadpulsesCost = dmUtilities.GetIntValue( d.strDeadpulsesCost );
            if ((iDeadpulsesCost > 0) && (GetDeadpulses() < iDeadpulsesCost))
            {
                theGame.AddStringToLog(d.strPowerName + "  ^8" + iDeadpulsesCost + " " +
                    dmUtilities.Pluralize("deadpulse", iDeadpulsesCost) + "^7.");
            }
        }

        public override void PrepareSpecialAttack(dmGame theGame, string specialAttackArc, dmItem fromThisItem)
        {
            if ((specialAttackArc == null) || (specialAttackArc == ""))
                return;

            List<dmSpecialPower> usablePowers = GetUsablePowers();

            if (fromThisItem == null)
            {
                // Find chambered special power
                //  first same class + perk
                foreach (dmSpecialPower d in specialPowers)
                {
                    if (d.ArchetypeName == specialAttackArc)
                    {
                        if (!usablePowers.Contains(d))
                        {
                            return;
                        }

                        if (!d.CanPayCastingCost(this))
                        {
                            PrintCantAffordCastMessages(d);
                            return;
                        }
                        if (((d.powerMoveType == SpecialMovementType.Dash) || (d.powerMoveType == SpecialMovementType.Jump))
                            && (!CanMove()))
                        {
                            theGame.AddStringToLog("^1" + d.strPowerName + "");
                            return;
                        }

                        chamberedSpecialPower = d;
                    }
                }

                // if we didn't find a power, maybe its granted via current gear:
                if (chamberedSpecialPower == null)
                {

                    foreach (string s2 in battleDataCache.strGrantedPowers)
                    {
                        if (s2 == specialAttackArc)
                        {
                            // Grab a REAL copy directly from the archetype list
                            // (and not a copy that we might have granted ourselves via the class -- we checked that above)
                            //  (we need to do this because FillAndSortCurrentInventoryTab looks through the archetypes for a
                            //  pretender archetype -- this is different from looking through the items of the granter's inventory
                            //  because their inventory may grant 0 of this item, but as long as one of their equippedItems is
                            //  granting an item, its real and should show up in the inventory tab that's connected to
                            //  their use of this power)

                            dmSpecialPower d = (dmSpecialPower)(theGame.GetGenerationDataArchetype(s2));

                            if (!d.CanPayCastingCost(this))
                            {
                                PrintCantAffordCastMessages(d);
                                return;
                            }

                            if (((d.powerMoveType == SpecialMovementType.Dash) || (d.powerMoveType == SpecialMovementType.Jump))
                                && (!CanMove()))
                            {
                                theGame.AddStringToLog("^1" + d.strPowerName + "");
                                return;
                            }

                            chamberedSpecialPower = d;
                        }
                    }
                }

                // if we still don't have a power:
                bool foundPower = false;
                foreach (dmSpecialPower d in usablePowers)
                {
                    if (chamberedSpecialPower != null && d.ArchetypeName == chamberedSpecialPower.ArchetypeName)
                    {
                        foundPower = true;
                    }
                }
                if (!foundPower)
                {
                    return; // not usable
                }
            }
            else
            {
                // this is our way to support special purpose powers with a bespoke targeting mode
                // specifically the invisible cloak, I don't want to make its power available in the generic magic tab
                // but I still need a way to call upon the TryUseChamberedSpecialPower
                if (fromThisItem.uniqueSpecialPowerInstance != null)
                {
                    chamberedSpecialPower = fromThisItem.uniqueSpecialPowerInstance;
                }
                else
                {
                    chamberedSpecialPower = (dmSpecialPower)(theGame.GetGenerationDataArchetype(specialAttackArc));
                }
            }

            if (chamberedSpecialPower == null)
            {
                theGame.AddStringToLog("" + specialAttackArc + "    ");
                return;
            }

            if (chamberedSpecialPower.bPowerIsUsedOnItem)
            {
                theGame.bShouldShowEquippedItemsInInventoryList = true;
                theGame.bSelectInventoryItemForEffectMode = true;
                theGame.powerToUseOnSelectedItem = chamberedSpecialPower;
                if (fromThisItem != null)
                {
                    theGame.spriteOfPowerToUseOnSelectedItem = fromThisItem.sprite;
                    theGame.strNameOfItemToUseOnSelectedItem = fromThisItem.GetName();
                    theGame.itemBeingUsedInActiveEffect = fromThisItem;

                    theGame.strActiveEffectInfo = chamberedSpecialPower.strActiveEffectInfo;
                }
                else
                {
                    theGame.spriteOfPowerToUseOnSelectedItem = sprite;
                    theGame.strNameOfItemToUseOnSelectedItem = Name;
                }

                theGame.typeOfItemToDrawInInventoryList = Type.GetType("DungeonMans." + chamberedSpecialPower.strTypeOfItemToTarget);
                theGame.bOnlyShowUnidItemsInInventoryList = (chamberedSpecialPower.bOnlyTargetMagicUnid);

                theGame.FillAndSortCurrentInventoryTab();
                if (theGame.displayInventoryList.Count == 0)
                {
                    theGame.AddStringToLog("" + Name + "  " + chamberedSpecialPower.strPowerName + "  ^7");
                    theGame.FizzleChamberedItemPower();
                }
            }
            else if (chamberedSpecialPower.GetSelectRange(this) < 1)
            {
                int drainedAP;
                bool spellCastSuccess = TryUseChamberedSpecialPower(theGame, Location, null, out drainedAP);
                if (fromThisItem == null)
                {
                    if (spellCastSuccess)
                        iCurrentAP -= drainedAP;
                }
                targetReason = TargetingReason.TR_None;
                theGame.strTargetingReason = "";
                return;
            }
            else
            {
                targetReason = TargetingReason.TR_SpecialAttack;

                if ((lastTargetedActor != null)
                    && (Location.FlatTileDistanceFrom(lastTargetedActor.Location) <= chamberedSpecialPower.GetSelectRange(this)))
                {
                    theGame.CreateTargetingIcon(lastTargetedActor.Location);
                }
                else
                {
                    theGame.CreateTargetingIcon();
                }

                theGame.bTargetingMode = true;

                if (chamberedSpecialPower.strTargetingReason == "")
                    theGame.strTargetingReason = "^3" + chamberedSpecialPower.strPowerName + "^7    ";
                else
                    theGame.strTargetingReason = chamberedSpecialPower.strTargetingReason;

                theGame.AddStringToLog("    ^3" + chamberedSpecialPower.strPowerName + "^7.");
            }
        }

        protected override int GetBaseCritChance()
        {
            return (currentStats[1]) / 5 + 2;
        }


        public override void GetBasicHitScore(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit)
        {
            if (bWargod)
            {
                iMeleeHit = 3000;
                iRangedHit = 3000;
                iSpellHit = 3000;
                return;
            }

            dmWeapon weapon = (dmWeapon)(GetItemForSlot(ESlot.ES_RightHand));
            if (weapon != null)
            {
                if ((weapon.itemInfoFlags & 1ul) > 0)
                {
                    iMeleeHit += (currentStats[0]) / 6;
                    iMeleeHit += (currentStats[1]) / 3;
                }

                if ((weapon.itemInfoFlags & 4ul) > 0)
                {
                    iMeleeHit += (currentStats[0]) / 5;
                    iMeleeHit += (currentStats[1]) / 5;
                }

                if ((weapon.itemInfoFlags & 8ul) > 0)
                {
                    iMeleeHit += (currentStats[0]) / 3;
                    iMeleeHit += (currentStats[1]) / 6;
                }
            }

            iRangedHit += ((currentStats[3]) / 4);
            iRangedHit += ((currentStats[1]) / 4);

            int iLevelBonus = 48 + (5 * iLevel);
            iMeleeHit += iLevelBonus;
            iRangedHit += iLevelBonus;
            iSpellHit += iLevelBonus;

            int iSoftCastFocus = (int)(currentStats[1] * 0.1f);
            iSoftCastFocus += (int)(currentStats[2] * 0.1f);
            iSoftCastFocus += (int)(currentStats[3] * 0.3f);

            iSpellHit += iSoftCastFocus;
            return;
        }

        public override int GetArmorValue(dmCreature attacker, bool bWasCrit)
        {
            // cache is dirty if eg the hero gets a damage reduction effect
            if ((battleDataCache == null) || (battleDataCache.bCacheIsDirty))
            {
                RecalculateAndCacheCombatStats();
            }

            int iAttackerLevel = (attacker != null ? attacker.iLevel : iLevel);

            return dmUtilities.CalculateHeroDamageReductionBasedOnArmor(battleDataCache.iArmor, iAttackerLevel);
        }


        public int GetSightValue()
        {
            int iMyRawSightValue = 0;
            iMyRawSightValue += (int)(currentStats[1] / 4);

            foreach (dmPerk possibleSightPerk in perks)
            {
                iMyRawSightValue = (int)(iMyRawSightValue * (possibleSightPerk.fSightModifier + 1.0f));
            }

            return iMyRawSightValue;
        }

        public int GetGadgetValue()
        {
            int iMyRawGadgetValue = 0;
            iMyRawGadgetValue += (int)(currentStats[2] / 4);
            iMyRawGadgetValue *= 3;

            float fTotalGadgetModifier = 0.0f;
            foreach (dmPerk possibleGadgetPerk in perks)
            {
                fTotalGadgetModifier += possibleGadgetPerk.fGadgetModifier;
                iMyRawGadgetValue = (int)(iMyRawGadgetValue * (possibleGadgetPerk.fGadgetModifier + 1.0f));
            }

            // If you have no perk-supplied bonus, disallow all gadgetry?
            if (fTotalGadgetModifier <= 0.0f)
            {
                return 0;
            }
            return iMyRawGadgetValue;
        }

        public virtual bool AwardXP(int awardAmount, bool bPostMessage = true)
        {
            dmGame theGame = dmUtilities.theGame;

            foreach (dmPerk possibleXPPerk in perks)
            {
                awardAmount += (int)(awardAmount * possibleXPPerk.fXPBonus);
            }

            iCurrentXP += awardAmount;

            String utilString = "+" + awardAmount.ToString() + " ";

            String logStr = theGame.strPlayerName + " earned " + awardAmount.ToString() + " XP.";

            dmFloatingText tempText = theGame.CreateFloatingText( utilString, false, EvlatroColor.Orange, (LocValue)theGame.theRenderer.GetScreenSpaceXPAwardPosition(), 2.0, 16, true);
            tempText.drawFont = theGame.theRenderer.fontNyala18;

            if (bPostMessage)
                theGame.AppendStringToLog(logStr);

            iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[iLevel];

            while (iCurrentXP >= iXPToNextLevel)
            {
                LevelUp(theGame);
            }

            if (iCurrentXP > iXPToNextLevel)
                return true;

            return false;
        }


        public virtual void LevelUp(dmGame theGame)
        {
            if (iCurrentXP < dmGazetteer.RequiredExperienceToLevel[iLevel])
                return;

            iLevel++;

            iUnspentMasteryPoints++;

            if (iLevel > 15)
                iLevel = 15;

            if (iLevel > 1)
            {
                theGame.AddStringToLog("" + theGame.strPlayerName + "" + iLevel + "!");
            }

            iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[iLevel];

            RecalculateStats();
            health = maxHealth;

            theGame.StartSongAndDance(SongAndDanceType.level_up);

            if (iLevel == 15)
            {
                iCurrentXP = 0;
                iXPToNextLevel = 99999999;
            }
        }

        public override void Died(dmActor killer)
        {
            if (bDead == false)
            {
                bKilledAndNeedToHandleDeadEvent = false;
                dmUtilities.theGame.HandleDeadHero(killer);
                bDead = true;
            }
        }

        public void UpdatePositionBasedOnPlayerInput(int iXDelta, int iYDelta, dmGame theGame, bool bAttackOnlyNoMove)
        {
            int iNewX = Location.X + iXDelta;
            int iNewY = Location.Y + iYDelta;
            desiredLocation.X = iNewX;
            desiredLocation.Y = iNewY;

            if (iXDelta > 0)
                bFacingRight = true;
            else if (iXDelta < 0)
                bFacingRight = false;

            WorldTile destTile = theGame.theCurrentLevel.GetTile(iNewX, iNewY);
            bool bTookAction = false;
            if (destTile != null)
            {
                bool bBlocked = bAttackOnlyNoMove;

                if (!bDebugMode && destTile.IsWall())
                {
                    foreach (dmActor wallActor in destTile.CopyContainedObjects())
                    {
                        if (wallActor is dmUsableActor)
                            bTookAction = wallActor.EncroachedBy(this, theGame);
                    }

                    if (bTookAction)
                    {
                        iCurrentAP -= 100;
                        return;
                    }

                    dmAudio.PlayUIFX("movement_blocked");
                    return;
                }

                foreach (dmActor occupant in destTile.CopyContainedObjects())
                {
                    if (occupant is dmHero)
                    {
                        theGame.AddStringToLog("");
                        destTile.RemoveObjectFromContainedList(occupant);
                        continue;
                    }

                    if (occupant is dmMonster)
                    {
                        dmMonster monster = (dmMonster)occupant;
                        bBlocked = true;
                        if (monster != null && monster.strMyAllegiance != null && IsEnemyOf(monster.strMyAllegiance))
                        {
                            // stale monster left on this tile: clean it up instead of attacking
                            if (monster.Location != destTile.Location || monster.health < 0)
                            {
                                theGame.AddStringToLog("" + monster.ArchetypeName + "");
                                monster.Died(this);
                                if (monster.Location != destTile.Location)
                                    destTile.RemoveObjectFromContainedList(monster);
                                continue;
                            }

                            if (equippedItems[ (int)(ESlot.ES_RightHand) ] != null && equippedItems[ (int)(ESlot.ES_RightHand) ] is dmWeapon)
                            {
                                dmUtilities.MeleeAttack(this, monster, theGame, null, (dmWeapon)(equippedItems[ (int)(ESlot.ES_RightHand) ]));
                            }
                            else
                            {
                                dmUtilities.MeleeAttack(this, monster, theGame, null);
                            }

                            // off-hand attack when dual wielding
                            if (equippedItems[ (int)(ESlot.ES_LeftHand) ] != null
                                && equippedItems[ (int)(ESlot.ES_LeftHand) ] is dmWeapon
                                && (proficientEquippableTypes & 4096ul) == 4096ul
                                && equippedItems[ (int)(ESlot.ES_LeftHand) ].IsItemType(ItemInformation.II_1H))
                            {
                                dmUtilities.MeleeAttack(this, monster, theGame, null, (dmWeapon)(equippedItems[ (int)(ESlot.ES_LeftHand) ]));
                            }

                            bTookAction = true;
                        }
                    }

                    if (!bBlocked)
                        bBlocked = !occupant.EncroachedBy(this, theGame);
                    else
                        occupant.EncroachedBy(this, theGame);
                }

                if (!bBlocked)
                {
                    bBlocked = !theGame.theCurrentLevel.CheckPotentialHeroPosition(iNewX, iNewY, theGame);
                    if (bBlocked)
                        dmAudio.PlayUIFX("movement_blocked");
                }

                if (!bBlocked || bDebugMode)
                {
                    theGame.MoveActorToTile(theGame.dungeonMans, iNewX, iNewY);
                    bTookAction = true;
                    PlayFootstep(false);
                }

                if (bDebugMode)
                {
                    foreach (dmActor tileActor in theGame.theCurrentLevel.GetTile(Location.X, Location.Y).ContainedObjects())
                    {
                        theGame.AddStringToLog("" + tileActor.Name + " " + tileActor.ArchetypeName + ", a " + tileActor.ToString());
                    }
                }

                if (bTookAction && !bAttackOnlyNoMove)
                    iCurrentAP -= 100;
            }
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            HeroDialogReason dr = dialogReason;
            dialogReason = HeroDialogReason.HERODR_JustADialog; // how to unset a currently being removed dialog? this works for now
            switch (dr)
            {
                case HeroDialogReason.HERODR_LeaveArea:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        theGame.theCurrentLevel.LeaveArea(theGame);
                        return;
                    }
                    break;
                case HeroDialogReason.HERODR_QuitGame:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        theGame.SaveAllGameData();
                        theGame.Exit();
                        return;
                    }
                    break;
                case HeroDialogReason.HERODR_EnterTrivialArea:
                    if (iResponseNum == 1)
                    {
                        int locationDataID = theGame.currentActivatedGateway.locationDataID;
                        GazetteerLocationEntry loc = dmGazetteer.GetLocationEntry(locationDataID);
                        dmUtilities.AutoLootTrivialDungeon(loc, theGame.theCurrentLevel, Location);
                    }
                    break;
                case HeroDialogReason.HERODR_EnterOutdoorEncounter:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        theGame.SpawnOutdoorEncounter(Location, strOverworldEncounterArc, overworldEncounterStartCondition);
                    }
                    break;
                case HeroDialogReason.HERODR_OutdoorAmbush:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        theGame.SpawnOutdoorEncounter(Location, strOverworldEncounterArc, overworldEncounterStartCondition);
                    }
                    break;
                case HeroDialogReason.HERODR_FoundOverworldLocation:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        theGame.EnterDiscoveredOverworldLocation();
                    }
                    break;
                case HeroDialogReason.HERODR_TryingToShootSelf:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        dmWeapon quiver = (dmWeapon)(equippedItems[ (int)(ESlot.ES_Ranged) ]);
                        dmUtilities.RangedAttack(this, this, theGame, null, quiver);
                        iCurrentAP -= 100;
                    }
                    break;
                case HeroDialogReason.HERODR_AskForRest:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        bResting = true;
                    }
                    break;
                case HeroDialogReason.HERODR_SendFeedback:
                    theGame.bSendFeedbackMode = true;
                    break;

                case HeroDialogReason.HERODR_EquipRing:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        EquipItemInSlot(itemInDialogBox, ESlot.ES_RingRight);
                    }
                    else
                    {
                        EquipItemInSlot(itemInDialogBox, ESlot.ES_RingLeft);
                    }

                    itemInDialogBox = null;
                    break;

                case HeroDialogReason.HERODR_Equip1HWeaponInHands:
                    if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                    {
                        EquipItemInSlot(itemInDialogBox, ESlot.ES_RightHand);
                    }
                    else
                    {
                        EquipItemInSlot(itemInDialogBox, ESlot.ES_LeftHand);
                    }

                    itemInDialogBox = null;
                    break;

                case HeroDialogReason.HERODR_ShopTransaction:
                    {
                        if (iResponseNum == (int)GenericDialogResponse.ResponseYes)
                        {
                            if (theGame.currentTransactionType == TransactionType.TRANSTYPE_PlayerBuyFromMerchant)
                            {
                                theGame.PlayerBuyFromMerchant();
                            }
                            else if (theGame.currentTransactionType == TransactionType.TRANSTYPE_PlayerSellToMerchant)
                            {
                                theGame.PlayerSellToMerchant();
                            }
                            else if (theGame.currentTransactionType == TransactionType.TRANSTYPE_StoreWargear)
                            {
                                theGame.PlayerStoreWargear();
                            }
                            else if (theGame.currentTransactionType == TransactionType.TRANSTYPE_TakeWargear)
                            {
                                theGame.PlayerTakeWargear();
                            }
                        }
                    }
                    break;

                case HeroDialogReason.HERODR_NewOverworld:
                    if (iResponseNum == 1)
                    {
                        theGame.StartCreateNewOverworldInGame();
                    }
                    break;

                case HeroDialogReason.HERODR_CraplordBanter:
                    {
                        // If this treatment is ever being used for anything else, I'll make HeroTalk(craplordarchname) it doesnt need to exist
                        dmActor fire = null;
                        foreach (dmActor a in theGame.allUpdateActors)
                        {
                            if (a.ArchetypeName == "boss_temple_dungeon")
                            {
                                fire = a;
                            }
                        }

                        dmDialogBox craplord = new dmDialogBox();
                        craplord.dialogInstigator = fire;
                        craplord.iNumResponses = 1;
                        craplord.strDialogText = "";
                        craplord.dialogResponses[ (int)GenericDialogResponse.ResponseYes ] = "";
                        craplord.strName = "Or'vek the Burning Boss";
                        fire.Name = "Or'vek the Burning Boss";
                        theGame.SpawnDialog(craplord);
                    }
                    break;

                default:
                    break;
            }

            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        public void AnnounceBoredom()
        {
            dmGame theGame = dmUtilities.theGame;

            string displayStr = "";

            switch (dmUtilities.RollDice("1d6"))
            {
                case 1:
                    displayStr = "^3" + Name + "^7  ";
                    break;
                case 2:
                    displayStr = "^3" + Name + "  ";
                    break;
                case 3:
                    displayStr = "^3" + Name + "";
                    break;
                case 4:
                    displayStr = "^3" + Name + "";
                    break;
                case 5:
                    displayStr = "^3" + Name + "";
                    break;
                case 6:
                    displayStr = "^3" + Name + "";
                    break;
                default:
                    break;
            }

            theGame.AddStringToLog(displayStr);
            return;
        }

        public override void DamagedBy(dmActor attacker)
        {
            dmGame theGame = dmUtilities.theGame;

            if (attacker == null)
                attacker = this;

            if (attacker.Location.FlatTileDistanceFrom(Location) > 1)
            {
                theGame.ConsoleWarning("" + attacker.Name + "" + attacker.Location.FlatTileDistanceFrom(Location) + " away.");
            }

            if (health <= 0)
            {
                SetKilledFlag(attacker);
            }
        }

        public override void SetKilledFlag(dmActor attacker)
        {
            if (bUndying)
            {
                health = 1;
                return;
            }

            dmGame theGame = dmUtilities.theGame;
            if (attacker == null)
            {
                myKiller = this;
                theGame.strKillerInfo = "[his] ";
            }
            else
            {
                if (attacker is dmCreature)
                {
                    theGame.strKillerInfo = "" + ((dmCreature)attacker).iLevel + " " + attacker.Name;
                }
                else
                {
                    theGame.strKillerInfo = attacker.Name;
                }

                myKiller = attacker;
            }
            bKilledAndNeedToHandleDeadEvent = true;
        }


        public override bool CanBlock()
        {
            for (int i = 0; i < (int)(ESlot.ES_MAX_POSITIONS); i++)
            {
                if ((equippedItems[i] != null) && (equippedItems[i] is dmShield))
                {
                    return true;
                }
            }
            return false;
        }


        public override bool CanParry()
        {
            if ((equippedItems[ (int)(ESlot.ES_RightHand) ] != null) && (!(equippedItems[ (int)(ESlot.ES_RightHand) ] is dmWizardStaff)))
            {
                return true;
            }
            return false;
        }

        public override bool AddPointToMastery(dmMastery mastery, bool bPointProvidedByEffect)
        {
            dmGame theGame = dmUtilities.theGame;

            // This should never happen, but there's no harm in leaving it.
            if (mastery.iPointsSpentByPlayer >= mastery.iMaxPerks)
            {
                return false;
            }

            if (!bPointProvidedByEffect)
            {
                if (iUnspentMasteryPoints <= 0)
                {
                    //  "You don't have any mastery points to spend."
                    return false;
                }
                if (!mastery.PrerequisitesMet(this))
                {
                    //  "You don't have the 'prerequisites' for that."
                    return false;
                }
                iUnspentMasteryPoints--;
            }

            // If the hero doesn't have this mastery yet (they chose from template), add this in and operate on that array instead:
            if (!(masteries.Contains(mastery)))
            {
                dmMastery newMastery = (dmMastery)(theGame.GetGameSystemDataArchetype(mastery.ArchetypeName));
                masteries.Add(newMastery);
                mastery = newMastery;
            }

            mastery.iPointsSpentByPlayer++;

            // have to un-assign the perk before we recalculate.
            if (mastery.currentPerk != null)
            {
                dmPerk currentPerkTall = null;

                foreach (dmPerk possibleTallPerk in perks)
                {
                    if (possibleTallPerk.ArchetypeName == mastery.currentPerk.ArchetypeName)
                    {
                        currentPerkTall = possibleTallPerk;
                        break;
                    }
                }

                perks.Remove(currentPerkTall);
            }

            // Recalculate
            foreach (dmMastery hisMastery in masteries)
            {
                hisMastery.iMasteryLevel = hisMastery.iPointsSpentByPlayer;
                hisMastery.SetMasteryInfo(theGame);
                if (hisMastery.iMasteryLevel > 0)
                    AssignPerk((dmPerk)(theGame.GetGameSystemDataArchetype(hisMastery.perkList[hisMastery.iMasteryLevel - 1])));
            }

            RecalculateBecauseOfPerkChange();
            RecalculateStats();

            return true;
        }

        public List<dmObject> FillMasteriesList(dmGame theGame)
        {
            List<dmObject> ret = new List<dmObject>();
            foreach (dmObject o in theGame.gameSystemArchetypes)
            {
                if (o is dmMastery)
                {
                    dmMastery tundra = null;
                    foreach (dmMastery hisMastery in masteries)
                    {
                        if (o.ArchetypeName == hisMastery.ArchetypeName)
                        {
                            tundra = hisMastery;
                            break;
                        }
                    }

                    // No luck if they don't got it.
                    if (tundra == null)
                    {
                        tundra = (dmMastery)o;
                    }

                    ret.Add(tundra);
                }
            }

            foreach (dmMastery didaMastery in ret)
            {
                didaMastery.PrerequisitesMet(this);
            }

            return ret;
        }

        public dmMastery GetMasteryOrUseDefault(dmMastery defaultMastery)
        {
            foreach (dmMastery mastery in masteries)
            {
                if (defaultMastery.ArchetypeName == mastery.ArchetypeName)
                {
                    return mastery;
                }
            }

            return defaultMastery;
        }

        // Same as for masteries, but we also look at what we get by combining perks with classes.
        public dmSpecialPower GetSpecialPowerOrUseDefault(dmSpecialPower defaultPower)
        {
            foreach (dmSpecialPower power in specialPowers)
            {
                if (defaultPower.ArchetypeName == power.ArchetypeName)
                {
                    return power;
                }
            }

            dmGame theGame = dmUtilities.theGame;

            // And the magic slot is grantable by equipped items.
            foreach (string s in battleDataCache.strGrantedPowers)
            {
                dmSpecialPower d = (dmSpecialPower)(theGame.GetGenerationDataArchetype(s));
                if (defaultPower.ArchetypeName == d.ArchetypeName)
                {
                    return d;
                }
            }


            return defaultPower;
        }

        public void AssignDebugStats()
        {
            for (int i = 0; i < 5; i++)
            {
                baseStats[i] = 30;
            }
        }

        public void BuildStartingInventory(dmGame theGame)
        {
            dmCharacterClass hirStory = (dmCharacterClass)(theGame.GetGameSystemDataArchetype(strCharacterClassArch));
            if (hirStory.strHelmStart != null)
            {
                CreateItemAndEquip(theGame, hirStory.strHelmStart, ESlot.ES_Head, true);
            }
            if (hirStory.strRHStart != null)
            {
                CreateItemAndEquip(theGame, hirStory.strRHStart, ESlot.ES_RightHand, true);
            }
            if (hirStory.strLHStart != null)
            {
                CreateItemAndEquip(theGame, hirStory.strLHStart, ESlot.ES_LeftHand, true);
            }
            if (hirStory.strChestStart != null)
            {
                CreateItemAndEquip(theGame, hirStory.strChestStart, ESlot.ES_Chest, true);
            }
            if (hirStory.strRangedStart != null)
            {
                CreateItemAndEquip(theGame, hirStory.strRangedStart, ESlot.ES_Ranged, true);
            }
            if (hirStory.strShouldersStart != null)
            {
                CreateItemAndEquip(theGame, hirStory.strShouldersStart, ESlot.ES_Shoulders, true);
            }

            if (hirStory.startingInventoryGear != null)
            {
                foreach (string s in hirStory.startingInventoryGear)
                {
                    CreateItemAndPutInBackpack(s, true);
                }
            }
        }

        public void CreateItemAndEquip(dmGame theGame, string strItem, ESlot slot, bool bUseArmoryUpgrade)
        {
            dmItem armArms = theGame.SpawnItemFromArchetype(strItem);
            if (bUseArmoryUpgrade)
            {
                armArms = dmArmory.UpgradeItemBasedOnArmoryUpgradeValues(armArms);
            }
            RemoveItemFromSlot(slot, theGame);
            AddItemToInventoryList(armArms);
            EquipItemInSlot(armArms, slot);
        }

        public void CreateItemAndPutInBackpack(string strItem, bool bUseArmoryUpgrade)
        {
            dmItem specialItem = dmUtilities.theGame.SpawnItemFromArchetype(strItem);
            if (bUseArmoryUpgrade)
            {
                specialItem = dmArmory.UpgradeItemBasedOnArmoryUpgradeValues(specialItem);
            }
            AddItemToInventoryList(specialItem);
        }

        public string GenerateAdventureString()
        {
            dmGame theGame = dmUtilities.theGame;

            string adString = GetHeroNameAndTitle();

            string posString = "\n ";

            if (bIsInOverworld)
            {
                posString += " ";
            }
            else
            {
                posString += theGame.theCurrentLevel.GetDescriptionString();
            }

            adString += posString;

            theGame.AddStringToConsole("" + adString);

            return adString;
        }

        public String GetHeroNameAndTitle()
        {
            string heroString = "";
            heroString += Name + ", " + iLevel.ToString(); // the character sheet splits name and title at the comma

            if (gender == CreatureGender.female)
            {
                heroString += " " + this.strFriendlyClassName;
            }
            else
            {
                heroString += " " + this.strFriendlyClassName;
            }

            return heroString;
        }

        public dmEquippable GetComparisonVsItem(dmEquippable compareItem)
        {
            if (compareItem == null)
                return null;

            // Compare vs shift left != shift right, or left (alt) vs right
            // Non-matching pairs are only for weapons/rings, so exploit that.
            if ((compareItem != null) && ((proficientEquippableTypes & compareItem.itemInfoFlags) != (compareItem.itemInfoFlags)))
            {
                return null;
            }

            ESlot targetSlot = ESlot.ES_MAX_POSITIONS;
            bool bHoldingAlt = dmUtilities.theGame.theInput.bAltIsDown;

            if ((compareItem is dmWizardStaff) || (compareItem is dmRangedWeapon))
            {
                targetSlot = ESlot.ES_Ranged;
            }
            else if (compareItem is dmWeapon)
            {
                if (bHoldingAlt)
                {
                    targetSlot = ESlot.ES_LeftHand;
                }
                else
                {
                    targetSlot = ESlot.ES_RightHand;
                }
            }
            else if (compareItem is dmShield)
            {
                targetSlot = ESlot.ES_LeftHand;
            }
            else if (compareItem is dmShoulders)
            {
                targetSlot = ESlot.ES_Shoulders;
            }
            else if (compareItem is dmBoots)
            {
                targetSlot = ESlot.ES_Boots;
            }
            else if (compareItem is dmPants)
            {
                targetSlot = ESlot.ES_Pants;
            }
            else if (compareItem is dmHelm)
            {
                targetSlot = ESlot.ES_Head;
            }
            else if (compareItem is dmGlove)
            {
                targetSlot = ESlot.ES_Glove;
            }
            else if (compareItem is dmArmor)
            {
                targetSlot = ESlot.ES_Chest;
            }
            else if (compareItem is dmRing)
            {
                if (bHoldingAlt)
                {
                    targetSlot = ESlot.ES_RingLeft;
                }
                else
                {
                    targetSlot = ESlot.ES_RingRight;
                }
            }

            return (dmEquippable)GetItemForSlot(targetSlot);
        }

        public override void PlayFootstep( bool bForce )
        {
            if (bForce || (fFootstepDelay <= 0.0f))
            {
                dmAudio.PlayFX("footstep_human_generic");

                fFootstepDelay = 0.2f;
            }
        }

        #endregion
    }
}
