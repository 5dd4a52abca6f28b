/*
 * Models an on/off setting that flips its own stored value and pushes the result into the running
 * game by reflection. ToggleValue writes the new bool into the public dmGame field named by
 * propertyToSetInGame. It then invokes the public dmGame method named by
 * functionToCallInGameOnChange, or plays a click sound when no name is given or no such method is
 * found. ForceSetting and GetValue set and read the value without touching the game.
 */
using System;
using System.Reflection;

namespace DungeonMans
{
    public class GameOption
    {
        public string strOptionText;
        public string strTrue;
        public string strFalse;

        public string propertyToSetInGame;
        public string functionToCallInGameOnChange;

        private bool bCurrentValue;

        public bool ToggleValue()
        {
            
            bCurrentValue = !bCurrentValue;
            Type myType = typeof(dmGame);
            if (!String.IsNullOrEmpty(propertyToSetInGame))
            {
                FieldInfo myItemProp = myType.GetField(propertyToSetInGame);
                // The boxed bool is assigned directly, so the named field must be of type bool.
                myItemProp.SetValue(dmUtilities.theGame, bCurrentValue);
            }

            if (!String.IsNullOrEmpty(functionToCallInGameOnChange))
            {
                // Invoke passes no arguments, so the named method must take no parameters.
                MethodInfo myMethod = typeof(dmGame).GetMethod(functionToCallInGameOnChange);
                if (myMethod != null)
                    myMethod.Invoke(dmUtilities.theGame, null);
                else
                {
                    dmAudio.PlayUIFX("ui_click_02");
                }
            }
            else
            {
                dmAudio.PlayUIFX("ui_click_02");
            }

            return bCurrentValue;
        }

        public void ForceSetting(bool val)
        {
            bCurrentValue = val;
        }

        public bool GetValue()
        {
            return bCurrentValue;
        }   

    }
}
