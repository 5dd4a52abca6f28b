/*
 * Acts as a town NPC that stands in for an earlier player character, taking its sprite and name
 * from a saved record. Over time it bobs its draw offset, and it turns right when the hero is to
 * its right. When the hero walks into it, it either says goodbye and vanishes after a boss
 * victory, or offers to restore the record's best mastery. Saving writes the victory flag, the
 * record name and the sprite name in that order, and loading must read them back in the same
 * order. The dialog last spawned is tracked in strCurrentConversation, which ProcessDialogResponse
 * reads when the player answers.
 */
using System;
using System.Xml;

namespace DungeonMans
{
    public class NPCAcademyGhostTeacher : dmTownsmans
    {
        #region Attributes
        /// <summary>
        /// Tag of the dialog currently shown; ProcessDialogResponse compares it with literal
        /// strings, so the values the helpers assign must match those literals exactly.
        /// </summary>
        private string strCurrentConversation;
        /// <summary>
        /// When set, the hero bumping into this NPC brings up the farewell dialog, and answering it
        /// removes the NPC from the game.
        /// </summary>
        public bool bInDungeonAfterBossVictory;
        public RecordOfPlayerCharacter myRecord;
        #endregion

        #region Methodology
        public NPCAcademyGhostTeacher()
        {
            bDontSwapWithHero = true;
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("NPCAcademyGhostTeacher");
            // Lowercased because ReadElementContentAsBoolean accepts XML Schema booleans
            // ("true"/"false"), while bool.ToString yields "True".
            writer.WriteElementString("bInDungeonAfterBossVictory", this.bInDungeonAfterBossVictory.ToString().ToLowerInvariant());
            // myRecord must already be set, by BuildFromPlayerCharacterRecord or by loading, since
            // its fields are dereferenced here.
            writer.WriteElementString("recordName", this.myRecord.strName.ToString());
            writer.WriteElementString("spriteName", this.myRecord.strHeroSprite.ToString());
            writer.WriteEndElement();

            // This element comes before the base data, matching ReadFromSaveGame, which consumes
            // it before calling the base reader.
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "NPCAcademyGhostTeacher")
            {
                // Moves past the start tag onto the first child; the three children are then read
                // strictly in write order.
                reader.Read();
                this.bInDungeonAfterBossVictory = reader.ReadElementContentAsBoolean();
                // After loading, Name is the bare record name, not the prefixed form
                // BuildFromPlayerCharacterRecord assigns; that name is then used to look the
                // record back up.
                this.Name = reader.ReadElementContentAsString(); // forcibly reset name, overrides archetype.
                this.myRecord = dmGazetteer.GetRecordOfPlayerCharacter(this.Name);
                string strSpriteName = reader.ReadElementContentAsString();
                this.sprite = theGame.theRenderer.GetSpriteByName(strSpriteName);
                // The same 320 shift applied in BuildFromPlayerCharacterRecord, so loaded and
                // freshly built NPCs end up with the same sprite xLoc.
                this.sprite.xLoc += 320;
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }
        public override void Update(dmGame theGame)
        {
            // The sine completes one cycle every four seconds and the offset swings between -28
            // and -16; for example, at one second sin(π/2)=1 gives -22+6=-16.
            this.iVerticalOffsetFromBottomOfSprite = -22 + ((int)(6f * Math.Sin(theGame.dTotalGameSeconds * 6.28f * 0.25f)));
            if (theGame.dungeonMans != null)
            {
                double dHeroY = theGame.dungeonMans.GetWorldPosition().X;
                // Compares the hero's horizontal position with this NPC's, despite the variable's
                // name.
                if (dHeroY > this.Location.X)
                {
                    this.bFacingRight = true;
                }
            }
            base.Update(theGame);
        }
        /// <summary>
        /// Keeps the record for mastery lookups and saving, uses its hero sprite shifted by 320,
        /// and names the NPC with a fixed prefix plus the record's name.
        /// </summary>
        public void BuildFromPlayerCharacterRecord(RecordOfPlayerCharacter r)
        {
            dmGame game = dmUtilities.theGame;
            this.sprite = game.theRenderer.GetSpriteByName(r.strHeroSprite);
            this.sprite.xLoc += 320;
            this.myRecord = r;
            this.Name = "ԑ Ӡ " + r.strName;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Any actor other than the hero gets the base behavior.
            if (encroacher != ((dmGame)theGame).dungeonMans)
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            dmHero playerEncroacher = (dmHero)encroacher;

            // The victory check and the academy check are independent of each other.
            if (bInDungeonAfterBossVictory)
            {
                ThankHeroAndLeave();
            }

            if (playerEncroacher.bNeverLeftAcademy)
            {
                OfferHeroTraining(theGame);
            }
            return false;
        }

