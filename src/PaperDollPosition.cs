using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// One slot of the equipment paper doll: where it is drawn, which item types it takes, and which
    /// slot the cursor moves to in each direction (null: no slot that way).
    /// </summary>
    public class PaperDollPosition
    {
        public ESlot positionName;
        public Vector2 vOffset;
        public Vector2 vDrawSize = new Vector2(64, 64);
        public List<Type> itemType = new List<Type>();
        public List<Type> disallowedItemType = new List<Type>();
        public bool bOnLeftGiveFocusToInventory;

        public PaperDollPosition moveUpLeft;
        public PaperDollPosition moveUp;
        public PaperDollPosition moveUpRight;
        public PaperDollPosition moveRight;
        public PaperDollPosition moveDownRight;
        public PaperDollPosition moveDown;
        public PaperDollPosition moveDownLeft;
        public PaperDollPosition moveLeft;
    }
}
