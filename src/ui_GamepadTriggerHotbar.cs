/*
 * Holds four gamepad hotbar slots, each a drag-and-drop frame that starts with the empty-slot
 * icon. They are not part of dmUIMouseFrameManager's pools, so its hit test never reaches them.
 * Draw lays the slots out in a diamond around a given centre and renders either a power icon or
 * the slot's sprite. AssignSkillToButton stores a skill and decides which of the two is shown, and
 * ActivateButton fires a slot's click by index. PostLoadCleanup and Clear do for these slots what
 * the manager does for its main hotbar.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Forms;

namespace DungeonMans
{
    public class ui_GamepadTriggerHotbar
    {
        ui_mouseFrame_DragAndDrop[] hotBarButtons;

        public bool bShouldDraw;

        public string hotbarName;

        public ui_GamepadTriggerHotbar(string name)
        {
            hotBarButtons = new ui_mouseFrame_DragAndDrop[4];
            for (int i = 0; i < 4; i++)
            {
                hotBarButtons[i] = new ui_mouseFrame_DragAndDrop();
                hotBarButtons[i].strDefaultIcon = "hotbar_empty";
                // IDs take the form name + "_0" + index, for example leftTriggerHotbar_00 to
                // leftTriggerHotbar_03.
                hotBarButtons[i].strFrameID = name + "_0" + i;

            }

            hotbarName = name;
        }

        /// <summary>
        /// Restores the icon of each item-holding slot from the item archetype of its held ID; an
        /// ID that no longer resolves leaves the icon as it is.
        /// </summary>
        public void PostLoadCleanup()
        {
            for (int i = 0; i < 4; i++)
            {
                if (hotBarButtons[i] != null)
                {
                    if (hotBarButtons[i].bHotbarButtonContainsItem)
                    {
                        dmItem myItem = dmUtilities.theGame.GetItemArchetype(hotBarButtons[i].strHeldArchetypeOrID);
                        if (myItem != null)
                        {
                            hotBarButtons[i].icon = myItem.sprite;
                        }
                    }
                }
            }
        }

        public void Clear()
        {
            for (int i = 0; i < 4; i++)
            {
                if (hotBarButtons[i] != null)
                {
                    hotBarButtons[i].Clear();
                }
            }
        }

        public void Update(float fFrameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                hotBarButtons[i].Update(fFrameTime);
            }
        }

        /// <summary>
        /// Rectangles are rebuilt on every call, so slot positions only exist after the first Draw.
        /// Around a centre of (300, 300) the 64 px slots sit at top (268, 204), right (332, 268),
        /// bottom (268, 332) and left (204, 268).
        /// </summary>
        public void Draw(float fFrameTime, Vector2 vScreenPosCenter)
        {
            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer theRenderer = theGame.theRenderer;

            hotBarButtons[0].bShouldDraw = true;
            hotBarButtons[0].rect = new Microsoft.Xna.Framework.Rectangle((int)vScreenPosCenter.X - 32, (int)vScreenPosCenter.Y - 96, 64, 64);
            hotBarButtons[1].bShouldDraw = true;
            hotBarButtons[1].rect = new Microsoft.Xna.Framework.Rectangle((int)vScreenPosCenter.X + 32, (int)vScreenPosCenter.Y - 32, 64, 64);
            hotBarButtons[2].bShouldDraw = true;
            hotBarButtons[2].rect = new Microsoft.Xna.Framework.Rectangle((int)vScreenPosCenter.X - 32, (int)vScreenPosCenter.Y + 32, 64, 64);
            hotBarButtons[3].bShouldDraw = true;
            hotBarButtons[3].rect = new Microsoft.Xna.Framework.Rectangle((int)vScreenPosCenter.X - 96, (int)vScreenPosCenter.Y - 32, 64, 64);

            for (int i = 0; i < 4; i++)
            {
                ui_mouseFrame_DragAndDrop myframe = hotBarButtons[i];
                // A slot flagged for a power icon draws that icon from the held ID; any other slot
                // draws its sprite, whether or not it holds anything.
                if (myframe.bDrawPowerIcon == true)
                {
                    theRenderer.DrawPowerIconToScreen(myframe.rect, (dmSpecialPower)theGame.GetGenerationDataArchetype(myframe.strHeldArchetypeOrID), true, false);
                }
                else
                {
                    theRenderer.DrawSpriteToScreenCoordinates(myframe.icon, myframe.rect.X, myframe.rect.Y, myframe.rect.Width, myframe.rect.Height, false);
                }
            }
        }

        /// <summary>
        /// iBtnIdx must be 0 to 3; the click goes straight to the slot's OnClick with argument 0
        /// and no position check, so it works even before the hotbar has been drawn.
        /// </summary>
        public void ActivateButton(int iBtnIdx)
        {
            hotBarButtons[iBtnIdx].OnClick(0);
        }

        /// <summary>
        /// Stores the skill ID in the slot and turns the power icon on only if the ID resolves to
        /// an archetype; that archetype must be null or a dmSpecialPower or the cast throws. The
        /// frame ID and icon are left unchanged.
        /// </summary>
        public void AssignSkillToButton(int iBtnIdx, string strSkill)
        {
            dmGame theGame = dmUtilities.theGame;

            ui_mouseFrame_DragAndDrop newFrame = hotBarButtons[iBtnIdx];

            newFrame.strHeldArchetypeOrID = strSkill;

            dmSpecialPower power = (dmSpecialPower)theGame.GetGenerationDataArchetype(strSkill);

            newFrame.bDrawPowerIcon = (power == null) ? false : true;
        }
    }
}
