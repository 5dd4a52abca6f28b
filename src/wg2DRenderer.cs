using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        public wg2DRenderer.TextureInfo baseEnvironmentTexture;
        public wg2DRenderer.TextureInfo specialSnowflakeTexture;
        public inventoryPage ookInventoryPage = new inventoryPage();
        public itemcard ookItemCard = new itemcard();

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        public EvlatroSpriteFont fontCourier;
        public EvlatroSpriteFont fontNyala18;
        public EvlatroSpriteFont fontNyala24;
        public EvlatroSpriteFont fontNyala30;
        public EvlatroSpriteFont fontNyala48;
        public EvlatroSpriteFont fontVerdana18;
        public EvlatroSpriteFont fontXarNormal30;
        public EvlatroSpriteFont fontXarHighlight30;
        public EvlatroSpriteFont fontXarGray30;
        public EvlatroSpriteFont fontStatsNumbers;
        public EvlatroSpriteFont fontStatsText;
        public EvlatroSpriteFont fontStatsTextOutline;
        public EvlatroSpriteFont fontDamage;
        private EvlatroSpriteFont activeFont = null;

        //theGame needs these public so it can communicate with the UI
        public bool bMenuActive = false;

        private float fXScreenPosThisFrame;
        private float fYScreenPosThisFrame;

        public float fCameraXPosition;
        public float fCameraYPosition;
        public float fCameraGoalSpeed = 0;
        public float fCameraCurrentSpeed;
        public bool bCameraInChaseMode;
        public int iCameraXDestination;
        public int iCameraYDestination;

        private float fTileSizeThisFrame;

        public float fWindowXSize;
        public float fWindowYSize;

        /// <summary>
        /// Dimensions of the UI sprite sheet grid, in cells.
        /// </summary>
        private const Int32 UI_SHEET_WIDTH = 6;
        private const Int32 UI_SHEET_HEIGHT = 8;

        public TextureInfo[] m_ListOfTextures;
        public TextureInfo m_DebugTexture;

        private Int32 ui_dialog_textureSourceColumn;
        public Int32[] ui_renderblocks;
        String[] ui_itemInfoString;

        public Int32 ui_iSelectedDialogResponseIndex;

        TextureInfo dialogUI_ItemDisplayBox;

        TextureInfo gameUI_hotbar;
        TextureInfo gameUI_vitals;

        Boolean bUI_DrawShadow;

        TextureInfo m_blueDebugBox;

        TextureInfo ui_spritesheet;

        public Int32 ui_iSkinnyPaperDollSlotNum;
        public Int32 ui_iMainGameMenuSelectedBox;
        public Int32 ui_iFeedbackWindowPage;
        public string[] ui_strFeedbackCategories;
        public Boolean ui_bEndGameFeedback;
        public Int32 ui_iSelectedFeedbackType;
        public Int32 ui_iSecondFeedbackPageWindowIndex;
        public Int32 ui_Options_SelectedOption;
        public Int32 ui_SelectedStartMenuOption;
        public MasteryLeftColumnTab[] masteryColumnTabs;
        public Int32 iMasteryColumnIndex;
        public Vector2 vSelectedMasteryPosition;
        public Boolean bMasteryMenu_InMasteryColumn = true;
        public Boolean bPerkSelectButtonPressed;

        public List<GameOption> optionsList = new List<GameOption>();

        TextureInfo missingTexture;

        Texture2D fowSmallTexture;
        Rectangle fowSmallRect;
        Color[] fowColorArray;
        Color[] fowSmoothDestColorArray;
        Color[] fowSmoothOriginColorArray;
        Color[] fowMix;

        dmVertex_QuadBeam uiQuad;

        public Texture2D texQuadExplosionRay = null;
        public Texture2D texQuadBeam = null;
        public Texture2D texExplosionCore = null;

        public Boolean bShowDebugSpriteBorder;
        public Boolean bDrawWithSubmergeGradient;

        /// <summary>
        /// Cursor blink period in seconds.
        /// </summary>
        public float fCursorBlinkTime = 0.5f;

        private Int32 iNumberOfTextures = 0;

        private float m_xPixelPos;
        private float m_yPixelPos;

        private dmSprite[] m_ListOfSprites;

        private List<dmAnimation> m_ListOfAnims;

        private dmGame theGame;
        public dmVertexParticleManager theVertexParticleManager;

        // For drawing XP awards (ex. +2xp) when we have multiple XP awards we're drawing
        public Int32 iXModToStringFromCoinSprite = 0;

        /// <summary>
        /// Mid-grey at full alpha. Multiplying by it halves each colour channel.
        /// </summary>
        public Color unlitColor = new Color(128, 128, 128, 255);
        public Color dungeonBGColor = Color.Aqua;
        public Color currentLineDrawColor = new Color(14, 14, 14);

        public Boolean bUseSectionOfWordWrappedString;
        public Int32 iXPAwardCounters;
        public Vector2 vecXPLoc;
        public float fXPAwardFloatTimer;

        private Rectangle screenPosRect;
        private Rectangle textureRect;
        private char[] choppedString;
        private string m_drawStringChar;

        public statsbag vitalsBackpack;

        /// <summary>
        /// Returns false, drawing nothing, for a missing tile or one that isn't a wall. Callers can
        /// use the result to try other tile kinds.
        /// </summary>
        private Boolean DrawOokWallTile(int iTileNum, int xPixelPos, int yPixelPos)
        {
            wgWorldData levelData = theGame.theCurrentLevel;
            WorldTile whichTile = levelData.GetTile(iTileNum);
            if (whichTile == null)
                return false;
            if (!whichTile.IsWall())
                return false;

            //  Tile foundation - draw dark tile base
            int iTileTerrain = levelData.genData.terrainTextureIDs[(int)whichTile.iTerrain];
            // A nonzero per-tile texture index replaces the terrain lookup. It indexes
            // m_ListOfTextures directly, not terrainTextureIDs.
            if (whichTile.iSpecialSnowflakeTexture != 0)
                iTileTerrain = whichTile.iSpecialSnowflakeTexture;
            TextureInfo theTexture = this.m_ListOfTextures[iTileTerrain];

            Rectangle sourceRect = new Rectangle(0, 0, 64, 64);
            Rectangle destRect = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            // Every tile drawer shares this warm tint while a menu is open, so the level looks
            // dimmed behind it. Change all of them together.
            Color colorToUse = (bMenuActive) ? new Color(224, 168, 148, 255) : Color.White;

            // Origin
            Vector2 originVec = new Vector2(0.0f, 0.0f);

            // Tiles with a bottom wall style or their own texture draw as one full 64x64 piece.
            // Only the rest are split into left and right halves.
            if (whichTile.bottomWallStyle != WorldTile.ookBottomWallStyle.none || whichTile.iSpecialSnowflakeTexture != 0)
            {
                sourceRect = whichTile.rectOokWall;
                spriteBatch.Draw(theTexture.Texture, destRect, sourceRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 1.0f);
            }
            else
            {
                // This is where we do the special corner-wall drawing for three-sides of a wall
                Rectangle leftWallRect = new Rectangle(0, 0, 32, 64);
                Rectangle rightWallRect = new Rectangle(0, 0, 32, 64);
                destRect.Width = (int)(32);

                Texture2D leftWallTexture = theTexture.Texture;
                Texture2D rightWallTexture = theTexture.Texture;

                // Each half can come from a neighbouring wall's terrain. TT_NULL keeps the tile's
                // own texture for that half.
                if (whichTile.leftWallTerrain != TerrainType.TT_NULL)
                {
                    // The wall terrain enum value is cast and used as an index into
                    // terrainTextureIDs, so its values must stay valid indices there.
                    leftWallTexture = (this.m_ListOfTextures[levelData.genData.terrainTextureIDs[(int)whichTile.leftWallTerrain]]).Texture;
                }
                if (whichTile.rightWallTerrain != TerrainType.TT_NULL)
                {
                    rightWallTexture = (this.m_ListOfTextures[levelData.genData.terrainTextureIDs[(int)whichTile.rightWallTerrain]]).Texture;
                }

                leftWallRect = whichTile.rectOokLeftWallHalf;
                rightWallRect = whichTile.rectOokRightWallHalf;
                destRect.Width = (int)(32);

                spriteBatch.Draw(leftWallTexture, destRect, leftWallRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 1.0f);
                // The right half starts 32 pixels to the right of the left half, which fills the
                // 64-pixel cell.
                destRect.X = destRect.X + 32;
                spriteBatch.Draw(rightWallTexture, destRect, rightWallRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 1.0f);
            }

            return true;
        }

        /// <summary>
        /// Returns false for a missing tile or one the level does not report as floor.
        /// </summary>
        private Boolean DrawOokFloorTile(int iTileNum, int xPixelPos, int yPixelPos)
        {
            wgWorldData levelData = theGame.theCurrentLevel;
            WorldTile whichTile = levelData.GetTile(iTileNum);
            if (whichTile == null)
                return false;
            if (!levelData.IsFloorTile(whichTile))
                return false;

            //  Tile foundation - draw dark tile base
            int iTileTerrain = levelData.genData.terrainTextureIDs[(int)whichTile.iTerrain];
            Texture2D theTexture = null;
            if (whichTile.iSpecialSnowflakeTexture != 0)
            {
                theTexture = (this.m_ListOfTextures[whichTile.iSpecialSnowflakeTexture]).Texture;
            }
            else
            {
                theTexture = (this.m_ListOfTextures[iTileTerrain]).Texture;
            }

            Rectangle sourceRect = whichTile.rectOokFloor;
            Rectangle destRect = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            Color colorToUse = (bMenuActive) ? new Color(224, 168, 148, 255) : Color.White;

            // A bannered floor takes the banner tint in place of the menu tint, even when a menu
            // is open.
            if (whichTile.iBannerCount > 0)
                colorToUse = whichTile.bannerTintColor;

            // Origin
            Vector2 originVec = new Vector2(0.0f, 0.0f);
            SpriteEffects eFlip = SpriteEffects.None;
            // Mirroring is horizontal only. With a zero origin and no rotation, the tile stays in
            // the same cell.
            if (whichTile.bMirrorFloorTile)
                eFlip = SpriteEffects.FlipHorizontally;
            spriteBatch.Draw(theTexture, destRect, sourceRect, colorToUse, 0.0f, originVec, eFlip, 1.0f);

            return true;
        }

        private Boolean DrawOokPathTileOverFloor(int iTileNum, int xPixelPos, int yPixelPos)
        {
            wgWorldData levelData = theGame.theCurrentLevel;
            WorldTile whichTile = levelData.GetTile(iTileNum);
            if (whichTile == null)
                return false;
            if (!levelData.IsFloorTile(whichTile))
                return false;

            // The path overlay uses pathTerrain, not iTerrain. It draws over a floor tile and
            // skips the per-tile texture override.
            int iTileTerrain = levelData.genData.terrainTextureIDs[(int)whichTile.pathTerrain];
            TextureInfo theTexture = this.m_ListOfTextures[iTileTerrain];

            // Source is one of several floors or walls in the terrain texture
            // Dest is where on the screen this one tile will go

            Rectangle sourceRect = new Rectangle(0, 0, 64, 64);
            Rectangle destRect = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            Color colorToUse = (bMenuActive) ? new Color(224, 168, 148, 255) : Color.White;

            // Origin
            Vector2 originVec = new Vector2(0.0f, 0.0f);

            // This reuses the wall source rects (rectOokWall and the halves) for the path texture,
            // so path art must follow the wall sheet layout.
            if (whichTile.bottomWallStyle != WorldTile.ookBottomWallStyle.none)
            {
                sourceRect = whichTile.rectOokWall;
                // A layer depth of 0.9999 sorts just off the 1.0 used by walls and floors, so
                // under a depth-sorted batch the path lands on the floor layer in a fixed order.
                spriteBatch.Draw(theTexture.Texture, destRect, sourceRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 0.9999f);
            }
            else
            {
                // This is where we do the special corner-wall drawing for three-sides of a wall
                Rectangle leftWallRect = new Rectangle(0, 0, 32, 64);
                Rectangle rightWallRect = new Rectangle(0, 0, 32, 64);
                destRect.Width = (int)(32);

                Texture2D leftWallTexture = theTexture.Texture;
                Texture2D rightWallTexture = theTexture.Texture;

                if (whichTile.leftWallTerrain != TerrainType.TT_NULL)
                {
                    leftWallTexture = (this.m_ListOfTextures[levelData.genData.terrainTextureIDs[(int)whichTile.leftWallTerrain]]).Texture;
                }
                if (whichTile.rightWallTerrain != TerrainType.TT_NULL)
                {
                    rightWallTexture = (this.m_ListOfTextures[levelData.genData.terrainTextureIDs[(int)whichTile.rightWallTerrain]]).Texture;
                }

                leftWallRect = whichTile.rectOokLeftWallHalf;
                rightWallRect = whichTile.rectOokRightWallHalf;
                destRect.Width = (int)(32);

                spriteBatch.Draw(leftWallTexture, destRect, leftWallRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 0.9999f);
                destRect.X = destRect.X + 32;
                spriteBatch.Draw(rightWallTexture, destRect, rightWallRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 0.9999f);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the tile is missing or has no hanging edge style.
        /// </summary>
        private Boolean DrawOokHangingEdgeTile(int iTileNum, int xPixelPos, int yPixelPos)
        {
            wgWorldData levelData = theGame.theCurrentLevel;
            WorldTile whichTile = levelData.GetTile(iTileNum);
            if (whichTile == null)
                return false;
            if (whichTile.hangingWallEdgeStyle == WorldTile.ookTopWallStyle.none)
                return false;

            Rectangle sourceRect = whichTile.rectOokHangingWall;
            Rectangle destRect = new Rectangle(xPixelPos, yPixelPos, 64, 64);

            // The hanging edge takes its texture from the tile to the south when there is one, so
            // it matches the wall face below it. Without a southern neighbour it falls back to the
            // tile's own terrain.
            int iTileTerrain = levelData.genData.terrainTextureIDs[(int)whichTile.iTerrain];
            WorldTile otherTile = levelData.GetTileNeighbor(whichTile, CompassDirection.CD_S);
            if (otherTile != null)
            {
                iTileTerrain = levelData.genData.terrainTextureIDs[(int)otherTile.iTerrain];
            }

            Texture2D theTexture = (this.m_ListOfTextures[iTileTerrain]).Texture;

            // Source is one of several floors or walls in the terrain texture
            // Dest is where on the screen this one tile will go
            Color colorToUse = (bMenuActive) ? new Color(224, 168, 148, 255) : Color.White;

            Vector2 originVec = new Vector2(0.0f, 0.0f);

            // A layer depth of 0.0 is the other end of the range from the tiles' 1.0, so under a
            // depth-sorted batch the edge draws over them.
            spriteBatch.Draw(theTexture, destRect, sourceRect, colorToUse, 0.0f, originVec, SpriteEffects.None, 0.0f);
            return true;
        }

        private Texture2D pixelShaderBuffer; 
        private Texture2D miniHealthBarTexture;
        private Texture2D alphaCarvingTexture;
        private Texture2D iconTexture;
        public Effect fowScribbleShader;
        public Effect vitalsShader;
        public Effect VPS_Effect ;
        public Effect swampSubmergeShader;
        public Effect edgeShader;

        public BasicEffect quadLaserEffect;

        RenderTarget2D unexploredOverworldRT;
        RenderTarget2D fowCutoutRT;
        RenderTarget2D overworldGroundRT;
        RenderTarget2D preShaderBufferRT;
        RenderTarget2D jankStretchTestRT;

        public dmSprite sprite_swampRipple;
        public dmSprite sprite_backButton;
        public dmSprite sprite_characterSheet;
        public dmSprite sprite_armorer;
        public dmSprite sprite_skills_and_masteries_pullout;
        public dmSprite sprite_open_menu_button;
        public dmSprite sprite_dangerTile;

        public Boolean bDebugBlendFOWHasBeenSet = false;

        public Boolean bUseForcedDrawSortValue = false;
        public float fForcedDrawSortValue = 0.0f;

        public Boolean bForceDropShadows = false;
        public Boolean bLockStringColor = false;
        public Boolean bFadeTextWindow = false;

        public float spriteFont_SpacingAdjustment;

        public Color fadeColor;

        public int[] overworldTerrainTextureIDs;

        public PaperDollPosition[] dollPositions;
        public PaperDollPosition currentDollPosition;

        public GameMenuTab[] gmtArray;
        public GameMenuTabInfo selectedTab = new GameMenuTabInfo();

        /// <summary>
        /// Pixel bounds of the game menu panel on screen.
        /// </summary>
        public int GAME_MENU_LEFT = 38;
        public int GAME_MENU_RIGHT = 543;
        public int GAME_MENU_TOP = 152;
        public int GAME_MENU_BOTTOM = 605;

#if ITEM_TEMPLATE_FILTERS
        #region Sorting stuff

        /// <summary>
        /// Matches mastery items, one of three filters kept for sorting inventory lists.
        /// </summary>
        private static Predicate<dmInventoryListItemHolder> bm = delegate(dmInventoryListItemHolder dilh)
        {
            return (dilh.itemTemplate.iTemplateType == (int)ItemTemplateTypes.OBJECT_DUNGEONMAN_MASTERY);
        };

        /// <summary>
        /// Matches currency items.
        /// </summary>
        private static Predicate<dmInventoryListItemHolder> bn = delegate(dmInventoryListItemHolder dilh)
        {
            return (dilh.itemTemplate.iTemplateType == (int)ItemTemplateTypes.OBJECT_DUNGEONMAN_CURRENCY);
        };

        /// <summary>
        /// Matches items whose object subtype is 1.
        /// </summary>
        private static Predicate<dmInventoryListItemHolder> bo = delegate(dmInventoryListItemHolder dilh)
        {
            return (dilh.itemTemplate.eObjectSubType == 1);
        };
        #endregion
#endif

        #region Drawing stuff

        public void TileTextureOverArea(Texture2D tex, Rectangle source, Rectangle target)
        {
            Rectangle calculatedTarget;
            Rectangle calculatedSource = source;
            // Steps by whole source widths; the last column is clipped so nothing spills past the
            // right edge. Example: target width 150 with a 64-wide source gives columns at 0, 64
            // and 128, and the last one is trimmed to 22.
            for (int x = 0; x < target.Width; x += source.Width)
            {
                for (int y = 0; y < target.Height; y += source.Height)
                {
                    calculatedSource = source;

                    calculatedTarget = new Rectangle(target.X + x, target.Y + y, source.Width, source.Height);

                    if (calculatedTarget.X + source.Width > target.X + target.Width)
                    {
                        // Shrinks the destination and the source by the same amount, so the
                        // partial tile shows the left part of the source at 1:1 scale instead of
                        // squashing the whole source into it.
                        calculatedTarget.Width -= (calculatedTarget.X + source.Width) - (target.X + target.Width);
                        calculatedSource.Width = calculatedTarget.Width;
                    }

                    // Same trim for the bottom row. Example: target height 100 with a 64-tall
                    // source gives a last row 36 tall.
                    if (calculatedTarget.Y + source.Height > target.Y + target.Height)
                    {
                        calculatedTarget.Height -= (calculatedTarget.Y + source.Height) - (target.Y + target.Height);
                        calculatedSource.Height = calculatedTarget.Height;
                    }
                    // Draws in white, so this path never picks up the menu tint the tile drawers
                    // use.
                    this.spriteBatch.Draw(tex, calculatedTarget, calculatedSource, Color.White);
                }
            }
        }

        #endregion
    }
}
