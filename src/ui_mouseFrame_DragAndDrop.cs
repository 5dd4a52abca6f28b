/*
 * Implements a mouse frame holding something draggable, in one of two forms: an item object in
 * containedItem (inventory and paper-doll slots) or an archetype or power ID string in
 * strHeldArchetypeOrID (hotbar buttons). A drag starts in OnMouseOverEnd, when the pointer leaves
 * the frame it was pressed on, and moves the contents into theInput's held-item state. A drop is
 * resolved in OnMouseUp on the target frame, which can equip, return the item to the inventory,
 * swap hotbar contents or put an item on the hotbar; most paths then stop drag mode. OnClick
 * handles unequipping, using items and firing powers without dragging. Update restores the default
 * icon and refreshes hotbar item counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// The role comes from flags: bIsPaperDollFrame marks an equipment slot, bInventoryButton marks
    /// an inventory entry, and a frame with neither acts as a hotbar button.
    /// </summary>
    public class ui_mouseFrame_DragAndDrop : ui_mouseFrame
    {
        //contents
        public string strHeldArchetypeOrID;
        /// <summary>
        /// Used by inventory and paper-doll frames; hotbar buttons use strHeldArchetypeOrID
        /// instead.
        /// </summary>
        public dmItem containedItem;
        public dmSprite icon;
        public string strDefaultIcon;
        public bool bShouldDraw;
        public bool bIsPaperDollFrame;
        /// <summary>
        /// This index is zero-based; hotkey calls pass iHotbarSlot + 1, so slot 0 maps to hotkey 1.
        /// </summary>
        public int iHotbarSlot;
        /// <summary>
        /// Tells whether strHeldArchetypeOrID names an item archetype (true) or a special power
        /// (false).
        /// </summary>
        public bool bHotbarButtonContainsItem;
        /// <summary>
        /// Refreshed from the inventory in Update. OnClick uses a hotbar item only if this count is
        /// above 0.
        /// </summary>
        public int iNumHeldItems;
        /// <summary>
        /// A button with this flag keeps its own ID when dragged from, and discards whatever is
        /// dropped on it.
        /// </summary>
        public bool bSpawnButtonsWhenDragged;

        /// <summary>
        /// Only the contents are reset; icon, slot index and role flags are kept.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            containedItem = null;
            strHeldArchetypeOrID = "";
            bHotbarButtonContainsItem = false;
            iNumHeldItems = 0;
        }

        public override void Update(float fFrameTime)
        {
            base.Update(fFrameTime);

            //Reset the icon
            if (strHeldArchetypeOrID == "" || strHeldArchetypeOrID == null)
            {
                // icon must already be non-null here. The sprite is looked up only when the name
                // differs, so the lookup runs once per change rather than every frame.
                if (icon.Name != strDefaultIcon)
                {
                    icon = theRenderer.GetSpriteByName(strDefaultIcon);
                }
            }

            //Do we display a tooltip?
            if (strHeldArchetypeOrID != "" && strHeldArchetypeOrID != null)
                bDisplayTooltip = true;

            UpdateHotbarButtonHeldItemQuantity();
        }

        public override MouseActionState GetDesiredMouseState()
        {
            
            // With Shift held over an identifiable item, the cursor becomes identify if any
            // inventory item has the scroll_identify archetype, and identify_blocked otherwise.
            // The scan stops at the first match.
            if (theInput.bShiftIsDown && containedItem != null && containedItem.CanBeIdentifiedViaClick())
            {
                IList<dmItem> inventoryItems = dmUtilities.theGame.dungeonMans.GetInventoryList();
                foreach(dmItem il in inventoryItems) {
                    if(il.ArchetypeName == "scroll_identify"){
                        return MouseActionState.identify;
                    }
                }
                return MouseActionState.identify_blocked;
            }

            return MouseActionState.uipointer;
        }

        public override void OnMouseDown(int iButton)
        {
            base.OnMouseDown(iButton);
            // A left press only records the held ID in theInput. The drag itself begins in
            // OnMouseOverEnd when the pointer leaves this frame.
            if (iButton == 0)
            {
                if (strHeldArchetypeOrID != null && strHeldArchetypeOrID != "")
                {
                    theInput.mouseHeldArchetypeOrID = this.strHeldArchetypeOrID;
                }
            }
        }

        public override void OnMouseUp(int iButton)
        {
            if (bIgnoreNextMouseUp)
            {
                // The base call consumes the flag and returns, so none of the drop handling runs.
                base.OnMouseUp(iButton);
                return;
            }
                
            base.OnMouseUp(iButton);
            if (bIsPaperDollFrame && theInput.mouseHeldItem != null)
            {
                //Compound Function!
                dmHero hero = theGame.dungeonMans;
                // var4 holds the equipment slot number this paper-doll frame stands for.
                ESlot currentSlot = (ESlot)dmUtilities.GetIntValue(var4);
                dmItem itemToEquip = theInput.mouseHeldItem;

                if (itemToEquip is dmEquippable == false)
                {
                    dmAudio.PlayUIFX("ui_failure");
                    theGame.AddStringToLog(itemToEquip.GetName() + "^1! Can't equip item^7");
                }
                else if (hero.CanEquipItem(itemToEquip) == false)
                {
                    dmAudio.PlayUIFX("ui_failure");
                    theGame.AddStringToLog("" + itemToEquip.GetName() + "^1!^7");
                }
                else
                {
                    //Equip on paperdoll or equip on slot at mouse point
                    dmItem itemDecoup = null;
                    bool bEquipSuccess = false;
                    // If the item fits the slot under the pointer it goes there; otherwise Equip
                    // picks a slot itself.
                    if (hero.IsSlotValidForItem(itemToEquip, currentSlot))
                    {
                        bEquipSuccess = hero.EquipItemInSlot(itemToEquip, currentSlot, ref itemDecoup);
                    }
                    else
                    {
                        bEquipSuccess = hero.Equip((dmEquippable)itemToEquip, false, ref itemDecoup);
                    }

                    // From here on, itemDecoup is whatever should stay on the mouse: the displaced
                    // item after a swap, or the dropped item itself if equipping failed without
                    // displacing anything.
                    if (bEquipSuccess == false && itemDecoup == null)
                    {
                        itemDecoup = itemToEquip;
                    }

                    //replace mouse held item with it's icon
                    if (itemDecoup != null)
                    {
                        theInput.mouseHeldItem = itemDecoup;
                        theInput.mouseSprite = itemDecoup.sprite;
                        // The item left on the mouse is taken out of the inventory list so it is
                        // not shown in the tab while held.
                        hero.RemoveItemFromInventory(itemDecoup);
                        dmUtilities.theGame.FillAndSortCurrentInventoryTab();
                    }
                    else
                    {
                        theInput.StopMouseDragItemMode();
                    }
                }
                // The paper-doll drop returns here, so the final StopMouseDragItemMode is skipped
                // and a displaced item stays in hand.
                return;
            }
            else if (bInventoryButton == true) // Put the item back in the inventory (assume all other checks if had passed)
            {
                // The held item is read before drag mode is stopped, then added back to the
                // inventory.
                dmItem mouseHeldItem = theInput.mouseHeldItem;
                theInput.StopMouseDragItemMode();

                if (mouseHeldItem != null)
                {
                    theGame.dungeonMans.AddItemToInventoryViaUI(mouseHeldItem);
                    theGame.FillAndSortCurrentInventoryTab();
                    dmAudio.PlayUIFX(mouseHeldItem.GetPickupSFX());
                }
            }
            
            if (bSpawnButtonsWhenDragged)
            {
                // A spawn button ends the drag and drops the held ID, keeping its own contents.
                theInput.StopMouseDragItemMode();
                theInput.mouseHeldArchetypeOrID = null;
            }
            else if (theInput.mouseHeldArchetypeOrID != null
                && theInput.mouseHeldArchetypeOrID != ""
                && theInput.mouseHeldArchetypeOrID != this.strHeldArchetypeOrID
                && !theInput.bMouseHoldingGhostHotbarItem) //Swap ordinary items on hotbar
            {
                // Hotbar swap: the button and the mouse exchange IDs. bReplaceIsSpecialPower
                // records whether the button held a power, so the mouse flag matches what it now
                // carries. Example: the button holds power A and the mouse holds power B.
                // Afterwards the button holds B, the mouse holds A, and bMouseHoldingSpecialPower
                // is true.
                bool bReplaceIsSpecialPower = false;
                if (!this.bHotbarButtonContainsItem && this.strHeldArchetypeOrID != null && this.strHeldArchetypeOrID != "")
                    bReplaceIsSpecialPower = true;

                // Whatever was dropped here is treated as a non-item.
                this.bHotbarButtonContainsItem = false; //Replaced with non-item(s)
                String strGotNewArchetypeFromMe = this.strHeldArchetypeOrID;
                this.strHeldArchetypeOrID = theInput.mouseHeldArchetypeOrID;
                theInput.mouseHeldArchetypeOrID = strGotNewArchetypeFromMe;
                this.icon = theInput.mouseSprite;

                //have the archetype draw with power icons instead of sprite
                if (theInput.bMouseHoldingSpecialPower)
                {
                    this.bDrawPowerIcon = true;
                    specialPowerToMakeIntoTooltip = strHeldArchetypeOrID;
                    // The dropped power is resolved and registered as hotkey iHotbarSlot + 1,
                    // falling back to the hero's default via GetSpecialPowerOrUseDefault.
                    dmSpecialPower sp = (dmSpecialPower)theGame.GetGenerationDataArchetype(strHeldArchetypeOrID);
                    sp = theGame.dungeonMans.GetSpecialPowerOrUseDefault(sp);
                    dmGazetteer.SetPowerHotkey(iHotbarSlot + 1, sp);
                }
                else
                {
                    this.bDrawPowerIcon = false;
                    specialPowerToMakeIntoTooltip = "";
                }

                theInput.bMouseHoldingSpecialPower = bReplaceIsSpecialPower;
            }
            else if(!bInventoryButton)
            {
                // Placing an item on the hotbar: the button records only the archetype name, and
                // the real item stays in the inventory.
                if (theInput.mouseHeldItem != null || theInput.bMouseHoldingGhostHotbarItem) //consume the held archetype and use it if you can
                {
                    dmItem mouseHeldItemCopy = theInput.mouseHeldItem;
                    if (theInput.bMouseHoldingGhostHotbarItem && !bInventoryButton) //Holding an item from bHotbarButtonContainsItem == true;
                    {
                        strHeldArchetypeOrID = theInput.mouseHeldArchetypeOrID;
                        theInput.bMouseHoldingGhostHotbarItem = false;
                        this.icon = theInput.mouseSprite;
                        theInput.StopMouseDragItemMode();
                        // A ghost item from another hotbar button has no object, so one is spawned
                        // only to get its pickup sound and is then removed from the game.
                        mouseHeldItemCopy = theGame.SpawnItemFromArchetype(strHeldArchetypeOrID);
                        dmAudio.PlayUIFX(mouseHeldItemCopy.GetPickupSFX());
                        mouseHeldItemCopy.RemoveMeFromGame(theGame);
                    }
                    else
                    {
                        theInput.StopMouseDragItemMode();
                        // A real held item goes back to the inventory; the hotbar only references
                        // its archetype.
                        theGame.dungeonMans.AddItemToInventoryViaUI(mouseHeldItemCopy);
                        theGame.FillAndSortCurrentInventoryTab();
                        strHeldArchetypeOrID = mouseHeldItemCopy.ArchetypeName;
                        this.icon = mouseHeldItemCopy.sprite;
                        dmAudio.PlayUIFX(mouseHeldItemCopy.GetPickupSFX());
                    }
                    this.bHotbarButtonContainsItem = true; //Replaced with an item
                    this.bDrawPowerIcon = false;
                }
            }

            // Every branch that does not return earlier reaches this line, so drag mode ends even
            // when nothing was placed.
            theInput.StopMouseDragItemMode();
        }

        public override void OnMouseOverStart()
        {
            base.OnMouseOverStart();

            //Auto-switch the doll 2d position to the position of the slot the mouse is over.
            if (bIsPaperDollFrame == true)
            {
                // Hovering a paper-doll slot focuses the doll and moves it to the slot number
                // parsed from var4.
                theGame.SetFocusToPaperDoll();
                this.theGame.theRenderer.SetDollPosition(dmUtilities.GetIntValue(this.var4));
            }
            else if (this.bInventoryButton)
            {
                theGame.SetFocusToInventoryPanel();
            }
            
            if(theGame.bDebugUIFrames)
                theGame.AddStringToLog("^oMOverStart: " + strFrameID);
        }

        public override void OnMouseOverEnd()
        {
            base.OnMouseOverEnd();

            // A drag starts only when leaving the frame that received the last OnMouseDown. It
            // also needs either a contained item, or a mouse-held ID equal to this frame's ID
            // (which OnMouseDown sets), so blank frames start nothing.
            if (theInput.mouseDownFrameID == strFrameID)
            {
                //Double click and no item yet? Don't consume blanks
                if (this.containedItem != null 
                    || (theInput.mouseHeldArchetypeOrID != null && theInput.mouseHeldArchetypeOrID == this.strHeldArchetypeOrID))
                {
                    if (theGame.bDebugUIFrames)
                    {
                        if(this.containedItem != null)
                            theGame.AddStringToLog("" + this.containedItem.GetName());
                        else
                            theGame.AddStringToLog("^oMOverEnd: ҵ Ȟ ̃ ։ " + this.strHeldArchetypeOrID);
                    }

                    // Paper-doll pickup: the item is unequipped only if the hero allows it, then
                    // moved to the mouse. The return skips the ID clearing below.
                    if (bIsPaperDollFrame == true && theInput.mouseHeldItem == null)
                    {
                        dmHero hero = theGame.dungeonMans;
                        ESlot slotTest = (ESlot)dmUtilities.GetIntValue(this.var4);
                        if(this.containedItem != null)
                        {
                            RemoveItemResult result = hero.CanRemoveItemFromSlot(slotTest);
                            if (result == RemoveItemResult.Allowed)
                            {
                                hero.RemoveItemFromSlot(slotTest, this.theGame);
                                SwapItemDND();
                                bShouldDraw = false;
                            }
                            else
                            {
                                dmAudio.PlayUIFX("ui_failure");
                                theGame.AddStringToLog("" + this.containedItem.GetName() + "^1!^7");
                            }
                        }
                        return;
                    }
                    else if (bInventoryButton == true && theInput.mouseHeldItem == null)
                    {
                        // An inventory entry hands its item to the mouse and removes it from the
                        // inventory.
                        if (this.containedItem != null && theInput.mouseHeldItem == null)
                        {
                            SwapItemDND();
                        }
                    }
                    else if (strHeldArchetypeOrID != null && strHeldArchetypeOrID != "")
                    {
                        // Hotbar drag: an item entry becomes a ghost on the mouse (the real item
                        // never leaves the inventory), while a power entry puts its icon index on
                        // the mouse.
                        theInput.StartMouseDragItemMode(this.strHeldArchetypeOrID, this.icon);
                        if (bHotbarButtonContainsItem)
                        {
                            bHotbarButtonContainsItem = false; //lose this item from the hotbar
                            theInput.bMouseHoldingGhostHotbarItem = true;
                        }
                        else
                        {
                            // The cast expects the ID to name a dmSpecialPower archetype, since
                            // bHotbarButtonContainsItem is false here.
                            dmSpecialPower gotspower = (dmSpecialPower)theGame.GetGenerationDataArchetype(this.strHeldArchetypeOrID);
                            theInput.vMousePowerIconIndex = gotspower.vPowerIconIndex;
                            theInput.bMouseHoldingSpecialPower = true;
                        }
                        // The hotkey is cleared for both items and powers.
                        dmGazetteer.ClearHotkey(iHotbarSlot+1);
                    }
                    // Spawn buttons keep their ID, so they can be dragged from again and again.
                    if (!bSpawnButtonsWhenDragged)
                        strHeldArchetypeOrID = null;
                }
                else
                {
                    if (theGame.bDebugUIFrames)
                        theGame.AddStringToLog("");
                }
            }
        }

        public override void OnClick(int iButton)
        {
            if(theGame.bDebugUIFrames)
                theGame.AddStringToLog("^oPowerbar Click!: " + strFrameID);

            //Paper Doll, Attempt to Unequip an item
            if (bIsPaperDollFrame)
            {
                // Effect-selection mode takes priority over unequipping.
                if (theGame.bSelectInventoryItemForEffectMode && containedItem != null)
                {
                    theGame.ExecuteEffectOnThisItem(containedItem);
                }
                else if (theInput.mouseHeldItem == null && containedItem != null)
                {
                    dmHero hero = theGame.dungeonMans;
                    ESlot fromSlot = (ESlot)dmUtilities.GetIntValue(this.var4);
                    RemoveItemResult result = hero.CanRemoveItemFromSlot(fromSlot);
                    if (result == RemoveItemResult.Allowed)
                    {
                        hero.RemoveItemFromSlot(fromSlot, this.theGame);
                        dmAudio.PlayUIFX(this.containedItem.GetPickupSFX());
                        SwapItemDND();
                        bShouldDraw = false;
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_failure");
                        theGame.AddStringToLog("" + this.containedItem.GetName() + "^1!^7");
                    }
                    // The next OnMouseUp on this frame is skipped, so the item just picked up is
                    // not sent back through the paper-doll equip branch.
                    bIgnoreNextMouseUp = true;
                }
                // Paper-doll clicks never reach the inventory or hotbar handling below.
                return;
            }

            /////////////////////////////////////////////
            //Add Held Item To Inventory, 
            if (theInput.mouseHeldItem != null)
            {
                // Clicking while holding an item returns it with AddItemToInventoryList. The tab
                // refresh is skipped while the game is still loading.
                dmItem mouseHeldItem = theInput.mouseHeldItem;
                //These two lines means clicking while you're holding an item stops holding the item, puts it back in the inventory 
                theInput.StopMouseDragItemMode();

                if (mouseHeldItem != null)
                {
                    theGame.dungeonMans.AddItemToInventoryList(mouseHeldItem);
                    if(!theGame.bGameNotLoadedYet)
                        theGame.FillAndSortCurrentInventoryTab();
                }
            }
            /////////////////////////////////////////////
            //Consume items
            else if (containedItem != null)
            {
                if (theGame.bSelectInventoryItemForEffectMode)
                {
                    // As on the paper doll, effect-selection mode comes before using or equipping.
                    theGame.ExecuteEffectOnThisItem(containedItem);
                }
                else if (containedItem is dmConsumable)
                {
                    theGame.dungeonMans.UseConsumable((dmConsumable)containedItem, theGame);
                    // Using a consumable also leaves inventory mode.
                    theGame.bInventoryMode = false;
                }
                else if (containedItem is dmEquippable)
                {
                    //Equip on paperdoll perhaps swapping with the current equipped item
                    if (bInventoryButton) //holding an equippable in the inventory panel? That's a double click on the item let's equip it!
                    {
                        // This branch equips whatever the equipment manager has selected, not
                        // containedItem directly.
                        theGame.EquipHeroItemBasedOnSelectionInEquipmentManager();
                    }
                    else
                    {
                        theGame.AddStringToLog("");
                        // containedItem is passed by ref, so Equip can put the displaced item into
                        // it.
                        theGame.dungeonMans.Equip((dmEquippable)containedItem, false, ref containedItem);
                    }
                }
            }

            /////////////////////////////////////////////
            //Hotbar
            //Consume from hotbar
            else if (bHotbarButtonContainsItem && strHeldArchetypeOrID != null || strHeldArchetypeOrID != "")
            {
                // A hotbar item is used only if a matching inventory item exists, its count is
                // above 0 and it is a consumable. The count is refreshed straight after the
                // removal.
                dmItem itemInInventoryWithHotbarArchetype = theGame.dungeonMans.GetItemInInventoryOfThisArchetype(strHeldArchetypeOrID);
                if (itemInInventoryWithHotbarArchetype != null && iNumHeldItems > 0 && itemInInventoryWithHotbarArchetype is dmConsumable)
                {
                    theGame.dungeonMans.UseConsumable((dmConsumable)itemInInventoryWithHotbarArchetype, theGame);
                    theGame.dungeonMans.RemoveItemFromInventory(strHeldArchetypeOrID, true);
                    UpdateHotbarButtonHeldItemQuantity();
                    theGame.FillAndSortCurrentInventoryTab();
                }
            }
            //click left: USE THIS ITEM or spell
            if (iButton == 0)
            {
                // This runs after whichever branch above was taken. A left click on any frame with
                // an ID tries that ID as a hero power, and a successful use ends power-selection
                // mode.
                if (strHeldArchetypeOrID != "" && strHeldArchetypeOrID != null)
                {
                    bool bUsedPower = theGame.TryUsingHeroPower(strHeldArchetypeOrID);
                    if (bUsedPower)
                    {
                        theGame.bSelectPowerMode = false;
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns 0 and leaves iNumHeldItems unchanged for power buttons, before the game loads,
        /// or with no hero. Otherwise it stores and returns the inventory quantity.
        /// </summary>
        int UpdateHotbarButtonHeldItemQuantity()
        {
            if (!bHotbarButtonContainsItem || theGame.bGameNotLoadedYet || theGame.dungeonMans == null) return 0;
            //if this button contains an item, if that item exists within the hero's inventory, update the number to display how many items are ready for activation 
            int numheld = theGame.dungeonMans.GetItemQuantity(strHeldArchetypeOrID);
            iNumHeldItems = numheld;
            return numheld;
        }

        /// <summary>
        /// Moves containedItem onto the mouse, removes it from the inventory and the display list,
        /// and plays its pickup sound. containedItem is cleared last because every earlier step
        /// reads it.
        /// </summary>
        void SwapItemDND()
        {
            theInput.StartMouseDragItemMode(containedItem);
            theGame.dungeonMans.RemoveItemFromInventory(containedItem);
            theGame.FillAndSortCurrentInventoryTab();
            dmAudio.PlayUIFX(containedItem.GetPickupSFX());
            theGame.displayInventoryList.RemoveAll(d => d.myItem == theGame.theInput.mouseHeldItem);
            containedItem = null;
        }
    }
}