        void SendHeroToAdventure(dmGame theGame)
        {
            strCurrentConversation = "You're ready to go on another adventure. Good Luck.";
        }

        void OfferHeroTraining(dmGame theGame)
        {
            strCurrentConversation = "I remember something you might not.";
            // The record's best mastery is looked up as an archetype so its display name can be
            // shown after the ^3 marker.
            dmMastery em = (dmMastery)theGame.GetGameSystemDataArchetype(myRecord.strBestMasteryArc);
            string strDialog = "I think you've forgotten your history. " + theGame.dungeonMans.Name + "";
            strDialog += "^3" + em.strMasteryName + "";
            dmDialogBox dlg = new dmDialogBox();
            dlg.dialogInstigator = this;
            dlg.strDialogText = strDialog;
            dlg.iNumResponses = 2;
            dlg.dialogResponses[0] = "Yes, you're right. Train me.";
            dlg.dialogResponses[1] = "No, whatever you've remembered, I've forgotten on purpose!";
            // The player's choice comes back through ProcessDialogResponse: index 0 accepts
            // training and index 1 refuses; the tag set above routes it.
            theGame.SpawnDialog(dlg);
        }

        void ThankHeroAndLeave()
        {
            dmGame game = dmUtilities.theGame;
            dmDialogBox dlg = new dmDialogBox();
            dlg.dialogInstigator = this;
            dlg.strDialogText = "You've earned that title, indeed. You'll find another place for me to return to faster travel when you can find it.";
            dlg.iNumResponses = 1;
            dlg.dialogResponses[0] = "Goodbye.";
            game.SpawnDialog(dlg);
            strCurrentConversation = "thanksbye";
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            if (strCurrentConversation == "thanksbye")
            {
                // A poof emitter is placed at this NPC's location before it is removed, and the
                // return skips the training branch.
                dmEmitter puff = theGame.SpawnEmitterFromArchetype("summoning_poof");
                puff.Location = this.Location;
                this.RemoveMeFromGame(theGame);
                return;
            }
            if (strCurrentConversation == "I remember something you might not.")
            {
                // Only acceptance acts; response 1 does nothing here and leaves the tag unchanged.
                if (iResponseNum == 0) // "Yes, you're right. Train me."
                {
                    dmMastery masteryArchetype = (dmMastery)theGame.GetGameSystemDataArchetype(myRecord.strBestMasteryArc);
                    bool bRepeat = true;
                    // Adds points one at a time, fetching the hero's mastery again on every pass,
                    // until AddPointToMastery returns false.
                    while (bRepeat)
                    {
                        dmMastery newMastery = theGame.dungeonMans.GetMasteryOrUseDefault(masteryArchetype);
                        bRepeat = theGame.dungeonMans.AddPointToMastery(newMastery, true);
                    }

                    dmDialogBox dlg = new dmDialogBox();
                    dlg.dialogInstigator = this;
                    dlg.strDialogText = "It all comes back to you in an instant, with nary a spell missed. Whatever forced you to forget is no longer a concern.";
                    dlg.iNumResponses = 1;
                    dlg.dialogResponses[0] = "Well how 'bout that...";

                    theGame.SpawnDialog(dlg);
                    // Clears the tag so the answer to this confirmation matches neither branch and
                    // does nothing.
                    strCurrentConversation = "";
                }
            }
        }
        #endregion
    }
}
