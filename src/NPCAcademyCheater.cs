/*
 * A townsperson the hero never swaps places with. When the hero walks into it, the game switches
 * to armory mode at the main menu, and the usual encroach handling still runs afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class NPCAcademyCheater : dmTownsmans
    {
        public NPCAcademyCheater()
        {
            this.bDontSwapWithHero = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                theGame.bArmoryMode = true;
                dmArmory.menuState = dmArmory.ArmoryMenuState.main;
            }
            return base.EncroachedBy(encroacher, theGame);
        }

    }
}
