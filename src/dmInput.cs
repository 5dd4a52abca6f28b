/*
 * Turns the raw XNA keyboard, mouse and pad states into game actions once a frame. Update
 * snapshots the three devices; then the keyboard loop, UpdateGamepad and UpdateMouse all feed
 * ExecutedActions through two methods. Fire tracks how long each input id has been down in
 * heldTimes, and AddActions drops non-repeatable actions on repeat frames. InitKeybinds must run
 * before Update, because empty binding tables give no key or button actions. The same pass fills
 * the typed-character queue that text boxes drain with GetSingleCharacter, and sends hover, press,
 * click and wheel calls to UI mouse frames. Other game code steers the mouse-on-world action
 * through SetMouseIconState and the drag mode calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    /// <summary>
    /// Keyboard, mouse and pad input of the game, read once a frame from the XNA states. A key or
    /// button adds its bound actions to ExecutedActions on the frame it goes down; the repeatable
    /// ones (movement, list scrolling, Backspace, Wait) fire again while held, after a delay.
    /// </summary>
    public class dmInput
    {
        /// <summary>
        /// Rebuilt on every Update; each action appears at most once, even when a key and a pad
        /// button both give it.
        /// </summary>
        public List<ActionButton> ExecutedActions = new List<ActionButton>();
        /// <summary>
        /// This class only ever clears it, through ClearQueuedMovement.
        /// </summary>
        public Queue<ActionButton> MovementQueue = new Queue<ActionButton>();
        // PressedKeys: keys pressed this frame, key repeats included. KeyPressedList: new presses only.
        public List<Keys> PressedKeys = new List<Keys>(), KeyPressedList = new List<Keys>();
        /// <summary>
        /// Recomputed at the start of every Update from the keyboard state.
        /// </summary>
        public bool bShiftIsDown, bAltIsDown;
        /// <summary>
        /// bHideMouse turns true on any fresh key or pad press, on pad movement, or when the mouse
        /// is disabled. It turns false when the pointer moves, a mouse button goes down or the
        /// wheel turns, and while it is true no UI frame is active. bGamepadRunMode is true only
        /// while the left stick is pushed past 0.9.
        /// </summary>
        public bool bHideMouse, bHideGamepadIcon = true, bGamepadRunMode;
        /// <summary>
        /// vMousePosition is in the renderer's window units, not viewport pixels; vGamepadMoveLoc
        /// is the hero's tile plus the pad direction.
        /// </summary>
        public Vector2 vMousePosition, vGamepadMoveLoc, vMousePowerIconIndex;
        /// <summary>
        /// Change in the cumulative scroll wheel value since the last frame; forced to 0 while the
        /// mouse is disabled.
        /// </summary>
        public int iMouseWheelDelta;

        /// <summary>
        /// Changed only through SetActiveFrame, so every OnMouseOverStart gets a matching
        /// OnMouseOverEnd.
        /// </summary>
        public ui_mouseFrame activeMouseFrame;
        /// <summary>
        /// Never set here; cleared whenever any mouse button is released.
        /// </summary>
        public string mouseDownFrameID;
        public string mouseHeldArchetypeOrID;
        public dmItem mouseHeldItem;
        public dmSprite mouseSprite;
        public bool bMouseHoldingGhostHotbarItem, bMouseHoldingSpecialPower;

        /// <summary>
        /// In seconds: a held input fires on its first frame, repeats once 0.3 s have passed, then
        /// every 0.08 s after that, so at about 0.3, 0.38, 0.46 and so on.
        /// </summary>
        const float fRepeatDelay = 0.3f, fRepeatRate = 0.08f;
        /// <summary>
        /// These ids share the heldTimes table with key codes (positive) and pad buttons (negated).
        /// They track holding the left button on the world and holding a pad direction.
        /// </summary>
        const int kMouseWorldID = 300, kPadMoveID = 301;

        dmGame theGame;
        /// <summary>
        /// One input can carry several actions, all added in the same frame; Bind appends, which is
        /// why InitKeybinds clears both tables first.
        /// </summary>
        Dictionary<Keys, List<ActionButton>> keyBinds = new Dictionary<Keys, List<ActionButton>>();
        Dictionary<Buttons, List<ActionButton>> padBinds = new Dictionary<Buttons, List<ActionButton>>();
        /// <summary>
        /// Maps an input id to the seconds it has been held. An entry exists only while that input
        /// stays down, because ids missing from heldThisFrame are removed at the end of Update, so
        /// the next press counts as new.
        /// </summary>
        Dictionary<int, float> heldTimes = new Dictionary<int, float>();
        HashSet<int> heldThisFrame = new HashSet<int>();
        Queue<char> typedChars = new Queue<char>();

        KeyboardState curKeys, oldKeys;
        MouseState curMouse, oldMouse;
        GamePadState curPad;
        MouseActionState mouseState = MouseActionState.uipointer;
        /// <summary>
        /// The frame under the pointer when the left, right or middle button went down; OnClick
        /// fires only when the release comes over that same frame.
        /// </summary>
        ui_mouseFrame[] downFrames = new ui_mouseFrame[3];
        /// <summary>
        /// bLeftPressOnWorld marks a left press that began over no UI frame, and world actions come
        /// only from such a press. bHeroTurnBegan lasts for a single Update.
        /// </summary>
        bool bDragItemMode, bHeroTurnBegan, bCharsRead, bLeftPressOnWorld;
        /// <summary>
        /// Last frame's pad direction, compared with the new one to spot a change of direction.
        /// </summary>
        int iPadDX, iPadDY;

        public dmInput(dmGame game)
        {
            theGame = game;
        }

        #region Key bindings

        void Bind(Keys k, params ActionButton[] actions)
        {
            if (!keyBinds.ContainsKey(k)) keyBinds[k] = new List<ActionButton>();
            keyBinds[k].AddRange(actions);
        }

        void BindPad(Buttons b, params ActionButton[] actions)
        {
            if (!padBinds.ContainsKey(b)) padBinds[b] = new List<ActionButton>();
            padBinds[b].AddRange(actions);
        }

        /// <summary>
        /// The default bindings; the game ships no key binding file.
        /// </summary>
        public void InitKeybinds()
        {
            keyBinds.Clear();
            padBinds.Clear();

            // Arrow and numpad keys both give the plain direction plus an action naming their
            // source, and both actions are repeatable.
            Bind(Keys.Up, ActionButton.Up, ActionButton.ArrowKey_Up);
            Bind(Keys.NumPad8, ActionButton.Up, ActionButton.Numpad_Up);
            Bind(Keys.Down, ActionButton.Down, ActionButton.ArrowKey_Down);
            Bind(Keys.NumPad2, ActionButton.Down, ActionButton.Numpad_Down);
            Bind(Keys.Left, ActionButton.Left);
            Bind(Keys.NumPad4, ActionButton.Left);
            Bind(Keys.Right, ActionButton.Right);
            Bind(Keys.NumPad6, ActionButton.Right);
            Bind(Keys.NumPad7, ActionButton.UpLeft);
            Bind(Keys.NumPad9, ActionButton.UpRight);
            Bind(Keys.PageUp, ActionButton.UpRight);
            Bind(Keys.NumPad1, ActionButton.DownLeft);
            Bind(Keys.NumPad3, ActionButton.DownRight);
            Bind(Keys.PageDown, ActionButton.DownRight);
            Bind(Keys.NumPad5, ActionButton.Wait);
            Bind(Keys.OemPeriod, ActionButton.Wait);

            // Space is Enter but not Select, so it types a space in the text boxes that Select ends.
            Bind(Keys.Enter, ActionButton.Select, ActionButton.Enter);
            Bind(Keys.Space, ActionButton.Enter);
            Bind(Keys.Escape, ActionButton.Close);
            Bind(Keys.Back, ActionButton.Backspace);
            Bind(Keys.OemTilde, ActionButton.Console);
            Bind(Keys.Tab, ActionButton.OpenGameMenu);
            Bind(Keys.OemComma, ActionButton.EnterArea);
            Bind(Keys.Y, ActionButton.DialogYes);
            Bind(Keys.N, ActionButton.DialogNo);

            Bind(Keys.M, ActionButton.ShowMap);
            Bind(Keys.I, ActionButton.ShowInventory);
            Bind(Keys.E, ActionButton.ShowEquipment);
            Bind(Keys.C, ActionButton.ShowCharacterStatus);
            Bind(Keys.K, ActionButton.ShowMasteries);
            Bind(Keys.P, ActionButton.ShowUsablePowers);
            Bind(Keys.J, ActionButton.ShowQuests);
            Bind(Keys.Q, ActionButton.ShowDrinkables);
            Bind(Keys.H, ActionButton.ShowHelp);
            Bind(Keys.OemQuestion, ActionButton.ShowHelp);
            Bind(Keys.X, ActionButton.IdentifySelectedItem);
            Bind(Keys.R, ActionButton.RestUntilHealed);
            Bind(Keys.L, ActionButton.Target, ActionButton.LockInventoryItem);
            Bind(Keys.F, ActionButton.RangedTarget);
            Bind(Keys.U, ActionButton.Use);
            Bind(Keys.F12, ActionButton.SaveGame);
            Bind(Keys.F11, ActionButton.Debug);
            Bind(Keys.Pause, ActionButton.DebugExtra1);
            Bind(Keys.Scroll, ActionButton.ShowFakeShop);

            Bind(Keys.D1, ActionButton.Editor_1);
            Bind(Keys.D2, ActionButton.Editor_2);
            Bind(Keys.A, ActionButton.Editor_A, ActionButton.DialogA);
            Bind(Keys.B, ActionButton.DialogB);
            Bind(Keys.D, ActionButton.Editor_D);

            // Digits 1..9,0 use the ten power hotkeys; F1..F10 assign them.
            ActionButton[] recordSlots = { ActionButton.RecordSlot1, ActionButton.RecordSlot2, ActionButton.RecordSlot3, ActionButton.RecordSlot4, ActionButton.RecordSlot5,
                                           ActionButton.RecordSlot6, ActionButton.RecordSlot7, ActionButton.RecordSlot8, ActionButton.RecordSlot9, ActionButton.RecordSlot0 };
            // Keys.D1..D9 and Keys.F1..F10 are consecutive in the Keys enum, and the cast
            // arithmetic also needs the entries after UsePower1, Hotkey1 and Power_0_Hotkey to be
            // consecutive in ActionButton. For example, i = 0 binds D1 to UsePower1, and F1 to
            // RecordSlot1, Hotkey1 and Power_0_Hotkey + 1. At i = 9, D0 gets UsePower1 + 9, and
            // F10 gets RecordSlot0, Hotkey1 + 9 and Power_0_Hotkey + 10.
            for (int i = 0; i < 10; i++)
            {
                Bind(i < 9 ? Keys.D1 + i : Keys.D0, (ActionButton)((int)ActionButton.UsePower1 + i));
                Bind(Keys.F1 + i, recordSlots[i], (ActionButton)((int)ActionButton.Hotkey1 + i), (ActionButton)((int)ActionButton.Power_0_Hotkey + i + 1));
            }

            BindPad(Buttons.A, ActionButton.Select, ActionButton.Enter, ActionButton.DialogA);
            BindPad(Buttons.B, ActionButton.Close, ActionButton.DialogB);
            BindPad(Buttons.X, ActionButton.Use);
            BindPad(Buttons.Y, ActionButton.Wait);
            BindPad(Buttons.Start, ActionButton.OpenGameMenu);
            BindPad(Buttons.Back, ActionButton.ShowMap);
            BindPad(Buttons.LeftShoulder, ActionButton.ShowInventory);
            BindPad(Buttons.RightShoulder, ActionButton.ShowUsablePowers);
            BindPad(Buttons.LeftTrigger, ActionButton.Target);
            BindPad(Buttons.RightTrigger, ActionButton.RangedTarget);
            BindPad(Buttons.RightThumbstickLeft, ActionButton.GamepadTargetLeft);
            BindPad(Buttons.RightThumbstickRight, ActionButton.GamepadTargetRight);
            BindPad(Buttons.RightThumbstickUp, ActionButton.GamepadTargetUp);
            BindPad(Buttons.RightThumbstickDown, ActionButton.GamepadTargetDown);
        }

        /// <summary>
        /// The eight direction actions. Wait is repeatable but not movement, so the edit mode
        /// filter in Update keeps it.
        /// </summary>
        static bool IsMovement(ActionButton a)
        {
            return a == ActionButton.Up || a == ActionButton.Down || a == ActionButton.Left || a == ActionButton.Right ||
                   a == ActionButton.UpLeft || a == ActionButton.UpRight || a == ActionButton.DownLeft || a == ActionButton.DownRight;
        }

        static bool IsRepeatable(ActionButton a)
        {
            return IsMovement(a) || a == ActionButton.ArrowKey_Up || a == ActionButton.ArrowKey_Down || a == ActionButton.Numpad_Up ||
                   a == ActionButton.Numpad_Down || a == ActionButton.Backspace || a == ActionButton.Wait;
        }

        /// <summary>
        /// Only the signs of dx and dy matter, with y growing downward: (1, -1) gives UpRight, (-3,
        /// 0) gives Left and (0, 0) gives NoAction.
        /// </summary>
        static ActionButton DirectionAction(int dx, int dy)
        {
            if (dx < 0) return dy < 0 ? ActionButton.UpLeft : (dy > 0 ? ActionButton.DownLeft : ActionButton.Left);
            if (dx > 0) return dy < 0 ? ActionButton.UpRight : (dy > 0 ? ActionButton.DownRight : ActionButton.Right);
            return dy < 0 ? ActionButton.Up : (dy > 0 ? ActionButton.Down : ActionButton.NoAction);
        }

        #endregion

        #region Update

        /// <summary>
        /// 0: nothing, 1: pressed this frame, 2: held long enough to repeat this frame.
        /// </summary>
        int Fire(int id, bool bDown, float dt)
        {
            // When the input is not down, returns 0 without marking the id, so Update drops its
            // hold time.
            if (!bDown) return 0;
            heldThisFrame.Add(id);
            float t;
            if (!heldTimes.TryGetValue(id, out t))
            {
                // The first frame stores 0, not dt, so the repeat delay counts from the next
                // frame.
                heldTimes[id] = 0f;
                return 1;
            }
            float tNew = t + dt;
            heldTimes[id] = tNew;
            if (tNew < fRepeatDelay) return 0;
            // Returns 2 on the frame the hold first passes the delay, and for every input already
            // past it when BeginHeroTurn was called.
            if (bHeroTurnBegan || t < fRepeatDelay) return 2;
            // Fires when the number of whole 0.08 s steps past the delay goes up. With t = 0.37
            // and tNew = 0.39 the steps are floor(0.875) = 0 and floor(1.125) = 1, so the result
            // is 2.
            return (int)((tNew - fRepeatDelay) / fRepeatRate) > (int)((t - fRepeatDelay) / fRepeatRate) ? 2 : 0;
        }

        void AddActions(List<ActionButton> actions, bool bRepeat)
        {
            foreach (ActionButton a in actions)
            {
                // On repeat frames only repeatable actions pass, and the Contains check keeps
                // duplicates out.
                if (bRepeat && !IsRepeatable(a)) continue;
                if (!ExecutedActions.Contains(a)) ExecutedActions.Add(a);
            }
        }

        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            ExecutedActions.Clear();
            PressedKeys.Clear();
            KeyPressedList.Clear();
            heldThisFrame.Clear();
            // Characters nobody read last frame are dropped, so they never spill into a later text box.
            if (!bCharsRead) typedChars.Clear();
            // Reset after the check, so a read during this frame keeps leftover characters for the
            // next one.
            bCharsRead = false;

            oldKeys = curKeys;
            curKeys = Keyboard.GetState();
            oldMouse = curMouse;
            curMouse = Mouse.GetState();
            // Only the first pad is read.
            curPad = GamePad.GetState(PlayerIndex.One);

            bShiftIsDown = curKeys.IsKeyDown(Keys.LeftShift) || curKeys.IsKeyDown(Keys.RightShift);
            bAltIsDown = curKeys.IsKeyDown(Keys.LeftAlt) || curKeys.IsKeyDown(Keys.RightAlt);
            // With Ctrl down no characters are typed, though the key's bound actions still fire.
            bool bCtrl = curKeys.IsKeyDown(Keys.LeftControl) || curKeys.IsKeyDown(Keys.RightControl);

            foreach (Keys k in curKeys.GetPressedKeys())
            {
                // KeyPressedList gets only keys that were up last frame; PressedKeys below also
                // gets repeat ticks.
                if (oldKeys.IsKeyUp(k)) KeyPressedList.Add(k);
                int iFire = Fire((int)k, true, dt);
                if (iFire == 0) continue;
                PressedKeys.Add(k);
                // Modifiers reach PressedKeys but type nothing, trigger no actions and leave the
                // mouse shown.
                if (k == Keys.LeftShift || k == Keys.RightShift || k == Keys.LeftAlt || k == Keys.RightAlt || k == Keys.LeftControl || k == Keys.RightControl)
                    continue;
                // Only a fresh press hides the mouse; a repeat tick does not.
                if (iFire == 1) bHideMouse = true;
                char c = bCtrl ? '\0' : KeyToChar(k, bShiftIsDown);
                if (c != '\0') typedChars.Enqueue(c);
                List<ActionButton> actions;
                if (keyBinds.TryGetValue(k, out actions)) AddActions(actions, iFire == 2);
            }

            // Runs keyboard, then pad, then mouse, all adding to the same ExecutedActions; a mouse
            // that moved this frame shows again even after a key hid it.
            UpdateGamepad(dt);
            UpdateMouse(dt);

            // Collected first, since removing from a Dictionary while enumerating its Keys throws.
            List<int> released = new List<int>();
            foreach (int id in heldTimes.Keys)
                if (!heldThisFrame.Contains(id)) released.Add(id);
            foreach (int id in released) heldTimes.Remove(id);
            // Cleared only after all three inputs have run Fire, so one BeginHeroTurn call forces
            // a single repeat.
            bHeroTurnBegan = false;

            if (theGame.InEditMode())
            {
                theGame.EditMode_HandleMouseInput(ref curMouse, ref oldMouse);
                theGame.EditMode_HandleKeyboardInput();
                // The editor has moved the hero itself already.
                ExecutedActions.RemoveAll(IsMovement);
            }
        }

        void UpdateGamepad(float dt)
        {
            // With the pad disconnected no button is marked this frame, so the hold times of its
            // buttons and of the pad move drop at the end of Update.
            if (!curPad.IsConnected)
            {
                bHideGamepadIcon = true;
                return;
            }

            foreach (KeyValuePair<Buttons, List<ActionButton>> bind in padBinds)
            {
                // Negated ids keep pad buttons apart from key codes in heldTimes.
                int iFire = Fire(-(int)bind.Key, curPad.IsButtonDown(bind.Key), dt);
                if (iFire == 0) continue;
                if (iFire == 1) bHideMouse = true;
                AddActions(bind.Value, iFire == 2);
            }

            Vector2 stick = curPad.ThumbSticks.Left;
            // Uses the D-pad or more than half stick deflection, and opposite inputs cancel to 0.
            // Stick Y points up, so it is inverted for dy: stick (0.7, 0.7) gives dx 1 and dy -1,
            // which is UpRight.
            int dx = (curPad.IsButtonDown(Buttons.DPadRight) || stick.X > 0.5f ? 1 : 0) - (curPad.IsButtonDown(Buttons.DPadLeft) || stick.X < -0.5f ? 1 : 0);
            int dy = (curPad.IsButtonDown(Buttons.DPadDown) || stick.Y < -0.5f ? 1 : 0) - (curPad.IsButtonDown(Buttons.DPadUp) || stick.Y > 0.5f ? 1 : 0);
            // A new direction counts as a new press.
            if (dx != iPadDX || dy != iPadDY) heldTimes.Remove(kPadMoveID);
            iPadDX = dx;
            iPadDY = dy;

            // With the stick centered or no hero, the pad move id is not marked, so its hold time
            // drops.
            bHideGamepadIcon = (dx == 0 && dy == 0) || theGame.dungeonMans == null;
            if (bHideGamepadIcon) return;

            bHideMouse = true;
            // The D-pad alone leaves the stick length at 0, so it never sets run mode.
            bGamepadRunMode = stick.Length() > 0.9f;
            vGamepadMoveLoc = new Vector2(theGame.dungeonMans.Location.X + dx, theGame.dungeonMans.Location.Y + dy);
            int iMoveFire = Fire(kPadMoveID, true, dt);
            // Direction actions are repeatable, so a held direction keeps moving after the delay.
            if (iMoveFire != 0) AddActions(new List<ActionButton> { DirectionAction(dx, dy) }, iMoveFire == 2);
        }

        void UpdateMouse(float dt)
        {
            iMouseWheelDelta = curMouse.ScrollWheelValue - oldMouse.ScrollWheelValue;
            // Returning here skips button handling and leaves the world-press id unmarked.
            if (theGame.option_disableMouse)
            {
                bHideMouse = true;
                iMouseWheelDelta = 0;
                SetActiveFrame(null);
                return;
            }

            wg2DRenderer r = theGame.theRenderer;
            Viewport vp = theGame.GraphicsDevice.Viewport;
            // Scales viewport pixels to window units: with a 1920 px wide viewport and
            // fWindowXSize 1280, mouse X 960 becomes 640.
            Vector2 vNew = new Vector2(curMouse.X * r.fWindowXSize / vp.Width, curMouse.Y * r.fWindowYSize / vp.Height);

            bool[] bDown = { curMouse.LeftButton == ButtonState.Pressed, curMouse.RightButton == ButtonState.Pressed, curMouse.MiddleButton == ButtonState.Pressed };
            bool[] bWasDown = { oldMouse.LeftButton == ButtonState.Pressed, oldMouse.RightButton == ButtonState.Pressed, oldMouse.MiddleButton == ButtonState.Pressed };
            bool bPressed = (bDown[0] && !bWasDown[0]) || (bDown[1] && !bWasDown[1]) || (bDown[2] && !bWasDown[2]);
            if (vNew != vMousePosition || bPressed || iMouseWheelDelta != 0) bHideMouse = false;
            vMousePosition = vNew;

            // A hidden pointer hovers nothing, which ends any hover through SetActiveFrame.
            SetActiveFrame(bHideMouse ? null : theGame.theUIFrames.GetFrameForPosition(vMousePosition));

            for (int b = 0; b < 3; b++)
            {
                if (bDown[b] && !bWasDown[b])
                {
                    // The frame under the pointer at press time is kept for the click test on
                    // release; a left press over no frame starts a world press.
                    downFrames[b] = activeMouseFrame;
                    if (activeMouseFrame != null) activeMouseFrame.OnMouseDown(b);
                    else if (b == 0) bLeftPressOnWorld = true;
                }
                else if (!bDown[b] && bWasDown[b])
                {
                    ui_mouseFrame frame = activeMouseFrame;
                    // OnClick comes before OnMouseUp: a paper doll click sets up the skip of the mouse up that follows.
                    if (frame != null && frame == downFrames[b]) frame.OnClick(b);
                    // OnMouseUp goes to the frame under the pointer at release, even when the
                    // press began somewhere else.
                    if (frame != null) frame.OnMouseUp(b);
                    downFrames[b] = null;
                    mouseDownFrameID = null;
                    if (b == 0) bLeftPressOnWorld = false;
                }
            }

            // Wheel turns go only to the hovered frame.
            if (iMouseWheelDelta != 0 && activeMouseFrame != null)
                activeMouseFrame.OnScrollWheel(iMouseWheelDelta);

            // World actions need a left press that began off any frame and is still held off any
            // frame, with no drag and no main menu. Moving the pointer onto a frame stops them
            // without resetting bLeftPressOnWorld.
            int iFire = Fire(kMouseWorldID, bLeftPressOnWorld && bDown[0] && activeMouseFrame == null && !bDragItemMode && !theGame.bShowMainMenu, dt);
            if (iFire == 0) return;
            ActionButton a = ActionButton.NoAction;
            // onestep and move both take a step, and melee repeats while held; ranged and skill
            // fire only on the first frame of the press. These actions skip the repeat filter of
            // AddActions, so the checks are made here.
            switch (mouseState)
            {
                case MouseActionState.onestep:
                case MouseActionState.move: a = ActionButton.MouseTakeStep; break;
                case MouseActionState.melee: a = ActionButton.MouseAttackMelee; break;
                case MouseActionState.ranged: if (iFire == 1) a = ActionButton.MouseAttackRanged; break;
                case MouseActionState.useskill: if (iFire == 1) a = ActionButton.MouseExecuteSkill; break;
            }
            if (a != ActionButton.NoAction && !ExecutedActions.Contains(a)) ExecutedActions.Add(a);
        }

        void SetActiveFrame(ui_mouseFrame frame)
        {
            // For the same frame no calls are made; otherwise the old frame's end comes before the
            // new frame's start.
            if (frame == activeMouseFrame) return;
            ui_mouseFrame old = activeMouseFrame;
            activeMouseFrame = frame;
            if (old != null) old.OnMouseOverEnd();
            if (frame != null) frame.OnMouseOverStart();
        }

        static char KeyToChar(Keys k, bool bShift)
        {
            // Letters follow the US layout: Shift + A gives 'A', and A alone gives 'a'.
            if (k >= Keys.A && k <= Keys.Z) return (char)((bShift ? 'A' : 'a') + (k - Keys.A));
            // Shifted digits index the symbol string by digit: Shift + D2 gives index 2, '@', and
            // Shift + D0 gives ')'.
            if (k >= Keys.D0 && k <= Keys.D9) return bShift ? ")!@#$%^&*("[k - Keys.D0] : (char)('0' + (k - Keys.D0));
            // Numpad digits ignore Shift.
            if (k >= Keys.NumPad0 && k <= Keys.NumPad9) return (char)('0' + (k - Keys.NumPad0));
            switch (k)
            {
                case Keys.Space: return ' ';
                case Keys.OemMinus: return bShift ? '_' : '-';
                case Keys.OemPlus: return bShift ? '+' : '=';
                case Keys.OemComma: return bShift ? '<' : ',';
                case Keys.OemPeriod: return bShift ? '>' : '.';
                case Keys.OemQuestion: return bShift ? '?' : '/';
                case Keys.OemSemicolon: return bShift ? ':' : ';';
                case Keys.OemQuotes: return bShift ? '"' : '\'';
                case Keys.OemOpenBrackets: return bShift ? '{' : '[';
                case Keys.OemCloseBrackets: return bShift ? '}' : ']';
                case Keys.OemPipe: return bShift ? '|' : '\\';
                case Keys.Subtract: return '-';
                case Keys.Add: return '+';
                case Keys.Multiply: return '*';
                case Keys.Divide: return '/';
                case Keys.Decimal: return '.';
            }
            // A zero character means no character, and Update does not queue it.
            return '\0';
        }

        #endregion

        #region Queries

        /// <summary>
        /// The next character typed, or 0 when none is left this frame.
        /// </summary>
        public char GetSingleCharacter()
        {
            bCharsRead = true;
            // Marks the queue as read even when it is empty, so leftovers survive into the next
            // frame.
            return typedChars.Count > 0 ? typedChars.Dequeue() : '\0';
        }

        public bool IsActiveFrame(ui_mouseFrame frame)
        {
            // False while the pointer is hidden, even if a frame is still stored.
            return !bHideMouse && frame != null && frame == activeMouseFrame;
        }

        public void ClearQueuedMovement()
        {
            MovementQueue.Clear();
        }

        /// <summary>
        /// Held movement goes on at once when the hero's turn comes back, without waiting for the repeat.
        /// </summary>
        public void BeginHeroTurn()
        {
            bHeroTurnBegan = true;
        }

        public ActionButton GetBestMoveActionFromMouse()
        {
            dmHero hero = theGame.dungeonMans;
            LocValue target = theGame.theRenderer.GetLocValueFromScreenCoordinates(vMousePosition);
            // The signs of the tile offset pick the direction: a target at (10, 3) with the hero
            // at (7, 5) gives (1, -1), UpRight. Pointing at the hero's own tile gives NoAction.
            return DirectionAction(Math.Sign(target.X - hero.Location.X), Math.Sign(target.Y - hero.Location.Y));
        }

        /// <summary>
        /// Melee on an adjacent enemy, a shot at a far one (when bAllowRanged and the hero can
        /// shoot), a step otherwise.
        /// </summary>
        public MouseActionState ReturnBestIconForTileContents(WorldTile tile, bool bAllowRanged)
        {
            dmHero hero = theGame.dungeonMans;
            bool bAdjacent = hero.Location.IsAdjacentTo(tile.Location, true);
            // The first qualifying enemy decides. The hero, objects that are not creatures and
            // non-enemies are skipped, and a far enemy the hero cannot shoot lets the scan go on.
            foreach (dmObject o in tile.ContainedObjects())
            {
                dmCreature c = o as dmCreature;
                if (c == null || c == hero || !c.IsEnemyOf(hero.strMyAllegiance)) continue;
                if (bAdjacent) return MouseActionState.melee;
                if (bAllowRanged && hero.CanRangedAttack()) return MouseActionState.ranged;
            }
            // With no deciding enemy, an adjacent tile takes one step and a farther one a move.
            return bAdjacent ? MouseActionState.onestep : MouseActionState.move;
        }

        public void SetMouseIconState(MouseActionState state)
        {
            mouseState = state;
            // During a drag the icon stays the dragged item's sprite. The state still changes, so
            // StopMouseDragItemMode shows the matching icon.
            if (!bDragItemMode) mouseSprite = GetIconSprite(state);
        }

        /// <summary>
        /// "ui_mouse_" + state, or the plain "ui_mouse" pointer when no such sprite is defined.
        /// </summary>
        dmSprite GetIconSprite(MouseActionState state)
        {
            wg2DRenderer r = theGame.theRenderer;
            // The enum name forms the sprite name, so melee gives ui_mouse_melee.
            string strName = state == MouseActionState.uipointer ? "ui_mouse" : "ui_mouse_" + state;
            dmSprite sprite = r.GetSpriteByName(strName);
            // The fallback test compares names, so it needs GetSpriteByName to return a non-null
            // sprite whose Name differs when the name is unknown.
            return sprite.Name == strName ? sprite : r.GetSpriteByName("ui_mouse");
        }

        public dmItem GetItemInActiveFrame()
        {
            ui_mouseFrame_DragAndDrop frame = activeMouseFrame as ui_mouseFrame_DragAndDrop;
            if (frame == null) return null;
            if (frame.containedItem != null) return frame.containedItem;
            // A hotbar button that holds only an archetype resolves to a matching item in the
            // hero's inventory.
            if (frame.bHotbarButtonContainsItem) return theGame.dungeonMans.GetItemInInventoryOfThisArchetype(frame.strHeldArchetypeOrID);
            return null;
        }

        public string GetMouseDebugString()
        {
            return (int)vMousePosition.X + ", " + (int)vMousePosition.Y + " " + mouseState +
                   (activeMouseFrame != null ? " [" + activeMouseFrame.strFrameID + "]" : "") +
                   (bDragItemMode ? " drag " + (mouseHeldItem != null ? mouseHeldItem.ArchetypeName : mouseHeldArchetypeOrID) : "");
        }

        #endregion

        #region Drag and drop

        public bool InDragItemMode()
        {
            return bDragItemMode;
        }

        public void StartMouseDragItemMode(string strArchetypeOrID, dmSprite icon)
        {
            // This form sets no mouseHeldItem, so GetMouseDebugString shows the held archetype or
            // ID instead.
            bDragItemMode = true;
            mouseHeldArchetypeOrID = strArchetypeOrID;
            mouseSprite = icon;
        }

        public void StartMouseDragItemMode(dmItem item)
        {
            bDragItemMode = true;
            mouseHeldItem = item;
            mouseSprite = item.sprite;
        }

        /// <summary>
        /// Drops the held item or ghost; the held archetype stays, as the hotbar swap hands one back.
        /// </summary>
        public void StopMouseDragItemMode()
        {
            bDragItemMode = false;
            mouseHeldItem = null;
            bMouseHoldingGhostHotbarItem = false;
            // The icon returns to the one for the current mouse state.
            mouseSprite = GetIconSprite(mouseState);
        }

        #endregion
    }
}
