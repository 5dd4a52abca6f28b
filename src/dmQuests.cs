/*
 * Defines quest templates and live quests together with their XML save and load. dmQuestData holds
 * a template's formulas, target and rewards; it is filled from a definition's key/value pairs or
 * copied from an archetype. dmQuest extends it with per-run progress, the giver's details and a
 * list of named monsters to kill. DetermineQuestCompletion turns that progress into the
 * ready-to-turn-in state. Saves write the derived class's element first and then the base's as a
 * following sibling. Loading reads fields by position in the same order, so writer and reader must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// One named monster a quest requires, with where it spawns and whether it has been killed
    /// (bCrushed).
    /// </summary>
    public class QuestNamedMonsterTarget
    {
        public string monsterArc;   // archetype name
        public string monsterName;  // NOT sprite name ! Name as it appears on popup!
        public string strDungeonToSpawnIn;
        public int iFloorToSpawnIn;
        public bool bCrushed;

        /// <summary>
        /// Writes one QuestNamedMonsterTarget element with its child elements in a fixed order that
        /// ReadFromSaveGame relies on.
        /// </summary>
        public void WriteToSaveGame( XmlWriter writer )
        {
            writer.WriteStartElement( "QuestNamedMonsterTarget" );
            writer.WriteElementString( "monsterArch", monsterArc );
            writer.WriteElementString( "monsterName", monsterName );
            writer.WriteElementString( "dungeon", strDungeonToSpawnIn );
            writer.WriteElementString( "floornum", iFloorToSpawnIn.ToString() );
            // Lowercased because Boolean.ToString gives "True", while ReadElementContentAsBoolean
            // expects the XML Schema form "true" or "false".
            writer.WriteElementString( "crushed", bCrushed.ToString().ToLowerInvariant() );
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads only when the reader sits on a QuestNamedMonsterTarget start element. Otherwise it
        /// consumes nothing and the fields keep their defaults.
        /// </summary>
        public void ReadFromSaveGame( XmlReader reader, dmGame theGame )
        {
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "QuestNamedMonsterTarget" )
            {
                reader.ReadStartElement();

                // Child elements are read by position, not by name, so their order must match
                // WriteToSaveGame.
                monsterArc = reader.ReadElementContentAsString();
                monsterName = reader.ReadElementContentAsString();
                strDungeonToSpawnIn = reader.ReadElementContentAsString();
                iFloorToSpawnIn = reader.ReadElementContentAsInt();
                bCrushed = reader.ReadElementContentAsBoolean();

                reader.ReadEndElement();
            }
        }
    }


    /// <summary>
    /// Quest template data: text formulas, quest type, target names, goal quantity and rewards. It
    /// is filled from a definition, an archetype or a save.
    /// </summary>
    public class dmQuestData : dmObject
    {
        public string questNameFormula;
        public string questPetitionFormula;
        public string questCompletionFormula;
        public QuestType qtType;

        public string targetMonster;
        public string targetItem;
        public string targetItemArc;
        public string targetNPCName;

        public int iGoalQuantity;
        public int iXPAward;
        public int iCoinAward;

        /// <summary>
        /// Passes the name formula and seed strings to dmUtilities.RollOnTable and returns its
        /// result. The two methods below differ only in which formula they pass.
        /// </summary>
        public string GenerateQuestName( dmGame theGame, string[] seedStrings )
        {
            return dmUtilities.RollOnTable( questNameFormula, 0, seedStrings );
        }

        public string GenerateQuestPetition( dmGame theGame, string[] seedStrings )
        {
            return dmUtilities.RollOnTable( questPetitionFormula, 0, seedStrings );
        }

        public string GenerateQuestCompletion( dmGame theGame, string[] seedStrings )
        {
            return dmUtilities.RollOnTable( questCompletionFormula, 0, seedStrings );
        }


        /// <summary>
        /// The archetype must be a dmQuestData, since the cast result is used directly. Every
        /// template field is copied before the base class copies its own state.
        /// </summary>
        public override void InitFromArchetype( dmObject _arc )
        {
            dmQuestData arc = _arc as dmQuestData;

            qtType = arc.qtType;
            questNameFormula = arc.questNameFormula;
            questPetitionFormula = arc.questPetitionFormula;
            questCompletionFormula = arc.questCompletionFormula;
            targetMonster = arc.targetMonster;
            targetItem = arc.targetItem;
            targetItemArc = arc.targetItemArc;
            targetNPCName = arc.targetNPCName;
            iGoalQuantity = arc.iGoalQuantity;
            iXPAward = arc.iXPAward;
            iCoinAward = arc.iCoinAward;

            base.InitFromArchetype( _arc );
        }

        // A quest definition (Content/GameSystemData) uses the keys its save uses.
        public override void BuildFromEntityDef( dvDefInfo def )
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while ( def.GetKeyAndValue( ref key, ref val ) )
            {
                // Keys are compared in lowercase, so "GoalQuantity" and "goalquantity" match.
                // Unknown keys are skipped without error.
                switch ( key.ToLowerInvariant() )
                {
                    case "questtype":
                        // Enum.Parse accepts either a QuestType member name or its numeric value
                        // as text.
                        qtType = (QuestType)Enum.Parse( typeof( QuestType ), val );
                        break;
                    case "nameformula":
                        questNameFormula = val;
                        break;
                    case "petitionformula":
                        questPetitionFormula = val;
                        break;
                    case "completionformula":
                        questCompletionFormula = val;
                        break;
                    case "targetmonster":
                        targetMonster = val;
                        break;
                    case "targetitem":
                        targetItem = val;
                        break;
                    case "targetitemarc":
                        targetItemArc = val;
                        break;
                    case "targetnpc":
                        targetNPCName = val;
                        break;
                    case "goalquantity":
                        // Int32.Parse throws on a non-numeric value.
                        iGoalQuantity = Int32.Parse( val );
                        break;
                    case "xpaward":
                        iXPAward = Int32.Parse( val );
                        break;
                    case "coinaward":
                        iCoinAward = Int32.Parse( val );
                        break;
                }
                // Advancing after every key, known or not, keeps the loop moving through the
                // definition.
                def.Advance();
            }
            base.BuildFromEntityDef( def );
        }

        /// <summary>
        /// The order here must match ReadFromSaveGame exactly.
        /// </summary>
        public override void WriteToSaveGame( XmlWriter writer )
        {
            writer.WriteStartElement( "dmQuestData" );
            writer.WriteElementString( "nameformula", questNameFormula );
            writer.WriteElementString( "petitionformula", questPetitionFormula );
            writer.WriteElementString( "completionformula", questCompletionFormula );
            // The quest type is stored as its integer value and cast back on load.
            writer.WriteElementString( "questtype", ((int)qtType).ToString() );
            writer.WriteElementString( "targetmonster", targetMonster );
            writer.WriteElementString( "targetitem", targetItem );
            writer.WriteElementString( "targetitemarc", targetItemArc );
            writer.WriteElementString( "targetnpc", targetNPCName );
            writer.WriteElementString( "goalquantity", iGoalQuantity.ToString() );
            writer.WriteElementString( "xpaward", iXPAward.ToString() );
            writer.WriteElementString( "coinaward", iCoinAward.ToString() );
            writer.WriteEndElement();
            // The base class writes after this element closes, so its data follows as a sibling
            // element.
            base.WriteToSaveGame( writer );
        }

        /// <summary>
        /// Reads the dmQuestData element and then lets the base class read the sibling that
        /// follows. If the reader is not on a dmQuestData element, neither is read.
        /// </summary>
        public override void ReadFromSaveGame( XmlReader reader, dmGame theGame )
        {
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "dmQuestData" )
            {
                reader.ReadStartElement();

                questNameFormula = reader.ReadElementContentAsString();
                questPetitionFormula = reader.ReadElementContentAsString();
                questCompletionFormula = reader.ReadElementContentAsString();
                qtType = (QuestType)reader.ReadElementContentAsInt();
                targetMonster = reader.ReadElementContentAsString();
                targetItem = reader.ReadElementContentAsString();
                targetItemArc = reader.ReadElementContentAsString();
                targetNPCName = reader.ReadElementContentAsString();
                iGoalQuantity = reader.ReadElementContentAsInt();
                iXPAward = reader.ReadElementContentAsInt();
                iCoinAward = reader.ReadElementContentAsInt();

                reader.ReadEndElement();

                base.ReadFromSaveGame( reader, theGame );
            }
        }
    }

    /// <summary>
    /// A live quest built on a template. It adds progress counters, the giver's area, sprite, name
    /// and state, a floor range, generated texts and named monster targets.
    /// </summary>
    public class dmQuest : dmQuestData
    {
        /// <summary>
        /// Progress counter compared with iGoalQuantity for both kill and item quests.
        /// </summary>
        public Int32 iKillsMade;
        public Boolean bReadyToTurnIn;
        public Boolean bQuestCompleted;

        public string areaName;    // name of the area occupied at the time that the quest is generated.
        public string questGiverAreaName;
        public string questName;
        public string questPetition;
        public string questCompletion;
        public dmSprite questGiverSprite;   // sprite representation of the quest giver.
        public string questGiver;
        public QuestGiverState giverState;
        public int iFirstDungeonFloor;
        public int iLastDungeonFloor;
        // we will use the xp award and coin award in the questData baseclass

        // keeping track of named monsters
        public List<QuestNamedMonsterTarget> namedMonstersToCrush;

        /// <summary>
        /// The list starts empty, so loading and completion checks can use it without a null test.
        /// </summary>
        public dmQuest()
        {
            namedMonstersToCrush = new List<QuestNamedMonsterTarget>();
        }

        /// <summary>
        /// Progress is reported through the fields, not the return value: when the goal is met it
        /// sets bReadyToTurnIn and QGS_QuestComplete. Example: a kill quest with iGoalQuantity 5
        /// becomes ready at iKillsMade 5. Nothing here clears these fields.
        /// </summary>
        public Boolean DetermineQuestCompletion()
        {
            Boolean bQuestComplete = false;
            if ( qtType == QuestType.QT_KILL_MONSTER ) 
            {
                if ( iKillsMade >= iGoalQuantity )
                    bQuestComplete = true;
            }

            if ( qtType==QuestType.QT_ITEM )
            {
                if ( iKillsMade >= iGoalQuantity )
                    bQuestComplete = true;
            }

            // Requires every target to be crushed. An empty target list therefore counts as
            // complete.
            if ( qtType == QuestType.QT_KILL_SPECIFIC_MONSTER )
            {
                bQuestComplete = true;
                foreach ( QuestNamedMonsterTarget target in namedMonstersToCrush )
                {
                    if ( target.bCrushed == false )
                        bQuestComplete = false;
                }
            }

            if ( bQuestComplete == true )
            {
                this.bReadyToTurnIn = true;
                this.giverState = QuestGiverState.QGS_QuestComplete;
            }

            return false;
        }

        /// <summary>
        /// Writes the dmQuest element and then the dmQuestData element through the base call.
        /// ReadFromSaveGame expects them in that order.
        /// </summary>
        public override void WriteToSaveGame( XmlWriter writer )
        {
            writer.WriteStartElement( "dmQuest" );
            writer.WriteElementString( "KillsMade", this.iKillsMade.ToString() );
            writer.WriteElementString( "ReadyToTurnIn", this.bReadyToTurnIn.ToString().ToLowerInvariant() );
            writer.WriteElementString( "Completed", this.bQuestCompleted.ToString().ToLowerInvariant() );
            writer.WriteElementString( "AreaName", this.areaName );
            writer.WriteElementString( "GiverAreaName", this.questGiverAreaName );
            writer.WriteElementString( "QuestName", this.questName );
            writer.WriteElementString( "QuestPetition", this.questPetition );
            writer.WriteElementString( "QuestCompletion", this.questCompletion );
            // Only the sprite's name is stored. Loading looks the sprite up again through the
            // renderer.
            writer.WriteElementString( "QuestGiverSprite", this.questGiverSprite.Name );
            writer.WriteElementString( "QuestGiver", this.questGiver );
            writer.WriteElementString( "QuestGiverState", ((int)this.giverState).ToString() );
            writer.WriteElementString( "FirstFloor", this.iFirstDungeonFloor.ToString() );
            writer.WriteElementString( "LastFloor", this.iLastDungeonFloor.ToString() );
            // The count comes before the targets so the reader knows how many target elements to
            // read.
            writer.WriteElementString( "NumNamedMonsters", this.namedMonstersToCrush.Count.ToString() );
            foreach ( QuestNamedMonsterTarget target in namedMonstersToCrush )
            {
                target.WriteToSaveGame( writer );
            }
            writer.WriteEndElement();
            base.WriteToSaveGame( writer );
        }

        /// <summary>
        /// Reads fields in the order WriteToSaveGame wrote them, then passes the following
        /// dmQuestData sibling to the base reader.
        /// </summary>
        public override void ReadFromSaveGame( XmlReader reader, dmGame theGame )
        {
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "dmQuest" )
            {
                reader.ReadStartElement();

                this.iKillsMade = reader.ReadElementContentAsInt();
                this.bReadyToTurnIn = reader.ReadElementContentAsBoolean();
                this.bQuestCompleted = reader.ReadElementContentAsBoolean();

                this.areaName = reader.ReadElementContentAsString();
                this.questGiverAreaName = reader.ReadElementContentAsString();
                this.questName = reader.ReadElementContentAsString();
                this.questPetition = reader.ReadElementContentAsString();
                this.questCompletion = reader.ReadElementContentAsString();
                string strSpriteName = reader.ReadElementContentAsString();
                this.questGiverSprite = theGame.theRenderer.GetSpriteByName( strSpriteName );
                this.questGiver = reader.ReadElementContentAsString();
                // An empty QuestGiver element is turned back into null, so a quest saved with no
                // giver loads with null rather than an empty string.
                if ( this.questGiver == "" )
                {
                    this.questGiver = null;
                }
                this.giverState = (QuestGiverState)reader.ReadElementContentAsInt();
                this.iFirstDungeonFloor = reader.ReadElementContentAsInt();
                this.iLastDungeonFloor = reader.ReadElementContentAsInt();
                // Reads exactly the saved count of targets. Each target reads its own element and
                // is appended to any already in the list.
                Int32 iNumNamedMonsters = reader.ReadElementContentAsInt();
                for ( Int32 i = 0; i < iNumNamedMonsters; i++ )
                {
                    QuestNamedMonsterTarget target = new QuestNamedMonsterTarget();
                    target.ReadFromSaveGame( reader, theGame );
                    namedMonstersToCrush.Add( target );
                }

                reader.ReadEndElement();

                base.ReadFromSaveGame( reader, theGame );
            }
        }
    }
}
