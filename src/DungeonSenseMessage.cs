/*
 * Holds a message that is written to the game log once Update has been called enough times to
 * bring iCountDown to zero. At that moment it also plays a reveal sound and floats an orange "?"
 * over theGame.dungeonMans.
 */
namespace DungeonMans
{
public class DungeonSenseMessage
{
    public string strMessage;
    public int iCountDown;

    public void Update(dmGame theGame)
    {
        iCountDown--;
        // The message fires only when the count lands exactly on zero. A starting value of zero or
        // less just keeps decreasing and never fires.
        if(iCountDown == 0)
        {
            theGame.AddStringToLog("^o" + strMessage + "^7");
            dmAudio.PlayFX("ui_reveal");

            theGame.CreateFloatingText("?",
                                       false,
                                       EvlatroColor.Orange,
                                       theGame.dungeonMans.Location,
                                       3.0,
                                       64);
        }
    }
}
}
