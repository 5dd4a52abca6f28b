/*
 * An NPC that the hero can't swap places with; when the hero moves into it, it switches the game
 * into armory mode and opens the armory menu at its main screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Forms;


namespace DungeonMans
{
    public class NPCAcademyArmorer : dmTownsmans
    {
        public NPCAcademyArmorer()
        {
            this.bDontSwapWithHero = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            bool bDosomething = false;
            if (encroacher is dmHero)
            {
                theGame.bArmoryMode = true;
                dmArmory.menuState = dmArmory.ArmoryMenuState.main;
            }

            // Returns false even after the hero has opened the armory.
            return bDosomething;
        }
    }
}
