/*
 * Runs a dialog in which the player spends a pool of proofs to raise four of a hero's base stats,
 * with a yes/no confirm step before anything is written back. FillWithHeroStats copies each stat
 * into a StatChangeValue that holds its starting value, its current value and the price of the
 * next step. Raising or lowering a stat moves proofs between that entry and iProofsRemaining. Draw
 * renders the rows and registers the clickable mouse frames again on every call, and hovering a
 * frame sets iSelectionIdx; HandleInput moves the same selection from action buttons. The hero and
 * the academy progress change only in ConfirmProofOfStremfSpending, and FillWithHeroStats must run
 * before Draw or HandleInput because it creates the entries, the renderer reference and the sword
 * sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace DungeonMans
{
    public class ui_spendProofsOfStremfDialog
    {
        /// <summary>
        /// spendpoints lets stats be changed; confirm shows the yes/no box and hides the row
        /// buttons and the row cursor.
        /// </summary>
        private enum ProofOfStremfDialogState
        {
            spendpoints,
            confirm
        }

        dmGame theGame;
        dmCreature activeCreature;
        wg2DRenderer tr;

        dmSprite swordSprite;

        /// <summary>
        /// One entry per stat, indexed 0 to 3 in the same order as the CharacterStat values cast
        /// from those indices.
        /// </summary>
        StatChangeValue[] statChanges;

        ProofOfStremfDialogState pstate;
        /// <summary>
        /// Shared cursor: in spendpoints it is the stat row (0 to 3), and in confirm it is the
        /// choice, with 0 meaning apply and 1 meaning reject.
        /// </summary>
        int iSelectionIdx;
        /// <summary>
        /// Working copy of the unspent proofs; it is written back to the academy progress only when
        /// the changes are confirmed.
        /// </summary>
        int iProofsRemaining;

        /// <summary>
        /// Tracks one stat while it is being edited; the value can never drop below startingValue,
        /// so only points bought in this dialog can be refunded.
        /// </summary>
        private class StatChangeValue
        {
            public CharacterStat stat;
            public int startingValue;
            public int currentValue;
            public int pointsSpentSoFar;
            /// <summary>
            /// Price of the next single increase, recomputed after every step so it always matches
            /// currentValue.
            /// </summary>
            public int costOfIncrease;

            public string strStatName;

            public StatChangeValue(CharacterStat _stat, int _currentValue)
            {
                this.stat = _stat;
                this.startingValue = _currentValue;
                this.currentValue = _currentValue;
                this.costOfIncrease = DetermineCostOfIncrease(this.currentValue);
                this.pointsSpentSoFar = 0;

                this.strStatName = dmUtilities.GetStatName(stat);
            }

            /// <summary>
            /// The button is enabled only when the whole price of the next step is available; no
            /// partial spending is allowed.
            /// </summary>
            public bool CanAffordIncrease(int iProofsRemaining)
            {
                return iProofsRemaining >= costOfIncrease;
            }

            public bool CanDecrease() { return this.currentValue > this.startingValue; }

            public bool HasBeenAltered()
            {
                if (this.startingValue == currentValue) { return false; }
                return true;
            }

            /// <summary>
            /// The price rises by one for every 4 points from 16 upward: values below 16 cost 1, 16
            /// to 19 cost 2, and 20 to 23 cost 3. For example, with 17 the first pass fails 17 &lt;
            /// 16 and the count becomes 2, then 17 &lt; 20 returns 2.
            /// </summary>
            private int DetermineCostOfIncrease(int iValue)
            {
                int iScoreCountForCost = 1;
                for (int ibump = 16; ibump < 500; ibump += 4)
                {
                    if (iValue < ibump)
                    {
                        return iScoreCountForCost;
                    }
                    iScoreCountForCost++;
                }
                // Reached only for values of 496 or more, after all 121 passes have failed, and it
                // returns 122.
                return iScoreCountForCost++;
            }

            /// <summary>
            /// Charges the price quoted for the old value, then quotes again for the new one; going
            /// from 19 to 20 costs 2, and the next price becomes 3.
            /// </summary>
            public int IncreaseStatOneStep()
            {
                this.currentValue++;

                int costPaid = this.costOfIncrease;

                this.costOfIncrease = DetermineCostOfIncrease(this.currentValue);

                this.pointsSpentSoFar += costPaid;
                return costPaid;
            }

            public int DecreaseStatOneStep()
            {
                if (CanDecrease() == false)
                {
                    return 0;
                }

                // The refund is the price of stepping up from currentValue - 1, which is exactly
                // what was charged for the last step. From 20 it is DetermineCostOfIncrease(19) =
                // 2, so raising and then lowering a stat leaves the pool unchanged.
                int refundAmount = DetermineCostOfIncrease(this.currentValue - 1);

                this.currentValue--;

                this.costOfIncrease = DetermineCostOfIncrease(this.currentValue);

                this.pointsSpentSoFar -= refundAmount;
                return refundAmount;
            }
        }



        /// <summary>
        /// Only the game reference is taken here; the dialog cannot be drawn until
        /// FillWithHeroStats has run.
        /// </summary>
        public ui_spendProofsOfStremfDialog()
        {
            theGame = dmUtilities.theGame;
        }

        /// <summary>
        /// Starts a fresh editing session from the hero's current base stats, discarding any
        /// earlier unconfirmed changes.
        /// </summary>
        public void FillWithHeroStats(dmCreature hero)
        {
            this.statChanges = new StatChangeValue[4];
            for (int i = 0; i < 4; ++i)
            {
                this.statChanges[i] = new StatChangeValue((CharacterStat)i, hero.GetBaseStat((CharacterStat)i));
            }

            //get unspent points
            this.iProofsRemaining = dmGazetteer.academyProgress.iUnspentProofsOfStremf;

            this.pstate = ProofOfStremfDialogState.spendpoints;
            this.tr = theGame.theRenderer;
            this.swordSprite = tr.GetSpriteByName("ui_sword");
            this.activeCreature = hero;
        }

        public void Draw()
        {
            // One full sine cycle per second, giving the sword cursor a bob of up to 8 pixels
            // either way.
            float offset = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            dmInput theInput = theGame.theInput;
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;
            tr = theGame.theRenderer;

            tr.BeginSpriteBatch();

            tr.bForceDropShadows = true;

            tr.DrawParchmentBox(440, 100, 16, 4);
            tr.DrawParchmentBox(440, 228, 16, 10);


            // Frames are added again on every Draw, and the RemoveIfFalse and RemoveIfTrue
            // callbacks take them away once the game leaves proof mode or enters confirm mode.
            ui_mouseFrame basebase = theUIFrames.AddFrame(440, 100, 512, 448, 0, "proofs_dialog_base");
            basebase.RemoveIfFalse = dmUICallbacks.GameInProofDialogMode;


            dmSprite npc_academy_drill_sgt_sprite = tr.GetSpriteByName("npc_academy_drill_sgt");
            dmSprite statSprite = tr.GetSpriteByName("proof_of_stremf_sprite");

            tr.SetActiveFont(tr.fontNyala24);
            tr.DrawSpriteToScreenCoordinates(npc_academy_drill_sgt_sprite, iNewStartX: 456, iNewStartY: 76, iScaleWidth: npc_academy_drill_sgt_sprite.Width, iScaleHeight: npc_academy_drill_sgt_sprite.Height, DoMirror: false);

            tr.DrawString("", new Vector2(540, 116), Color.White);
            tr.DrawString("", new Vector2(540, 140), Color.White);
            tr.DrawString("", new Vector2(540, 166), Color.White);

            tr.SetActiveFont(tr.fontNyala30);
            tr.DrawSpriteToScreenCoordinates(statSprite, 800, 116, 64, 64, false);
            tr.DrawString(" X " + iProofsRemaining.ToString(), new Vector2(860, 116 + 20), EvlatroColor.Yellow);


            // Rows start at y = 272 and are 50 pixels apart. The columns are the name at 540,
            // minus at 660, value at 690, plus at 720 and the next price at 820.
            Vector2 statPos = new Vector2(540, 272);

            Color col = Color.White;
            tr.DrawLine(456, 260, 934, 260, 2, Color.White);


            tr.DrawString("ؠ ߯ ", new Vector2(statPos.X + (120 * 2) + 20, statPos.Y - 44), EvlatroColor.Yellow);

            for (int i = 0; i < 4; ++i)
            {
                Vector2 original = statPos;
                int ix = (int)statPos.X;

                col = Color.White;
                tr.DrawString(statChanges[i].strStatName, statPos, col);

                // Minus is greyed out when the value is back at its starting point.
                col = statChanges[i].CanDecrease() ? Color.White : Color.DarkGray;
                statPos.X += 120;
                tr.DrawString("-", statPos, col);
                if (pstate == ProofOfStremfDialogState.spendpoints)
                {
                    // The frame spans 32 pixels on each side of the minus sign. Its var1 carries
                    // the row index as text for the click callback.
                    ui_mouseFrame sub = theUIFrames.AddFrame((int)statPos.X - 32, (int)statPos.Y - 0, 64, 32, 1, "proofs_subtract_point_" + i.ToString());
                    sub.var1 = i.ToString();
                    sub.funcOnClick = dmUICallbacks.DecreaseStatViaProofOfStremf;
                    sub.RemoveIfFalse = dmUICallbacks.GameInProofDialogMode;
                    sub.RemoveIfTrue = dmUICallbacks.ProofDialogInConfirmMode;
                    // Hovering a button moves the keyboard cursor to that row, so mouse and action
                    // input act on the same stat.
                    if (theInput.IsActiveFrame(sub))
                    {
                        this.iSelectionIdx = i;
                    }
                }

                statPos.X += 30;
                // Cyan marks a stat that differs from its starting value.
                col = statChanges[i].HasBeenAltered() ? EvlatroColor.Cyan : Color.White;
                tr.DrawString(statChanges[i].currentValue.ToString(), statPos, col);

                statPos.X += 30;
                // Plus is greyed out when the remaining proofs cannot cover the next price.
                col = statChanges[i].CanAffordIncrease(iProofsRemaining) ? Color.White : Color.DarkGray;
                tr.DrawString("+", statPos, col);
                if (pstate == ProofOfStremfDialogState.spendpoints)
                {
                    ui_mouseFrame add = theUIFrames.AddFrame((int)statPos.X - 0, (int)statPos.Y - 0, 64, 32, 1, "proofs_add_point_" + i.ToString());
                    add.var1 = i.ToString();
                    add.funcOnClick = dmUICallbacks.IncreaseStatViaProofOfStremf;
                    add.RemoveIfFalse = dmUICallbacks.GameInProofDialogMode;
                    add.RemoveIfTrue = dmUICallbacks.ProofDialogInConfirmMode;
                    if (theInput.IsActiveFrame(add))
                    {
                        this.iSelectionIdx = i;
                    }
                }


                statPos.X += 100;
                col = EvlatroColor.Yellow;
                tr.DrawString(statChanges[i].costOfIncrease.ToString(), statPos, col);

                // Returns the column to its start before moving down to the next row.
                statPos.X = ix;
                statPos.Y += 50;

                // The sword cursor sits 80 pixels left of the selected row's name and is hidden
                // while the confirm box is up.
                if (i == iSelectionIdx && pstate != ProofOfStremfDialogState.confirm)
                {
                    tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(original.X - 80 + 8 * offset), (int)original.Y, 64, 20);
                }
            }



            // Drawn last so it lies on top of the rows inside the same sprite batch.
            if (pstate == ProofOfStremfDialogState.confirm)
            {
                DrawConfirmDialog(tr);
            }

            tr.SetActiveFont(tr.fontNyala18);
            tr.EndSpriteBatch();
        }

        void DrawConfirmDialog(wg2DRenderer tr)
        {
            dmInput theInput = theGame.theInput;
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;
            float offset = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            tr.currentLineDrawColor = Color.White;
            // Dims everything already drawn so the confirm box stands out.
            tr.DimScreen();

            Vector2 confirmPos = new Vector2(380, 256);
            tr.DrawParchmentBox((int)confirmPos.X, (int)confirmPos.Y, 20, 4);
            ui_mouseFrame confirmFrame = theUIFrames.AddFrame((int)confirmPos.X, (int)confirmPos.Y, 640, 128, 2, "proofdialog_confirmbox");
            confirmFrame.RemoveIfFalse = dmUICallbacks.ProofDialogInConfirmMode;

            confirmPos.Y += 16;
            confirmPos.X += 20;
            tr.DrawWordWrappedString("", confirmPos, 1920 / 2);

            tr.SetActiveFont(tr.fontNyala30);


            confirmPos.X += 100;
            confirmPos.Y += 60;

            // The sword marks the choice only while the mouse is hidden, since with a visible
            // mouse the hovered frame shows the choice instead.
            if (iSelectionIdx == 0 && theInput.bHideMouse)
            {
                tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(confirmPos.X - 80 + (int)(8 * offset)), (int)confirmPos.Y, 64, 20);
            }

            tr.DrawString("Ծ ੯ ", confirmPos, Color.White);

            // Clicking here applies the changes, which matches choice 0 of the keyboard path.
            ui_mouseFrame yesspend = theUIFrames.AddFrame((int)confirmPos.X - 16, (int)confirmPos.Y, 64, 32, 3, "proofdialog_confirmchanges");
            yesspend.RemoveIfFalse = dmUICallbacks.ProofDialogInConfirmMode;
            yesspend.funcOnClick = dmUICallbacks.ProofDialog_SaveChanges;

            confirmPos.X += 300;


            // The reject cursor is mirrored and placed to the right of its label, 300 pixels past
            // the apply option.
            if (iSelectionIdx == 1 && theInput.bHideMouse)
            {
                tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(confirmPos.X + 110 + (int)(8 * offset)), (int)confirmPos.Y, 64, 20, true);
            }
            ui_mouseFrame noturd = theUIFrames.AddFrame((int)confirmPos.X - 16, (int)confirmPos.Y, 64, 32, 3, "proofdialog_rejectchanges");
            noturd.RemoveIfFalse = dmUICallbacks.ProofDialogInConfirmMode;
            noturd.funcOnClick = dmUICallbacks.ProofDialog_RejectChanges;

            tr.DrawString("ढ़ ˻ ć", confirmPos, Color.White);
        }


        /// <summary>
        /// Writes all four current values into the hero, stores the leftover proofs and leaves
        /// proof mode. pstate is left as it was, which InConfirmMode allows for.
        /// </summary>
        public void ConfirmProofOfStremfSpending()
        {
            // Walks the stats from STAT_Stremf up to index 3, using the same index mapping as
            // FillWithHeroStats.
            for (CharacterStat stat = CharacterStat.STAT_Stremf; (int)stat < 4; ++stat)
            {
                activeCreature.AssignBaseStat(stat, statChanges[(int)stat].currentValue);
            }

            dmGazetteer.academyProgress.iUnspentProofsOfStremf = this.iProofsRemaining;
            dmAudio.PlayFX("ui_confirm");
            theGame.bSpendProofsMode = false;
        }

        /// <summary>
        /// Acts on the row at iSelectionIdx and takes the paid price from the pool. It returns
        /// false and changes nothing when the pool cannot cover the price.
        /// </summary>
        public bool TryIncrease(int statIndex)
        {
            if (statChanges[iSelectionIdx].CanAffordIncrease(iProofsRemaining))
            {
                iProofsRemaining -= statChanges[iSelectionIdx].IncreaseStatOneStep();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refunds one step on the row at iSelectionIdx and returns false when that stat is already
        /// at its starting value.
        /// </summary>
        public bool TryDecrease(int statIndex)
        {
            if (statChanges[iSelectionIdx].CanDecrease())
            {
                iProofsRemaining += statChanges[iSelectionIdx].DecreaseStatOneStep();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The else-if chain handles at most one action per call, so pressing Up and Right together
        /// only moves the cursor.
        /// </summary>
        public void HandleInput()
        {
            List<ActionButton> executedActions = theGame.theInput.ExecutedActions;

            if (pstate == ProofOfStremfDialogState.spendpoints)
            {
                if (executedActions.Contains(ActionButton.Up))
                {
                    this.iSelectionIdx--;
                }
                else if (executedActions.Contains(ActionButton.Down))
                {
                    this.iSelectionIdx++;
                }
                else if (executedActions.Contains(ActionButton.Right))
                {
                    // When the pool falls short, a refusal sound plays and nothing changes.
                    if (statChanges[iSelectionIdx].CanAffordIncrease(iProofsRemaining))
                    {
                        iProofsRemaining -= statChanges[iSelectionIdx].IncreaseStatOneStep();
                        dmAudio.PlayUIFX("ui_click_01");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_back_02");
                    }

                }
                else if (executedActions.Contains(ActionButton.Left))
                {
                    if (statChanges[iSelectionIdx].CanDecrease())
                    {
                        iProofsRemaining += statChanges[iSelectionIdx].DecreaseStatOneStep();
                        dmAudio.PlayUIFX("ui_click_02");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                }
                else if (executedActions.Contains(ActionButton.Close) || executedActions.Contains(ActionButton.Enter))
                {
                    // Entering confirm puts the cursor on the reject option, so a second Enter
                    // returns to editing instead of applying.
                    this.iSelectionIdx = 1;
                    pstate = ProofOfStremfDialogState.confirm;
                }
                
                // Clamps the row cursor to 0 to 3 after Up or Down, so moving past the top or the
                // bottom stays on the end row.
                if (iSelectionIdx < 0)
                {
                    iSelectionIdx = 0;
                }
                else if (iSelectionIdx >= 4)
                {
                    iSelectionIdx = 3;
                }
            }

            else if (pstate == ProofOfStremfDialogState.confirm)
            {
                // Left picks apply (0) and Right picks reject (1), and Close goes back to editing
                // without applying.
                if (executedActions.Contains(ActionButton.Left))
                {
                    this.iSelectionIdx = 0;
                }
                else if (executedActions.Contains(ActionButton.Right))
                {
                    this.iSelectionIdx = 1;
                }
                else if (executedActions.Contains(ActionButton.Close))
                {
                    pstate = ProofOfStremfDialogState.spendpoints;
                }
                else if (executedActions.Contains(ActionButton.Enter))
                {
                    // Only choice 0 applies the changes; any other value returns to editing with
                    // all edits kept.
                    if (this.iSelectionIdx == 0)
                    {
                        ConfirmProofOfStremfSpending();
                    }
                    else
                    {
                        pstate = ProofOfStremfDialogState.spendpoints;
                    }
                }
            }
        }

        /// <summary>
        /// Edits and the proof pool are kept, so the player can keep adjusting after backing out of
        /// the confirm box.
        /// </summary>
        public void GoBackToSpendingPoints() { pstate = ProofOfStremfDialogState.spendpoints; }
        public bool InConfirmMode()
        {
            // Reports false once proof mode is off, because pstate can still be confirm after the
            // changes have been applied.
            if (theGame.bSpendProofsMode == false) { return false; }
            return pstate == ProofOfStremfDialogState.confirm;
        }
    }

}
