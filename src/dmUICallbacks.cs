/*
 * More UI frame callbacks on the shared game object, covering generic navigation clicks, the
 * mastery panel, the inventory and the armory menus. Generic clicks and the map and inventory
 * toggles queue ActionButton values on theInput.ExecutedActions. The armory mouse-wheel handler
 * feeds the same list and then calls dmArmory.HandleArmoryInput right away. Armory predicates need
 * both bArmoryMode and one dmArmory.menuState value. List and scrollbar callbacks move indices in
 * steps of two, or one for masteries.
 */
namespace DungeonMans
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public static partial class dmUICallbacks
    {
        /// <summary>
        /// Each GenericClickAction_ callback appends one ActionButton to the executed-actions list
        /// and returns null, leaving the handling to whatever reads that list.
        /// </summary>
        public static object GenericClickAction_Enter(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Enter);
            return null;
        }
        public static object GenericClickAction_Close(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Close);
            return null;
        }
        public static object GenericClickAction_ActionUp(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Up);
            return null;
        }
        public static object GenericClickAction_ActionDown(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Down);
            return null;
        }
        public static object GenericClickAction_ActionLeft(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Left);
            return null;
        }
        public static object GenericClickAction_ActionRight(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Right);
            return null;
        }
        /// <summary>
        /// var1 is parsed with int.Parse, so it must hold an integer or the click throws.
        /// </summary>
        public static object SelectMasteryCategory(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theRenderer.iMasteryColumnIndex = int.Parse(frame.var1);
            dmAudio.PlayUIFX("ui_click_01");
            return null;
        }
        /// <summary>
        /// A perk column frame counts as selected only while masteries mode is on and its var1
        /// equals the renderer's current column index.
        /// </summary>
        public static bool PerkFrameIsCurrentlySelected(ui_mouseFrame frame)
        {
            if (!GameInMasteriesMode(frame))
                return false;
            return ((dmUtilities.theGame.theRenderer.iMasteryColumnIndex == dmUtilities.GetIntValue(frame.var1)));

        }
        /// <summary>
        /// var2 names the mastery archetype, and var3 the points the player must already have spent
        /// in it for the click to count. For example, with 2 points spent, a frame whose var3 is 2
        /// tries AddPointToMastery. A frame whose var3 is 3 plays the failure sound and returns
        /// false without touching the mastery.
        /// </summary>
        public static object ApplyPointToMastery(ui_mouseFrame frame, int iButton)
        {
            dmGame theGame = dmUtilities.theGame;
            dmMastery mastery = (dmMastery)theGame.GetGameSystemDataArchetype(frame.var2);
            // The looked-up archetype goes through GetMasteryOrUseDefault, and both the points
            // check and the add use the mastery it returns.
            mastery = theGame.dungeonMans.GetMasteryOrUseDefault(mastery);
            int iLevel = mastery.iPointsSpentByPlayer;
            if (iLevel != dmUtilities.GetIntValue(frame.var3))
            {
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            if (theGame.dungeonMans.AddPointToMastery(mastery, false))
            {
                dmAudio.PlayUIFX("ui_confirm");
                return true;
            }

            dmAudio.PlayUIFX("ui_failure");
            return false;
        }
        /// <summary>
        /// The panel shows mastery indices iFirstMasteryIdx through iFirstMasteryIdx + 8 inclusive,
        /// nine entries. With a first index of 4, perks 4 to 12 return false and any other perk
        /// returns true.
        /// </summary>
        public static bool MasteryPanelNotBeingDrawn(ui_mouseFrame frame)
        {
            int iThePerk = dmUtilities.GetIntValue(frame.var1);
            dmGame theGame = dmUtilities.theGame;
            if (iThePerk < theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx || iThePerk > theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx + 8)
                return true;
            return false;
        }
        public static object ToggleMap(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.ShowMap);
            return null;
        }

        public static object ToggleInventoryBag(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.ShowInventory);
            return null;
        }
        /// <summary>
        /// Sets the tab from var1, then refills and sorts the list so it matches the new tab.
        /// </summary>
        public static object SwitchToInventoryTab(ui_mouseFrame frame, int iButton)
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.iOokInvCurrentTab = dmUtilities.GetIntValue(frame.var1);
            theGame.FillAndSortCurrentInventoryTab();
            return true;
        }

        /// <summary>
        /// The held item is read before drag mode stops, then handed back to the inventory if there
        /// was one. True is returned either way.
        /// </summary>
        public static object DropHeldInventoryItem(ui_mouseFrame frame, int iButton)
        {
            dmInput theInput = dmUtilities.theGame.theInput;
            dmItem theItem = theInput.mouseHeldItem;
            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            if (theItem != null)
            {
                dmUtilities.theGame.dungeonMans.AddItemToInventoryViaUI(theItem);
            }

            return true;
        }

        /// <summary>
        /// The inventory scrollbar moves the first displayed item by two per step.
        /// </summary>
        public static bool MoveInventoryScrollbarUp(ui_mouseFrame frame)
        {
            dmUtilities.theGame.iOokInvDisplayItemStart -= 2;
            return true;
        }

        public static bool MoveInventoryScrollbarDown(ui_mouseFrame frame)
        {
            dmUtilities.theGame.iOokInvDisplayItemStart += 2;
            return true;
        }
        /// <summary>
        /// Mastery scrolling moves the first shown index by one; MasteryPanelNotBeingDrawn reads
        /// the same index.
        /// </summary>
        public static bool MoveMasteryScrollbarUp(ui_mouseFrame frame)
        {
            dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx--;
            return true;
        }

        public static bool MoveMasteryScrollbarDown(ui_mouseFrame frame)
        {
            dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx++;
            return true;
        }

        /// <summary>
        /// Each Armory_In predicate is true only while armory mode is on and dmArmory.menuState
        /// equals its one state.
        /// </summary>
        public static bool Armory_InMainMenu(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.main);
        }

        public static bool Armory_InChooseMelt(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.choose_melt);
        }

        public static bool Armory_InConfirmMelt(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.confirm_melt);
        }

        public static bool Armory_InPostMelt(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.post_melt);
        }

        public static bool Armory_InUpgradeStartingGear(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.upgrade_gear_main_menu);
        }

        public static bool Armory_InPurchaseHammer(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.purchase_hammer_menu);
        }

        public static bool Armory_InWargearVaultMainMenu(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.storage_main_menu);
        }

        public static bool Armory_InWargearVaultUpgradeMenu(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.storage_upgrade_storage);
        }

        public static bool Armory_InDecideCraft(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.craft_item_mode);
        }

        public static bool Armory_InChooseBlueprint(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.select_blueprint);
        }

        /// <summary>
        /// A positive wheel delta moves the armory selection up by two and a negative one moves it
        /// down by two. Either way the mouse is hidden, the matching direction is queued and
        /// HandleArmoryInput runs at once. A zero delta does nothing.
        /// </summary>
        public static object Armory_Mousewheel_Up_Or_Down(ui_mouseFrame frame, int iButton)
        {
            dmGame theGame = dmUtilities.theGame;

            int iScrollVal = theGame.theInput.iMouseWheelDelta;

            if (iScrollVal > 0)
            {
                theGame.theInput.bHideMouse = true;
                dmArmory.iSelectedIdx -= 2;
                theGame.theInput.ExecutedActions.Add(ActionButton.Up);
                dmArmory.HandleArmoryInput();
            }
            else if (iScrollVal < 0)
            {
                theGame.theInput.bHideMouse = true;
                dmArmory.iSelectedIdx += 2;
                theGame.theInput.ExecutedActions.Add(ActionButton.Down);
                dmArmory.HandleArmoryInput();
            }

            return null;
        }

        /// <summary>
        /// The listbox buttons move the selection and the first drawn blueprint by the same two,
        /// keeping the selection's position within the visible list.
        /// </summary>
        public static object Armory_ListboxUp(ui_mouseFrame frame, int iButton)
        {
            dmGame theGame = dmUtilities.theGame;
            dmArmory.iSelectedIdx -= 2;
            dmArmory.iDrawBlueprintListFirstItem -= 2;
            return null;
        }

        public static object Armory_ListboxDown(ui_mouseFrame frame, int iButton)
        {
            dmGame theGame = dmUtilities.theGame;
            dmArmory.iSelectedIdx += 2;
            dmArmory.iDrawBlueprintListFirstItem += 2;
            return null;
        }
    }
}
