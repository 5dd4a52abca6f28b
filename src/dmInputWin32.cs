using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DungeonMans
{
    /// <summary>
    /// A class that encapsulates the code necessary for initialising a windows hook.
    /// This class works for any wndProc hook, whether it be WH_KEYBOARD, WH_JOURNALRECORD, etc.
    /// The code provides more interesting information for the keyboard, however.
    /// </summary>
    internal class dmInputWin32 : IDisposable
    {
        public List<Microsoft.Xna.Framework.Input.Keys> PressedKeys;

        /// <summary>
        /// Method specifications for the wndProc method. The method specified should match this delegate.
        /// </summary>
        public delegate Int32 GetMsgProc(int nCode, Int32 wParam, ref Message msg);

        /// <summary>
        /// Provides documentation for the type of hook. Selectable types are:
        /// WH_CALLWNDPROC, WH_CALLWNDPROCRET, WH_CBT, WH_DEBUG, WH_FOREGROUNDIDLE,
        /// WH_GETMESSAGE, WH_HARDWARE, WH_JOURNALPLAYBACK, WH_JOURNALRECORD,
        /// WH_KEYBOARD, WH_KEYBOARD_LL, WH_MAX, WH_MAXHOOK, WH_MIN, WH_MINHOOK,
        /// WH_MOUSE_LL, WH_MSGFILTER, WH_SHELL, WH_SYSMSGFILTER
        /// </summary>
        public enum HookId
        {
            WH_CALLWNDPROC = 4,
            WH_CALLWNDPROCRET = 12,
            WH_CBT = 5,
            WH_DEBUG = 9,
            WH_FOREGROUNDIDLE = 11,
            WH_GETMESSAGE = 3,
            WH_HARDWARE = 8,
            WH_JOURNALPLAYBACK = 1,
            WH_JOURNALRECORD = 0,
            WH_KEYBOARD = 2,
            WH_KEYBOARD_LL = 13,
            WH_MAX = 11,
            WH_MAXHOOK = 11,
            WH_MIN = -1,
            WH_MINHOOK = -1,
            WH_MOUSE_LL = 14,
            WH_MSGFILTER = -1,
            WH_SHELL = 10,
            WH_SYSMSGFILTER = 6
        }

        /// <summary>
        /// The window messages handled by the hook procedure.
        /// </summary>
        public enum WindowMessage
        {
            WM_KEYDOWN = 0x0100,
            WM_KEYUP = 0x0101,
            WM_CHAR = 0x0102
        }

        /// <summary>
        /// Installs a WH_GETMESSAGE hook on the current thread that tracks the keyboard
        /// messages sent to the given window.
        /// </summary>
        /// <param name="whnd">The window whose keyboard messages are tracked.</param>
        public dmInputWin32(IntPtr whnd)
        {
            ProcessMessagesCallback = new GetMsgProc(this.ProcessMessages);
            HookHandle = SetWindowsHookEx(HookId.WH_GETMESSAGE,
                                          ProcessMessagesCallback,
                                          IntPtr.Zero,
                                          GetCurrentThreadId());

            m_windowHandle = whnd;



            PressedKeys = new List<Microsoft.Xna.Framework.Input.Keys>();
        }


        [DllImport("user32.dll", EntryPoint = "SetWindowsHookExA")]
        public static extern IntPtr SetWindowsHookEx(HookId idHook, GetMsgProc lpfn, IntPtr hmod, Int32 dwThreadId);

        [DllImport("user32.dll")]
        public static extern Int32 UnhookWindowsHookEx(IntPtr hHook);

        [DllImport("user32.dll")]
        public static extern Int32 CallNextHookEx(Int32 hHook, Int32 ncode, Int32 wParam, ref Message lParam);

        [DllImport("user32.dll")]
        public static extern bool TranslateMessage(ref Message lpMsg);

        [DllImport("kernel32.dll")]
        public static extern Int32 GetCurrentThreadId();

        private IntPtr m_windowHandle;
        private readonly IntPtr HookHandle = IntPtr.Zero;
        private readonly GetMsgProc ProcessMessagesCallback = null;

        /// <summary>
        /// Implements the IDisposable interface. Ensures the unhooking of the windowsHook.
        /// </summary>
        public void Dispose()
        {
            if (HookHandle != IntPtr.Zero)
            {
                UnhookWindowsHookEx(HookHandle);
            }
        }

        /// <summary>
        /// The procedure that will process the current window hook. Modify this procedure to work
        /// with different types of windows hooks. Every time the hooked event is triggered,
        /// the specific window event will passed to this procedure and will be processed.
        /// </summary>
        /// <param name="nCode">The hook code passed to the hook procedure by the hook system.</param>
        /// <param name="wParam">Whether the message has been removed from the queue.</param>
        /// <param name="msg">A pointer to a MSG structure that contains information about the message.</param>
        /// <returns></returns>
        private Int32 ProcessMessages(Int32 nCode, Int32 wParam, ref Message msg)
        {
            if ((nCode == 0) && (wParam == 1) && (msg.HWnd == m_windowHandle))
            {
                //This function is called by the keyboard manager before
                //the message in MSG is returned from GetMessage or
                //PeekMessage. If the hook procedure does not translate
                //WM_KEYDOWN to WM_CHAR, then the key codes returned by your OnKeyDown
                //and OnKeyUp methods may differ in some cases if the
                //SHIFT key is pressed at the same time (ie. pressing
                //Shift+1 should return '!' for a US keyboard).
                TranslateMessage(ref msg);

                switch ((WindowMessage)msg.Msg)
                {
                    case WindowMessage.WM_KEYDOWN:
                        OnKeyDown(new KeyEventArgs((Keys)(int)msg.WParam));
                        break;
                    case WindowMessage.WM_KEYUP:
                        OnKeyUp(new KeyEventArgs((Keys)(int)msg.WParam));
                        break;
                    case WindowMessage.WM_CHAR:
                        OnKeyPress(new KeyPressEventArgs((char)(int)msg.WParam));
                        break;
                }
            }

            return CallNextHookEx(0, nCode, wParam, ref msg);
        }

        public event KeyEventHandler KeyUp;
        protected virtual void OnKeyUp(KeyEventArgs e)
        {
            var key = (Microsoft.Xna.Framework.Input.Keys)e.KeyData;
            // Remove the key from the list if it is there
            if (PressedKeys.Contains(key))
            {
                PressedKeys.Remove(key);
            }

            // Fix imbalance with the arrow keys (pressing up then numpad up would cause it to lock)
            if (e.KeyValue == 33) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad9);//numberpad 9
            else if (e.KeyValue == 34) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad3);//numberpad 3
            else if (e.KeyValue == 35) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad1);//numberpad 1
            else if (e.KeyValue == 36) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad7);//numberpad 7
            else if (e.KeyValue == 37) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad4);//numberpad 4
            else if (e.KeyValue == 38) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad8);//numberpad 8
            else if (e.KeyValue == 39) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad6);//numberpad 6
            else if (e.KeyValue == 40) PressedKeys.Remove(Microsoft.Xna.Framework.Input.Keys.NumPad2);//numberpad 2

            if (KeyUp != null)
            {
                KeyUp(this, e);
            }
        }

        public event KeyEventHandler KeyDown;
        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            var key = (Microsoft.Xna.Framework.Input.Keys)e.KeyData;
            // Check if the key is already added to the list
            // If not add the key
            if (PressedKeys.Contains(key) == false)
            {
                PressedKeys.Add(key);
            }

            if (KeyDown != null)
            {
                KeyDown(this, e);
            }
        }

        public event KeyPressEventHandler KeyPress;
        protected virtual void OnKeyPress(KeyPressEventArgs e)
        {
            if (KeyPress != null)
            {
                KeyPress(this, e);
            }
        }
    }
}
