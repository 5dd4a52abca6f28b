/*
 * Holds the layout data and sprite handles for the character stats bag. Fixed source rectangles
 * mark out pieces of a texture sheet: the paper-doll figure and its background, a three-piece stat
 * frill and an equipment slot. The constructor fetches every sprite from the renderer by name
 * once. It reads the game and renderer from dmUtilities.theGame, so that must already be set up.
 * The bHas flags record which stat bars apply and stay false until something sets them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
public class statsbag
{

    public Vector2 topLeft;
    public Vector2 bottomLeft;

    public Rectangle bagBottomRect;
    public Rectangle bagTopRect;

    public Rectangle bagBackgroundRect;

    /// <summary>
    /// manRect and ladyRect currently cover the same 232x347 area starting at (1, 2).
    /// </summary>
    public Rectangle manRect = new Rectangle(1, 2, 232, 347);
    public Rectangle ladyRect = new Rectangle(1, 2, 232, 347);

    public Rectangle dollBackgroundRect = new Rectangle(2, 699, 222, 223);

    /// <summary>
    /// The three frill pieces are adjacent on the sheet: left covers X 2–29, mid 29–67 and right
    /// 67–94. Together they form one 92-pixel strip, 13 pixels tall, at Y 925.
    /// </summary>
    public Rectangle statFrillLeft = new Rectangle(2, 925, 27, 13);
    public Rectangle statFrillMid = new Rectangle(29, 925, 38, 13);
    public Rectangle statFrillRight = new Rectangle(67, 925, 27, 13);

    /// <summary>
    /// The 56x56 slot image starts at Y 942, just below the frill row, which ends at 938.
    /// </summary>
    public Rectangle dollSlotRect = new Rectangle(2, 942, 56, 56);
		
    public dmSprite spriteBagBack;
    public dmSprite spriteBagTop;
    public dmSprite spriteBagBottom;

    public dmSprite spriteStamina;
    public dmSprite spriteHealth;
    public dmSprite spriteMana;
    public dmSprite spriteIre;
    public dmSprite spriteDeadpulses;

    public dmSprite spriteSkull;
    public dmSprite spriteHideLastDeadpulse;

    public dmSprite spriteStatbarEmpty;
    public dmSprite spriteStatbarFrame;

    public dmSprite spriteXPRibbon;
    public dmSprite spriteXPClip;

    public dmSprite spriteSilverCoin;
    public dmSprite spriteGoldCoin;

    dmGame theGame;
    wg2DRenderer theRenderer;

    /// <summary>
    /// None of these flags are set in the constructor, so all of them start false.
    /// </summary>
    public bool bHasHealth;
    public bool bHasStamina;
    public bool bHasMana;
    public bool bHasIre;
    public bool bHasDeadpulses;

    public Texture2D paperDollTex;

    // ---------------------------------------------------------------------------------------------------

    public statsbag()
    {
        // The renderer is taken from the game object, so both must exist before a statsbag is
        // constructed.
        theGame = dmUtilities.theGame;
        theRenderer = theGame.theRenderer;
			
        // Each sprite is looked up by name only here. The same handles are then kept for the bag's
        // lifetime.
        spriteBagBack = theRenderer.GetSpriteByName("ook_ui_bag_back");
        spriteBagTop= theRenderer.GetSpriteByName("ook_ui_bag_top");
        spriteBagBottom = theRenderer.GetSpriteByName("ook_ui_bag_bottom");

        spriteStamina = theRenderer.GetSpriteByName("ook_ui_bag_staminabar");
        spriteHealth = theRenderer.GetSpriteByName("ook_ui_bag_healthbar");
        spriteMana = theRenderer.GetSpriteByName("ook_ui_bag_manabar");
        spriteIre = theRenderer.GetSpriteByName("ook_ui_bag_irebar");
        spriteDeadpulses = theRenderer.GetSpriteByName("ook_ui_bag_deadpulses");

        spriteXPRibbon = theRenderer.GetSpriteByName("ook_ui_bag_xp_ribbon");
        spriteXPClip = theRenderer.GetSpriteByName("ook_ui_bag_xp_clip");

        spriteSkull = theRenderer.GetSpriteByName("ook_ui_bag_skull");
        spriteHideLastDeadpulse = theRenderer.GetSpriteByName("ook_ui_bag_hide_last_deadpulse");

        spriteStatbarFrame = theRenderer.GetSpriteByName("ook_ui_bag_statbar_frame");
        spriteStatbarEmpty = theRenderer.GetSpriteByName("ook_ui_bag_statbar_empty");

        spriteSilverCoin = theRenderer.GetSpriteByName("ook_ui_bag_silver_coin");
        spriteGoldCoin = theRenderer.GetSpriteByName("ook_ui_bag_gold_coin");
    }
        
    // ---------------------------------------------------------------------------------------------------
		
}
}
