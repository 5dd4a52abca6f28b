/*
 * Defines a pickup that, when collected, restores the current level's stolen map, logs an empty
 * line and removes itself from the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmStolenMapItem : dmItem
    {
        public override bool OnPickedUp(dmCreature pickerUpper)
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.theCurrentLevel.RestoreStolenMap();
            theGame.AddStringToLog("");
            RemoveMeFromGame(theGame);
            return (false);

        }
    }
}
