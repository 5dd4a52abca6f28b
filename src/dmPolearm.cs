/*
 * A weapon subtype of dmWeapon whose only change is that its constructor sets it to require two
 * hands.
 */
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace DungeonMans
{
public class dmPolearm : dmWeapon
{
    public dmPolearm() 
	{
		requiredEquipHands = 2;
	}
}
}
