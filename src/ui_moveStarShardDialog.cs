/*
 * Runs the dialog in which the hero moves star shards between the inventory and an orb. AssignOrb
 * reads the current counts into working copies, and HandleInput moves shards one at a time between
 * those copies before asking for confirmation. Only CommitShardExchange writes the final counts to
 * the hero and the orb. Draw shows both counts with arrows that bounce after each move, plus the
 * confirmation box in that state. AssignOrb must run before Draw or HandleInput, which use the orb
 * and sprites it sets.
 */
namespace DungeonMans
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    public class ui_moveStarShardDialog
    {
        enum StarShardDialogState
        {
            moveshards,
            confirm,
        };

        private dmGame theGame;
        private dmStarshardOrb activeOrb;
        private wg2DRenderer tr;
        private dmSprite starShardSprite;

        private dmSprite swordSprite;

        /// <summary>
        /// moveshards while counts are being adjusted and confirm while the yes/no box is up; it
        /// starts as moveshards.
        /// </summary>
        private StarShardDialogState pstate;

        public int iShardsBeingHeld;
        public int iMaxShards;

        /// <summary>
        /// Pixel offsets for the arrows, set to 16 on a move and lowered by one on each Draw.
        /// </summary>
        private int iLeftBounce;
        private int iRightBounce;

        /// <summary>
        /// 0 selects the first confirm option, which commits; 1 selects the second, which returns
        /// to moving.
        /// </summary>
        private int iSelectionIdx;

        private int iStartingShardsInHeroInventory;
        /// <summary>
        /// Working copies: the hero and the orb keep their real counts until CommitShardExchange.
        /// </summary>
        private int iShardsInHeroInventory;
        private int iShardsInOrb;
        private int iStartingShardsInOrb;

        public ui_moveStarShardDialog()
        {
            this.theGame = dmUtilities.theGame;
        }

        public void AssignOrb(dmActor orb)
        {
            this.activeOrb = (dmStarshardOrb)orb;
            this.swordSprite = theGame.theRenderer.GetSpriteByName("ui_sword");

            this.starShardSprite = this.theGame.theRenderer.GetSpriteByName("academy_item_star_shard_sprite");

            dmHero hero = this.theGame.dungeonMans;
            this.iShardsInHeroInventory = hero.GetItemQuantity("academyitem_star_shard");
            this.iStartingShardsInHeroInventory = this.iShardsInHeroInventory;

            this.iShardsInOrb = this.activeOrb.GetContainedShards();
            this.iStartingShardsInOrb = this.iShardsInOrb;
        }

        private bool MoveShardFromHeroToOrb()
        {
            // Refuses when the hero has no shards left. A maximum of 0 or less means the orb has
            // no cap; otherwise a full orb refuses, for example a maximum of 5 with 5 already
            // held.
            if (this.iShardsInHeroInventory == 0)
            {
                return (false);
            }

            if (this.activeOrb.GetMaxShards() > 0)
            {
                if (this.iShardsInOrb >= this.activeOrb.GetMaxShards())
                {
                    return (false);
                }
            }

            this.iShardsInHeroInventory = this.iShardsInHeroInventory - 1;
            this.iShardsInOrb = this.iShardsInOrb + 1;

            return (true);
        }

        private bool MoveShardFromOrbToHero()
        {
            // Taking shards out has no cap on the hero side.
            if (this.iShardsInOrb == 0)
            {
                return (false);
            }

            this.iShardsInHeroInventory = this.iShardsInHeroInventory + 1;
            this.iShardsInOrb = this.iShardsInOrb - 1;

            return (true);
        }

        public void Draw()
        {
            float fTimeSwing = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            this.tr = this.theGame.theRenderer;

            this.tr.BeginSpriteBatch();
            this.tr.bForceDropShadows = true;
            this.tr.DrawParchmentBox(440, 164, 16, 7);

            dmSprite heroSprite = theGame.dungeonMans.sprite;
            dmSprite orbSprite = tr.GetSpriteByName("floating_star_orb");

            this.tr.SetActiveFont(this.tr.fontNyala24);
            this.tr.DrawSpriteToScreenCoordinates(heroSprite, 456, 172, 64, 64, true);
            this.tr.DrawSpriteToScreenCoordinates(orbSprite, 856, 172, 64, 64, true);

            this.tr.DrawString("&t female 2", new Vector2(564, 180), Color.White);

            // The cap line is shown only when the orb has a positive maximum.
            if (this.activeOrb.GetMaxShards() > 0)
            {
                this.tr.DrawString("Max " + this.activeOrb.GetMaxShards() + " total.", new Vector2(564, 210), Color.White);
            }

            this.tr.SetActiveFont(this.tr.fontNyala48);

            this.tr.DrawSpriteToScreenCoordinates(this.starShardSprite, 664, 280, 64, 64, false);

            Color l_useColor = Color.White;

            this.tr.DrawLine(440, 256 - 1, 950, 256 - 1, 2, l_useColor);

            tr.DrawString(iShardsInHeroInventory.ToString(), new Vector2(476, 290), Color.White);
            tr.DrawString("<-", new Vector2(576, 290 + iLeftBounce), Color.White);
            tr.DrawString("->", new Vector2(776, 290 + iRightBounce), Color.White);
            // Each Draw call lowers the bounce by one pixel, so after a move the arrow settles
            // back over 16 frames.
            if (iLeftBounce > 0)
            {
                iLeftBounce--;
            }
            if (iRightBounce > 0)
            {
                iRightBounce--;
            }

            tr.DrawString(iShardsInOrb.ToString(), new Vector2(876, 290), Color.White);

            // The confirm box is drawn inside the same sprite batch after the counts, so it sits
            // on top of them.
            if (this.pstate == StarShardDialogState.confirm)
            {
                this.DrawConfirmDialog(this.tr);
            }

            this.tr.SetActiveFont(this.tr.fontNyala18);

            this.tr.EndSpriteBatch();
        }

        private void DrawConfirmDialog(wg2DRenderer tr)
        {
            // Swings the selection sword up to 8 pixels each way, once per second.
            float fTimeSwing = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            tr.currentLineDrawColor = Color.White;

            tr.DimScreen();

            Vector2 v = new Vector2(444, 256);
            tr.DrawParchmentBox((int)v.X, (int)v.Y, 20, 4);

            v.Y += 16;
            v.X += 20;

            tr.SetActiveFont(tr.fontNyala30);
            tr.DrawWordWrappedString("&nSre &nou tou want to move that many &tStar Shards&n?", v, 960);

            tr.SetActiveFont(tr.fontNyala30);

            v.X += 100;
            v.Y += 60;
            if (this.iSelectionIdx == 0)
            {
                tr.DrawSpriteToScreenCoordinates(this.swordSprite, (int)(v.X - 80 + (int)(8 * fTimeSwing)), (int)v.Y, 64, 20, false);
            }

            tr.DrawString("&n&8buttonA&n Es", v, Color.White);

            v.X += 300;
            if (this.iSelectionIdx == 1)
            {
                tr.DrawSpriteToScreenCoordinates(this.swordSprite, (int)(v.X + 110 + (int)(8 * fTimeSwing)), (int)v.Y, 64, 20, true);
            }

            tr.DrawString("&n&8buttonB&n Nu", v, Color.White);
        }

        public void CommitShardExchange()
        {
            // Writes the working counts to the hero and the orb, then returns to move mode and
            // clears the game's bSpendProofsMode flag.
            this.theGame.dungeonMans.SetItemQuantity("academyitem_star_shard", this.iShardsInHeroInventory);
            this.activeOrb.CommitNewShardValue(this.iShardsInOrb);

            dmAudio.PlayFX("ui_confirm");

            this.pstate = StarShardDialogState.moveshards;
            theGame.bSpendProofsMode = false;
        }

        public void HandleInput()
        {
            List<ActionButton> actions = theGame.theInput.ExecutedActions;
            if (this.pstate == StarShardDialogState.moveshards)
            {
                // Right moves one shard into the orb and Left moves one back. Each plays a bounce
                // on success and a refusal sound on failure.
                if (actions.Contains(ActionButton.Right) == true)
                {
                    if (this.MoveShardFromHeroToOrb() == true)
                    {
                        dmAudio.PlayUIFX("ui_increase_02");
                        iRightBounce = 16;
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                }
                else if (actions.Contains(ActionButton.Left) == true)
                {
                    if (this.MoveShardFromOrbToHero() == true)
                    {
                        dmAudio.PlayUIFX("ui_decrease_02");
                        iLeftBounce = 16;
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                }
                else if (actions.Contains(ActionButton.Close) || actions.Contains(ActionButton.Enter))
                {
                    // Close or Enter opens the confirmation with the second option preselected, so
                    // an immediate Enter does not commit.
                    this.iSelectionIdx = 1;
                    this.pstate = StarShardDialogState.confirm;
                }


                // Keeps the selection within 0 to 3.
                if (this.iSelectionIdx < 0)
                {
                    this.iSelectionIdx = 0;
                    return;
                }
                else if (this.iSelectionIdx >= 4)
                {
                    this.iSelectionIdx = 3;
                    return;
                }
            }
            else if (this.pstate == StarShardDialogState.confirm)
            {
                // In the confirm box, Left and Right pick the options, and Close returns to moving
                // with the working counts kept.
                if (actions.Contains(ActionButton.Left) == true)
                {
                    this.iSelectionIdx = 0;
                    return;
                }
                else if (actions.Contains(ActionButton.Right) == true)
                {
                    this.iSelectionIdx = 1;
                    return;
                }
                else if (actions.Contains(ActionButton.Close) == true)
                {
                    this.pstate = StarShardDialogState.moveshards;
                    return;
                }
                else if (actions.Contains(ActionButton.Enter) == true)
                {
                    // The first option leaves move-shards mode and commits; the second returns to
                    // moving without committing anything.
                    if (this.iSelectionIdx == 0)
                    {
                        theGame.bMoveShardsMode = false;
                        this.CommitShardExchange();
                        return;
                    }
                    else
                    {
                        this.pstate = StarShardDialogState.moveshards;
                    }
                }
            }
        }
    }
}
