/*
 * Defines two academy townsfolk whose dialogs, opened when the hero bumps into them, depend on
 * global progress kept in dmGazetteer. The gravedigger watches the NECROMANSY unlock count. Once
 * it reaches 3 while necromancy is still locked, it whispers the hero's name to the log and offers
 * teaching on contact. Accepting sets the unlock flag, grants a mastery point and chains into a
 * dialog that reloads the academy map through a freshly spawned gateway. Each NPC records the
 * conversation it opened in strCurrentConversation so ProcessDialogResponse can tell what a
 * response index means. The alchemist charges 100 gold to identify the potion rank matching the
 * ALCHEMIST unlock count.
 */
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Townsfolk NPC that gates the one-time necromancy unlock. Its behaviour has three phases
    /// chosen by ReadyToFirstTeachNecromansy and dmGazetteer.bNecromansyUnlocked: before the unlock
    /// count is reached, while the teaching is on offer, and after the unlock.
    /// </summary>
    public class NPCAcademyGravedigger : dmTownsmans
    {
        /// <summary>
        /// Set when the hero declines the teaching (response 1). It stops the name-whispering
        /// chatter but leaves the teaching offer on contact in place.
        /// </summary>
        bool bQuitWhispering;
        /// <summary>
        /// Key of the dialog last spawned by TeachTheNecromansy or ProcessDialogResponse. It is
        /// empty or null when no conversation needs follow-up.
        /// </summary>
        string strCurrentConversation;

        /// <summary>
        /// Refreshed from the hero's current name before each use, so it is never relied on to
        /// persist between calls.
        /// </summary>
        string strHeroName;

        /// <summary>
        /// The chatter countdown starts at 50, well above the 16 used while whispering, so ordinary
        /// chatter starts slower.
        /// </summary>
        public NPCAcademyGravedigger()
        {
            bDontSwapWithHero = true;
            iRoundsTillChatter = 50;
        }

        /// <summary>
        /// Adjusts chatter timing or the name before handing off to base.Update, so the base logic
        /// sees the adjusted values in the same tick.
        /// </summary>
        public override void Update(dmGame theGame)
        {
            // if the player has done the quests necromancy quests 
            if ( ReadyToFirstTeachNecromansy() )
            {
                // initiate the dialog box when the player nears the NPC
                if ( iRoundsTillChatter > 16 )
                {
                    // Caps rather than sets the countdown, so a value already below 16 keeps
                    // running down. Example: 50 becomes 16, while 9 stays 9.
                    iRoundsTillChatter = 16;
                }
            }
            else if ( dmGazetteer.bNecromansyUnlocked == true )
            {
                // Once necromancy is unlocked the Name is blanked on every update.
                Name = "";
            }
            base.Update(theGame);
        }

        /// <summary>
        /// While teaching is on offer and not declined, this replaces the base chatter with a name
        /// whisper. Otherwise it defers to base.DoChatter.
        /// </summary>
        public override void DoChatter()
        {
            if (ReadyToFirstTeachNecromansy() && bQuitWhispering == false )
            {
                strHeroName = dmUtilities.theGame.dungeonMans.Name;
                // A 1d3 roll picks one of the three whisper lines, matching cases 1 to 3 of the
                // switch.
                int iHeroNameChatter = dmUtilities.RollDice( "1d3" );
                switch ( iHeroNameChatter )
                {
                    case 1:dmUtilities.AddStringToLog("^3^5" + Name + " " + strHeroName + "! " + "!");
                        break;
                    case 2:dmUtilities.AddStringToLog("^3^5" + Name);
                        break;
                    case 3:
                        dmUtilities.AddStringToLog("^3^5" + Name + " " + strHeroName + "?");
                        break;
                }

                // Resetting to 16 after each whisper keeps the whispers repeating for as long as
                // the conditions hold.
                iRoundsTillChatter = 16;
            }
            else
            {
                base.DoChatter();
            }
        }

        /// <summary>
        /// True only while the unlock flag is false and the NECROMANSY unlock count is at least 3.
        /// Example: a count of 2 gives false, a count of 3 gives true, and any count gives false
        /// once bNecromansyUnlocked is set.
        /// </summary>
        private bool ReadyToFirstTeachNecromansy()
        {
            // if the player has done the quests necromancy quests 
            if ( dmGazetteer.bNecromansyUnlocked == false &&
                 dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.NECROMANSY) >= 3 )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the hero triggers dialog, and the branch follows the same three phases as Update.
        /// Any other actor is handled by the base class.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if ( encroacher == theGame.dungeonMans  )
            {
                dmHero hero_encroacher = (dmHero)encroacher;
                if ( ReadyToFirstTeachNecromansy() )
                {
                    TeachTheNecromansy();
                }
                else if ( dmGazetteer.bNecromansyUnlocked )
                {
                    TalkAboutGraveyard_PostNecromansy();
                }
                else
                {
                    TalkAboutGraveyard();
                }
            }
            else
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            // Returns false after opening a dialog for the hero.
            return false;
        }

        /// <summary>
        /// Builds a one-response dialog whose text depends on dmGazetteer.numberOfHeroDeaths, with
        /// separate cases for 0, 1 and 2 or more deaths.
        /// </summary>
        void TalkAboutGraveyard()
        {
            dmGame theGame = dmUtilities.theGame;
            strHeroName = theGame.dungeonMans.Name;

            dmDialogBox graveyardDialogBox = new dmDialogBox();
            graveyardDialogBox.dialogInstigator = this;

            int iNumHeroDeaths = dmGazetteer.numberOfHeroDeaths;
            string strDialogDesc = "";
            string strDialogChoices = "";
            if (iNumHeroDeaths == 0)
            {
                strDialogDesc = "(though that makes little sense to me), "+strHeroName ;
                strDialogChoices = "";
            }
            else if (iNumHeroDeaths == 1)
            {
                strDialogDesc =  "(though that makes little sense to me), " + strHeroName + "!"+strHeroName;
                strDialogChoices = "";
            }
            else
            {
                strDialogDesc = "" + strHeroName + " " + iNumHeroDeaths + "";
                // Passes the next death's position, deaths + 1. Example: with 3 recorded deaths
                // GetPositionNumStNdRdTh receives 4.
                strDialogChoices = "" + dmUtilities.GetPositionNumStNdRdTh(iNumHeroDeaths+1) + "";
            }
            
            graveyardDialogBox.strDialogText = strDialogDesc;
            graveyardDialogBox.iNumResponses = 1;
            graveyardDialogBox.dialogResponses[0] = strDialogChoices;

            theGame.SpawnDialog(graveyardDialogBox);
        }

        void TalkAboutGraveyard_PostNecromansy()
        {
            dmGame theGame = dmUtilities.theGame;
            strHeroName = theGame.dungeonMans.Name;

            dmDialogBox graveyardDialogBox = new dmDialogBox();
            graveyardDialogBox.dialogInstigator = this;

            string strDialogDesc = "" + strHeroName + "! ";
            string strDialogChoices = "";

            graveyardDialogBox.strDialogText = strDialogDesc;
            graveyardDialogBox.iNumResponses = 1;
            graveyardDialogBox.dialogResponses[0] = strDialogChoices;

            theGame.SpawnDialog(graveyardDialogBox);
        }

        /// <summary>
        /// Opens the two-choice teaching offer. Response 0 accepts and response 1 declines, as
        /// handled in ProcessDialogResponse.
        /// </summary>
        void TeachTheNecromansy()
        {
            dmGame theGame = dmUtilities.theGame;
            strHeroName = theGame.dungeonMans.Name;

            dmDialogBox resetAcademyDialogBox = new dmDialogBox();
            resetAcademyDialogBox.dialogInstigator = this;

            string strDialogDesc = "Can it be?  " + strHeroName + "! "+strHeroName + "!";

            resetAcademyDialogBox.strDialogText = strDialogDesc;
            resetAcademyDialogBox.iNumResponses = 2;
            resetAcademyDialogBox.dialogResponses[0] = "";
            resetAcademyDialogBox.dialogResponses[1] = "";

            // Must be set before SpawnDialog so the response is routed to the "teachnecromansy"
            // case.
            strCurrentConversation = "teachnecromansy";

            theGame.SpawnDialog(resetAcademyDialogBox);
        }

        /// <summary>
        /// Dispatches on strCurrentConversation. A key with no case, such as an empty one, is
        /// ignored.
        /// </summary>
        public override void ProcessDialogResponse(Int32 iResponseNum, dmGame theGame)
        {
            strHeroName = theGame.dungeonMans.Name;
            switch ( strCurrentConversation )
            {
                case "teachnecromansy":
                {
                    dmDialogBox resetAcademyDialogBox = new dmDialogBox();
                    resetAcademyDialogBox.dialogInstigator = this;
                    // Index 1 is the decline choice. It silences whispering and clears the
                    // conversation, so answering the follow-up dialog does nothing.
                    if ( iResponseNum == 1 )
                    {
                        bQuitWhispering = true;
                        resetAcademyDialogBox.strDialogText = "";
                        resetAcademyDialogBox.iNumResponses = 1;
                        resetAcademyDialogBox.dialogResponses[0] = "";
                        strCurrentConversation = "";
                    }
                    else
                    {
                        // Setting the flag makes ReadyToFirstTeachNecromansy false from now on.
                        // Update then blanks the Name, and later contacts use
                        // TalkAboutGraveyard_PostNecromansy.
                        dmGazetteer.bNecromansyUnlocked = true;
                        dmAudio.PlayUIFX("necro_bell");
                        theGame.dungeonMans.AddPointToMastery("mastery_basic_necromansy", true);
                        resetAcademyDialogBox.strDialogText = "";
                        resetAcademyDialogBox.iNumResponses = 1;
                        resetAcademyDialogBox.dialogResponses[0] = "";
                        // Chains the next step: answering this follow-up dialog enters the
                        // "reloadacademy" case.
                        strCurrentConversation = "reloadacademy";
                    }
                    theGame.SpawnDialog(resetAcademyDialogBox);

                    break;
                }
                case "reloadacademy":
                {
                    // Load the academy map.

                    theGame.currentActivatedGateway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
                    // Configures the new gateway before flagging the map change, so the switch in
                    // this frame reads the academy archetype, area data and save name.
                    theGame.currentActivatedGateway.worldArchetypeToLoad = "dmAcademy";
                    theGame.currentActivatedGateway.areaGenerationData = "academy_data";
                    theGame.currentActivatedGateway.saveName = "dungeonmans_academy";
                    theGame.bChangeMapThisFrame = true;
                    return; // IMPORTANT! return not break!
                }
            }
        }
    }

    /// <summary>
    /// Academy NPC that either describes the alchemy lab or, for a hero who has never left the
    /// academy, sells identification of a potion rank.
    /// </summary>
    public class NPCAcademyAlchemist : dmTownsmans
    {
        /// <summary>
        /// Either "confirm ability" or "describe lab". Only the first has a case in
        /// ProcessDialogResponse.
        /// </summary>
        string strCurrentConversation;

        public NPCAcademyAlchemist()
        {
            bDontSwapWithHero = true;
        }

        /// <summary>
        /// The training offer appears only when the hero has never left the academy and the
        /// ALCHEMIST unlock count is above 0. Every other hero contact gets the lab description.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // if the player bumps into the npc
            if ( encroacher == theGame.dungeonMans )
            {
                dmHero hero_encroacher = (dmHero)encroacher;

                if ( hero_encroacher.bNeverLeftAcademy == true )
                {
                    if ( dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST ) > 0 )
                    {
                        OfferHeroTraining( theGame );
                    }
                    else
                    {
                        TalkAboutAlchemyLab( theGame );
                    }
                }
                else
                {
                    TalkAboutAlchemyLab( theGame );
                }
            }
            else
            {
                return base.EncroachedBy( encroacher, theGame );
            }

            return false;
        }

        /// <summary>
        /// Opens a two-choice purchase dialog, where response 1 is the 100 gold purchase, and marks
        /// the conversation as "confirm ability".
        /// </summary>
        void OfferHeroTraining( dmGame theGame )
        {
            strCurrentConversation = "confirm ability";
            string strAbilityText = "";
            // Only counts 1 to 4 have text. Any higher count leaves strAbilityText empty.
            switch ( dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST ) )
            {
            case 1:
                strAbilityText = "";
                break;
            case 2:
                strAbilityText = "";
                break;
            case 3:
                strAbilityText = "";
                break;
            case 4:
                strAbilityText = "";
                break;
            }

            // Uses theGame.strPlayerName here, not the hero actor's Name used by the gravedigger.
            string strConfirmDialog = "So, " + theGame.strPlayerName;

            strConfirmDialog += strAbilityText;
            strConfirmDialog += "";
            strConfirmDialog += "";

            dmDialogBox resetAcademyDialogBox = new dmDialogBox();
            resetAcademyDialogBox.dialogInstigator = this;
            resetAcademyDialogBox.strDialogText = strConfirmDialog;
            resetAcademyDialogBox.iNumResponses = 2;
            resetAcademyDialogBox.dialogResponses[0] = "";
            // The 100g in the label matches the amount checked and deducted in
            // ProcessDialogResponse.
            resetAcademyDialogBox.dialogResponses[ 1 ] = ""+strAbilityText+" (100g)";
            theGame.SpawnDialog( resetAcademyDialogBox );
        }

        /// <summary>
        /// Shows a one-response description whose text grows with the ALCHEMIST unlock count.
        /// Counts above 3 fall to the default case.
        /// </summary>
        void TalkAboutAlchemyLab( dmGame theGame )
        {
            strCurrentConversation = "describe lab";

            string strDialogText = "";

            string strDialogDesc = "Ah, " + theGame.strPlayerName + "!";
            strDialogDesc += " \n \n ";

            switch ( dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST ) )
            {
            case 0:
                strDialogDesc += "My research... does it in no way ";
                strDialogDesc += "My secret techniques are not yet fully perfected.";
                strDialogText = "";
                break;
            case 1:
                strDialogDesc += "How exciting!  ";
                strDialogDesc += "I have been able to develop a new class of potions known as elixirs.";
                strDialogText = "";
                break;
            case 2:
                strDialogDesc += "...I can now imbue my elixrs with ";
                strDialogText = ". ";
                break;
            case 3:
                strDialogDesc += "";
                strDialogDesc += "";
                strDialogText += "";
                break;
            default:
                strDialogDesc += "";
                strDialogDesc += "";
                strDialogText += "";
                break;
            }

            // This constructor is given the instigator and text directly instead of setting
            // dialogInstigator and strDialogText afterwards.
            dmDialogBox resetAcademyDialogBox = new dmDialogBox( this, strDialogDesc );
            resetAcademyDialogBox.iNumResponses = 1;
            resetAcademyDialogBox.dialogResponses[0] = strDialogText;
            theGame.SpawnDialog( resetAcademyDialogBox );
        }

        /// <summary>
        /// Only the "confirm ability" conversation has an effect. Lab descriptions need no
        /// follow-up.
        /// </summary>
        public override void ProcessDialogResponse( Int32 iResponseNum, dmGame theGame )
        {
            switch ( strCurrentConversation )
            {
            case "confirm ability":
                // Both a purchase choice and at least 100 gold are required, and nothing happens
                // otherwise. Example: with 150 gold and an unlock count of 2, the hero is left
                // with 50 gold and potion rank 2 is identified. With 99 gold nothing changes.
                if ( iResponseNum == 1 && theGame.dungeonMans.iMoney >= 100 )
                {
                    theGame.dungeonMans.iMoney -= 100;
                    dmGazetteer.IdentifyRankOfConsumable( "potion", dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST ) );
                }
                break;
            }
        }
    }
}
