/*
 * Draws the hero's character sheet panel and loads the renderer's resources: fonts, shaders,
 * render targets, textures, sprites and animations. The constructor derives sizes and buffers from
 * the preferred back buffer size. LoadTextures fills m_ListOfTextures in one of two ways: it scans
 * Content/Textures and writes texmap.dat, or it reads texmap.dat through defCompiler, appends
 * files the map lacks, and rewrites it. Sprite and animation definitions are parsed into
 * theGame.entityDefs, turned into dmSprite and dmAnimation entries, then cleared. Sprites resolve
 * their texture IDs by name against the texture list, so textures must be loaded first. Name
 * lookups scan linearly.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {     
        /// <summary>
        /// Lays out the character sheet from (xCorner, yCorner). bSkinny swaps the name parchment
        /// box for two offset light boxes and moves the damage columns right. The vitals, stats,
        /// defenses and hit rows run down one cursor, with labels at its X and values 115 px to the
        /// right. The damage block is then placed at fixed offsets from the corner.
        /// </summary>
        public void ui_DrawCharacterInformation(int xCorner, int yCorner, bool bSkinny)
        {
            dmHero hero = theGame.dungeonMans;
            // Every defense, hit, damage and spell-power number drawn below comes from this cached
            // battle data, not from the hero directly.
            CachedBattleData showCachedData = hero.GetBattleData();
            bool bTwoHand = false;
            // bTwoHand needs three things: the 4096 bit of proficientEquippableTypes is set, and
            // the offhand slot holds a dmWeapon that is not a dmWizardStaff. That weapon must also
            // be a different object from the mainhand item, so the same reference in both slots
            // does not count as a second weapon. When true, it adds the offhand hit row and the
            // offhand damage column.
            if ((hero.proficientEquippableTypes & 4096ul) != 0)
            {
                dmItem offhand = hero.equippedItems[(int)EquipLocation.EQUIPLOC_Offhand];
                if (offhand != null && offhand != hero.equippedItems[(int)EquipLocation.EQUIPLOC_Mainhand] &&
                    offhand is dmWeapon && !(offhand is dmWizardStaff))
                    bTwoHand = true;
            }
            // A non-null ranged slot adds the ranged hit row and the ranged damage column.
            bool bRanged = false;
            if (hero.equippedItems[(int)EquipLocation.EQUIPLOC_Ranged] != null)
                bRanged = true;                

            SetActiveFont(fontNyala48);
            // This flag is set here and not reset anywhere in this method.
            bForceDropShadows = true;
            string heroName = hero.GetHeroNameAndTitle();
            string[] nameEntries;
            if (!bSkinny)
            {                
                DrawParchmentBox(xCorner, yCorner, 15, 14);
                SetActiveFont(fontNyala24);
                // Reading nameEntries[1] needs at least one comma in the name-and-title string;
                // with none, the index is out of range. Text after a second comma is not drawn.
                nameEntries = heroName.Split(new char[] { ',' });
                DrawString(nameEntries[0], new Vector2(xCorner + 24, yCorner + 24), Color.White);
                DrawString(nameEntries[1], new Vector2(xCorner + 16, yCorner + 48), Color.White);
            }

            // Both branches move yCorner down by 64. Every later position, including the damage
            // block at yCorner + 408, is therefore measured from the shifted corner.
            if (bSkinny)
            {
                SetActiveFont(fontNyala18);
                DrawLightBox(xCorner + 288, yCorner, 6, 14);
                DrawLightBox(xCorner + 128, yCorner + 448, 11, 8);
                yCorner += 64;
            }
            else
            {
                SetActiveFont(fontNyala18);
                DrawLightBox(xCorner, yCorner + 448, 15, 4);
                yCorner += 64;
            }

            // drawPos is the running cursor for the left column; each row adds iLineLength to Y,
            // and value columns are reached by a temporary +115 on X.
            Vector2 drawPos = new Vector2(xCorner + 24, yCorner + 12);
            Vector2 tempDrawPos = drawPos;
            tempDrawPos.X += 160;
            string testString = "";
            testString += "";
            DrawWordWrappedString(testString, tempDrawPos, (int)tempDrawPos.X + 280);

            string outputString = "";
            // Row height in pixels; each drawn row and each blank gap between sections adds this
            // to drawPos.Y.
            int iLineLength = 18;
            outputString = "" + hero.health.ToString() + " / " + hero.maxHealth.ToString();
            DrawString(outputString, drawPos, Color.White);
            drawPos.Y += iLineLength;

            // The stamina, mana and class-feature rows are each drawn only when they apply. When
            // one is skipped, every row below moves up by 18 px.
            if (hero.maxStamina > 0)
            {
                outputString = "^3߭ Ș ੳ ^7 " + hero.stamina.ToString() + " / " + hero.maxStamina.ToString();
                DrawString(outputString, drawPos, Color.White);
                drawPos.Y += iLineLength;
            }

            if (hero.maxMana > 0)
            {
                outputString = "^5\u0A53 \u0600 Ƨ ੳ ^7 " + hero.mana.ToString() + " / " + hero.maxMana.ToString();
                DrawString(outputString, drawPos, Color.White);
                drawPos.Y += iLineLength;
            }

            // The deadpulses row depends only on bit 2 of enabledClassFeatures, not on any max
            // value.
            if ((hero.enabledClassFeatures & 2) != 0)
            {
                outputString = "^pׅ Ō ࠖ ǟ ੳ ^7 " + hero.GetDeadpulses().ToString() + " / " + hero.GetMaxDeadpulses().ToString();
                DrawString(outputString, drawPos, Color.White);
                drawPos.Y += iLineLength;
            }

            // DRAW STATS
            drawPos.Y += iLineLength;
            // One DrawStat row for each CharacterStat value below CS_MAX, with 115 as the label
            // width, so the stat values line up with the defense values below.
            for (int i = 0; i < (int)CharacterStat.CS_MAX; ++i)
            {
                DrawStat((int)drawPos.X, (int)drawPos.Y, 115, (CharacterStat)i);
                drawPos.Y += iLineLength;
            }

            // DRAW DEFENSES
            drawPos.Y += iLineLength;
            // Each defense row draws its label, steps X right by 115 for the value, then steps
            // back by 115 so the next row starts again at the left column.
            outputString = "Ҩ ۑ ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iArmor.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            outputString = "֕ ӌ ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iBlock.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            outputString = "\u09CA ঁ ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iDodge.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            outputString = "ҷ ս ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iParry.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            // The blank gap before the hit rows; the melee hit row itself does not advance Y
            // afterwards.
            drawPos.Y += iLineLength;
            // The label characters here come from the x and y of a StubbornTranslator vector cast
            // to char, rather than from a fixed string like the rows above.
            outputString = ((char)StubbornTranslator.vMeleeHit.x) + " " + ((char)StubbornTranslator.vMeleeHit.y) + " ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iMeleeHit.ToString(), drawPos, Color.White);
            drawPos.X -= 115;

            // The offhand and ranged hit rows add iLineLength before drawing, not after. So
            // whether or not they appear, the cursor ends on the last hit row drawn.
            if (bTwoHand)
            {
                drawPos.Y += iLineLength;
                outputString = ((char)(int)StubbornTranslator.vMeleeOffhandHit.x) + " " + ((char)(int)StubbornTranslator.vMeleeOffhandHit.y) + " ੳ ";
                DrawString(outputString, drawPos, Color.White);
                drawPos.X += 115;
                DrawString(showCachedData.iOffhandMeleeHit.ToString(), drawPos, Color.White);
                drawPos.X -= 115;
            }

            if (bRanged)
            {
                drawPos.Y += iLineLength;
                outputString = ((char)(int)StubbornTranslator.vRangedHit.x) + " " + ((char)(int)StubbornTranslator.vRangedHit.y) + " ੳ ";
                DrawString(outputString, drawPos, Color.White);
                drawPos.X += 115;
                DrawString(showCachedData.iRangedHit.ToString(), drawPos, Color.White);
                drawPos.X -= 115;
            }

            // Two advances are needed because the hit rows leave the cursor on their own line: the
            // first moves past the last hit row and the second leaves a blank gap.
            drawPos.Y += iLineLength;
            drawPos.Y += iLineLength;
            outputString = ((char)StubbornTranslator.vDefenseArmor.x) + " " + ((char)StubbornTranslator.vDefenseArmor.y) + " ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iDefeatArmor.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            outputString = ((char)StubbornTranslator.vDefenseBlock.x) + " " + ((char)StubbornTranslator.vDefenseBlock.y) + " ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iDefeatBlock.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            outputString = ((char)StubbornTranslator.vDefenseParry.x) + " " + ((char)StubbornTranslator.vDefenseParry.y) + " ੳ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.X += 115;
            DrawString(showCachedData.iDefeatParry.ToString(), drawPos, Color.White);
            drawPos.X -= 115;
            drawPos.Y += iLineLength;

            // finally..
            // draw damage        
            int iWeaponCount = 0;
            // The damage block ignores the running cursor and uses absolute offsets: X = xCorner +
            // 30, or + 168 when skinny, and Y = yCorner + 408. Each column draws a label, then its
            // number 22 px lower in the 48 font, and switches back to the 18 font.
            drawPos.X = xCorner + 30;
            if (bSkinny)
                drawPos.X = xCorner + 168;
            drawPos.Y = yCorner + 384 + 24;

            outputString = "Ĩ ҇ ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.Y += 22.0f;
            SetActiveFont(fontNyala48);
            DrawString(showCachedData.iMainHandAverageDamage.ToString(), drawPos, Color.White);
            SetActiveFont(fontNyala18);

            // Each extra column moves 96 px right and returns Y to the top row; iWeaponCount
            // counts the columns drawn after the main hand.
            if (bTwoHand)
            {
                drawPos.X += 96;
                drawPos.Y = yCorner + 384 + 24;
                outputString = "ȕ ҇ ";
                DrawString(outputString, drawPos, Color.White);
                drawPos.Y += 22.0f;
                SetActiveFont(fontNyala48);
                DrawString(showCachedData.iOffHandAverageDamage.ToString(), drawPos, Color.White);
                SetActiveFont(fontNyala18);
                iWeaponCount++;
            }

            if (bRanged)
            {
                // In the skinny layout, when the offhand column already exists, ranged wraps to a
                // second line at (xCorner + 168, yCorner + 472). Traced for skinny with both
                // weapons: main hand at 168, offhand at 264, ranged wrapped to 168 on the lower
                // line.
                if (iWeaponCount == 1 && bSkinny != false)
                {
                    drawPos.X = xCorner + 168;
                    drawPos.Y = yCorner + 384 + 24 + 64;
                }
                else
                {
                    drawPos.X += 96;
                    drawPos.Y = yCorner + 384 + 24;
                }
                outputString = "ॡ ݏ ";
                DrawString(outputString, drawPos, Color.White);
                drawPos.Y += 22.0f;
                SetActiveFont(fontNyala48);
                DrawString(showCachedData.iRangedAverageDamage.ToString(), drawPos, Color.White);
                SetActiveFont(fontNyala18);
                iWeaponCount++;
            }

            // Spell power placement: skinny with one extra column goes to (168, +472); skinny with
            // two goes to (264, +472); otherwise it takes the next column on the top row. Traced:
            // skinny with only ranged puts ranged at 264 on top and spell power at 168 below. Wide
            // with both weapons gives columns at 30, 126, 222 and 318.
            if (iWeaponCount == 1 && bSkinny != false)
            {
                drawPos.X = xCorner + 168;
                drawPos.Y = yCorner + 384 + 24 + 64;
            }
            else if (iWeaponCount == 2 && bSkinny != false)
            {
                drawPos.X = xCorner + 168 + 96;
                drawPos.Y = yCorner + 384 + 24 + 64;
            }
            else
            {
                drawPos.X += 96;
                drawPos.Y = yCorner + 384 + 24;
            }
            outputString = "\u0600 ա ͦ Ș ";
            DrawString(outputString, drawPos, Color.White);
            drawPos.Y += 22.0f;
            SetActiveFont(fontNyala48);
            DrawString(showCachedData.iSpellPower.ToString(), drawPos, Color.White);
            SetActiveFont(fontNyala18);
        }

        /// <summary>
        /// Returns whatever font the last SetActiveFont call stored.
        /// </summary>
        public EvlatroSpriteFont GetActiveFont() { return activeFont; }
        public float fCameraAccelerationRate = 4;
        public bool bFadeMode = true;
        /// <summary>
        /// Sizes come from the preferred back buffer values, not the live device. With 1280 by 720,
        /// the menu bounds are left 64, right 1216, top 72 and bottom 684. ui_renderblocks gets one
        /// entry per 32 px cell: 40 × 22.5 = 900.
        /// </summary>
        public wg2DRenderer(dmGame _theGame, GraphicsDeviceManager _graphics)
        {
            theGame = _theGame;
            graphics = _graphics;
            // initalize vertexparticlemanager
            theVertexParticleManager = new dmVertexParticleManager();
            // The particle manager receives this renderer before the window sizes below are
            // assigned.
            theVertexParticleManager.Initialize(theGame, this);
            fWindowXSize = graphics.PreferredBackBufferWidth;
            fWindowYSize = graphics.PreferredBackBufferHeight;
            iNumberOfTextures = 0;
            dungeonBGColor = Color.Black; // we do this so we can x-ray the background/whatever is below the dungeon level.
            unlitColor = Color.SlateGray;
            // The array must exist before SetupPaperDoll runs, since that call fills it with one
            // entry per ArtLayer below AL_MAX.
            dollPositions = new PaperDollPosition[(int)ArtLayer.AL_MAX];
            SetupPaperDoll(); // setup dollPositions where the equipment paperdoll sprites on the left side of the screen are.
            SetupGameMenuTabs();
            // These bounds depend on fWindowXSize and fWindowYSize assigned above, so they must
            // stay after those lines.
            GAME_MENU_LEFT = (int)(fWindowXSize * 0.05f);
            GAME_MENU_RIGHT = (int)(fWindowXSize * 0.95f);
            GAME_MENU_TOP = (int)(fWindowYSize * 0.1f);
            GAME_MENU_BOTTOM = (int)(fWindowYSize * 0.95f);

            choppedString = new char[2048];
            overworldTerrainTextureIDs = new int[(int)TerrainType.TT_MAX];
            ui_renderblocks = new int[(int)(fWindowXSize / 32f * (fWindowYSize / 32f))];
            ui_itemInfoString = new string[24];
        }

        /// <summary>
        /// The content pipeline is tried first. If it throws for any reason, the raw file
        /// Content/&lt;path&gt;.png is opened and read with Texture2D.FromStream. When that file
        /// does not exist either, the returned TextureInfo keeps the name but has a null Texture,
        /// which LoadSingleTexture reports as "notexture". Name is always the path passed in.
        /// </summary>
        private TextureInfo CreateTextureInfo(string path)
        {
            TextureInfo ti;
            ti = new TextureInfo();
            string assetPath = path;

            ti.Name = assetPath;
            try
            {
                ti.Texture = theGame.Content.Load<Texture2D>(assetPath);
            }
            catch
            {
                // For a path "textures/x", this looks for "Content/textures/x.png".
                string fullPath = "Content/" + path + ".png";
                if (!(System.IO.File.Exists(fullPath)))
                    return ti;
                System.IO.FileStream writeStream = System.IO.File.Open(fullPath, System.IO.FileMode.Open);
                ti.Texture = Texture2D.FromStream(graphics.GraphicsDevice, writeStream);
                writeStream.Close();
            }
            return ti;
        }

        /// <summary>
        /// Unloads all pipeline content, then rebuilds everything. There are fresh arrays for 512
        /// textures and 1024 sprites, plus fonts, shaders, render targets, the texture list,
        /// sprites and animations. Order matters: fonts come before SetActiveFont, the texture list
        /// before any GetTextureByName, and the sprites before GetSpriteByName.
        /// </summary>
        public void LoadTextures()
        {
            theGame.Content.Unload();
            m_ListOfTextures = new TextureInfo[512];
            m_ListOfSprites = new dmSprite[1024];

            // pixelShaderBuffer is sized from the device's actual presentation parameters, while
            // the render targets below use fWindowXSize and fWindowYSize.
            int meow = graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int meow2 = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
            pixelShaderBuffer = new Texture2D(graphics.GraphicsDevice, meow, meow2);

            fontNyala18 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\nyala18"));
            fontCourier = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\nyala18"));
            fontNyala24 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\nyala24"));
            fontNyala30 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\nyala30"));
            fontNyala48 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\nyala48"));
            fontVerdana18 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\verdana18"));
            fontXarNormal30 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\xar30_normal"));
            fontXarHighlight30 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\xar30_hi"));
            fontXarGray30 = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\xar30_gray"));
            fontStatsNumbers = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\stats_numbers"));
            fontStatsText = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\stats_text"));
            fontStatsTextOutline = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\stats_text_outline"));
            fontDamage = new EvlatroSpriteFont(theGame.Content.Load<SpriteFont>("SpriteFont\\damagefont"));

            SetActiveFont(fontNyala18);
            fowScribbleShader = theGame.Content.Load<Effect>("FX\\fow_scribble");
            vitalsShader = theGame.Content.Load<Effect>("FX\\healthbar");
            swampSubmergeShader = theGame.Content.Load<Effect>("FX\\swamp_gradient");
            edgeShader = theGame.Content.Load<Effect>("FX\\edge_detection");

            // A 1 by 1 texture holding a single fully transparent pixel.
            alphaCarvingTexture = new Texture2D(graphics.GraphicsDevice, 1, 1);
            Color[] alphaCarvingTextureBaseColor = new Color[1];
            alphaCarvingTextureBaseColor[0] = new Color(0, 0, 0, 0);
            alphaCarvingTexture.SetData(alphaCarvingTextureBaseColor);
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);

            CreateRenderTargets();

            // The presence of texmap.dat picks the loading path. The directory scan creates the
            // file, and the data-file path rewrites it after loading, so the next run reads the
            // map.
            string texPath = dmUtilities.GetBaseDirectory() + "texmap.dat";
            if (System.IO.File.Exists(texPath) == false)
                iNumberOfTextures = LoadTexturesFromDirectory(0);
            else
                iNumberOfTextures = LoadTexturesFromDataFile();

            // GetTextureByName returns missingTexture on a miss. missingTexture is only assigned
            // on the last line of this group, so a miss above it returns whatever that field held
            // before.
            m_DebugTexture = GetTextureByName("textures/debug");
            m_blueDebugBox = GetTextureByName("textures/blue_debug_box");
            dialogUI_ItemDisplayBox = GetTextureByName("textures/item_frame");
            gameUI_hotbar = GetTextureByName("textures/temp_hotbar");
            gameUI_vitals = GetTextureByName("textures/temp_vitals");
            ui_spritesheet = GetTextureByName("textures/ui_parts");
            baseEnvironmentTexture = GetTextureByName("textures/ook_crypt_environment");
            iconTexture = GetTextureByName("textures/power_icons").Texture;
            miniHealthBarTexture = GetTextureByName("textures/ook_paper_doll").Texture;
            missingTexture = GetTextureByName("textures/missing_texture");

            int iSpriteNum = 0;
            // hero data file now also holds sprite and anim information, so we must look there.
            string[] filePaths = System.IO.Directory.GetFiles("Content/SpriteData/");
            // Every file in SpriteData is parsed, but from HeroData only paths containing ".hero".
            // Both feed entityDefs before a single sprite build, so hero files can define sprites
            // too.
            foreach (string s in filePaths)
            {
                theGame.parser.ReadAFile(s, ref theGame.entityDefs);
            }
            filePaths = System.IO.Directory.GetFiles("Content/HeroData/");
            foreach (string s in filePaths)
            {
                if (s.Contains(".hero"))
                    theGame.parser.ReadAFile(s, ref theGame.entityDefs);
            }
            BuildSpriteFromLoadedEntityDefs(ref iSpriteNum);
            // Clearing here keeps the sprite definitions from being built again as animations when
            // the anim files are parsed into the same dictionary.
            theGame.entityDefs.Clear();
            filePaths = System.IO.Directory.GetFiles("Content/AnimData/");
            foreach (string s in filePaths)
            {
                theGame.parser.ReadAFile(s, ref theGame.entityDefs);
            }
            BuildAnimsFromLoadedEntityDefs();
            theGame.entityDefs.Clear();

            // This needs the sprite list built above; a missing name falls back to sprite slot 0.
            theGame.theInput.mouseSprite = GetSpriteByName("ui_mouse");

            // Each of the four color arrays gets 64 × 64 = 4096 entries, matching the texture.
            // fowSmallRect below spans 4096 by 4096.
            fowSmallTexture = new Texture2D(graphics.GraphicsDevice, 64, 64, false, SurfaceFormat.Color);
            fowColorArray = new Color[fowSmallTexture.Width * fowSmallTexture.Height];
            fowSmoothDestColorArray = new Color[fowSmallTexture.Width * fowSmallTexture.Height];
            fowSmoothOriginColorArray = new Color[fowSmallTexture.Width * fowSmallTexture.Height];
            fowMix = new Color[fowSmallTexture.Width * fowSmallTexture.Height];
            fowSmallRect = new Rectangle(0, 0, 64 * fowSmallTexture.Width, 64 * fowSmallTexture.Height);

            // Sets up quadLaserEffect before the beam and explosion textures that are drawn with
            // it are looked up.
            CreateQuadBeamParameters();
            texQuadExplosionRay = GetTextureByName("textures/vfx_beem").Texture;
            texQuadBeam = GetTextureByName("textures/quad_beam").Texture;
            texExplosionCore = GetTextureByName("textures/vfx_explosion_core").Texture;

            VPS_Effect = theGame.Content.Load<Effect>("FX\\vertexparticle");

            sprite_swampRipple = GetSpriteByName("swamp_ripple_sprite");
            sprite_backButton = GetSpriteByName("ui_back_button");
            sprite_characterSheet = GetSpriteByName("ui_character_sheet");
            sprite_skills_and_masteries_pullout = GetSpriteByName("ui_skills_masteries_tab_pullout");
            sprite_open_menu_button = GetSpriteByName("ui_menu_pullout");
            sprite_dangerTile = GetSpriteByName("sprite_danger_tile");
            sprite_armorer = GetSpriteByName("npc_academy_armorer");
        }

        /// <summary>
        /// The orthographic projection maps pixel coordinates with the top edge at 0 and the bottom
        /// at fWindowYSize, so Y grows downward as in sprite drawing. XNA multiplies row vectors,
        /// so halfPixelOffset * projection shifts each vertex by -0.5 before projecting. For
        /// example, pixel (10, 20) is projected from (9.5, 19.5).
        /// </summary>
        public void CreateQuadBeamParameters()
        {
            Matrix projection = Matrix.CreateOrthographicOffCenter(0f, (float)fWindowXSize, (float)fWindowYSize, 0f, 0f, 1f);
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0f);

            quadLaserEffect = new BasicEffect(graphics.GraphicsDevice);

            quadLaserEffect.VertexColorEnabled = true;
            quadLaserEffect.World = Matrix.Identity;
            quadLaserEffect.View = Matrix.Identity;
            quadLaserEffect.Projection = halfPixelOffset * projection;

            quadLaserEffect.TextureEnabled = true;
        }
        /// <summary>
        /// Only jankStretchTestRT is checked. When it is missing or disposed, the window
        /// size-changed handler is called directly with null sender and args.
        /// </summary>
        public void CheckDisposedTextures()
        {
            if (jankStretchTestRT == null || jankStretchTestRT.IsDisposed)
            {
                theGame.Window_ClientSizeChanged(null, null);
            }
        }

        /// <summary>
        /// All five targets use the current fWindowXSize by fWindowYSize. Each call replaces the
        /// previous references.
        /// </summary>
        public void CreateRenderTargets()
        {
            unexploredOverworldRT = new RenderTarget2D(graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            overworldGroundRT = new RenderTarget2D(graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            fowCutoutRT = new RenderTarget2D(graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            preShaderBufferRT = new RenderTarget2D(graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            jankStretchTestRT = new RenderTarget2D(graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
        }

        /// <summary>
        /// Each file name is lowercased, cut from "textures" onward, and loses its last four
        /// characters. For example, "content/textures/hero.png" becomes "textures/hero". Slots fill
        /// from 0 even when iStartIndex is above 0, and a slot is filled even if its Texture stayed
        /// null. The comma-joined map has no trailing comma and is written encoded to texmap.dat.
        /// The returned count becomes iNumberOfTextures.
        /// </summary>
        private int LoadTexturesFromDirectory(int iStartIndex)
        {
            string[] filePaths = System.IO.Directory.GetFiles("Content/Textures/");
            int count = 0;
            string textureMap = "";
            for (int i = iStartIndex; i < filePaths.Length; i++)
            {
                string s = filePaths[i];
                string s2 = s;
                s2 = s2.ToLowerInvariant();
                int iIndex = 0;
                iIndex = s2.IndexOf("textures");
                var myString = s2.Substring(iIndex);
                myString = myString.Remove(myString.Length - 4);
                m_ListOfTextures[count] = CreateTextureInfo(myString);
                if (i + 1 < filePaths.Length)
                    textureMap += myString + ",";
                else
                    textureMap += myString;
                count++;
            }

            string texPath = dmUtilities.GetBaseDirectory() + "texmap.dat";
            theGame.defCompiler.currentStringToEncode = textureMap;
            theGame.defCompiler.WriteEncodedString(texPath);

            return count;
        }

        /// <summary>
        /// Map entries are already stripped names, so they load with bEndsWithFileType false.
        /// Entries whose texture fails are skipped and left out of the rewritten map. count only
        /// grows on success, so the texture slots stay packed with no gaps. The rewritten map ends
        /// with a trailing comma, which the empty-entry skip handles on the next read.
        /// </summary>
        private int LoadTexturesFromDataFile()
        {
            string texPath = dmUtilities.GetBaseDirectory() + "texmap.dat";
            string extractedMap = theGame.defCompiler.GetDecodedStringFromFile(texPath);
            var reworkedMap = new System.Collections.Generic.List<string>(extractedMap.Split(new char[] { ',' }));
            extractedMap = "";
            int count = 0;
            // go through our reworked map
            for (int i = 0; i < reworkedMap.Count; i++)
            {
                // Empty entries come from a trailing comma or doubled commas in the decoded map.
                if (reworkedMap[i] == "")
                    continue;
                string result = LoadSingleTexture(reworkedMap[i], count, false);
                if (result == "notexture")
                    continue;
                count++;
                extractedMap += result + ",";
            }
            // remove any empty entries
            while (reworkedMap.Remove("") == true) ;

            string[] filePaths = System.IO.Directory.GetFiles("Content/Textures/");
            // if there are more files in the content folder than in our data file
            // this should never happen in a non-developing release...
            if (filePaths.Length > reworkedMap.Count)
            {
                // The key is the part before the first '.', cut from "textures" onward. For
                // example, "content/textures/hero.png" gives "textures/hero". A file whose map
                // entry failed to load is still in reworkedMap, so it is not retried here.
                foreach (var file in filePaths)
                {
                    var fileName = file.ToLowerInvariant().Split(new char[] { '.' });
                    int strLen = 0;
                    strLen = fileName[0].IndexOf("textures");
                    fileName[0] = fileName[0].Substring(strLen);
                    if (reworkedMap.Contains(fileName[0]))
                        continue;
                    var result = LoadSingleTexture(file, count, true);
                    if (result == "notexture")
                        continue;
                    count++;
                    extractedMap += result + ",";
                }
            }
            theGame.defCompiler.currentStringToEncode = extractedMap;
            theGame.defCompiler.WriteEncodedString(texPath);
            return count;
        }

        /// <summary>
        /// Returns the normalized name on success and stores the texture at iTexNum. On failure it
        /// returns the string "notexture" and leaves the slot untouched. fileName must contain
        /// "textures"; otherwise IndexOf gives -1 and Substring throws. When bEndsWithFileType is
        /// true, the last four characters are dropped as the extension.
        /// </summary>
        private string LoadSingleTexture(string fileName, int iTexNum, bool bEndsWithFileType)
        {
            string s = fileName;
            s = s.ToLowerInvariant();
            int iIndex = 0;
            iIndex = s.IndexOf("textures");
            var myString = s.Substring(iIndex);
            if (bEndsWithFileType)
                myString = myString.Remove(myString.Length - 4);
            TextureInfo ti = CreateTextureInfo(myString);
            if (ti.Texture == null)
                return "notexture";
            m_ListOfTextures[iTexNum] = ti;
            return myString;
        }

        /// <summary>
        /// A case-sensitive linear scan that returns the first match. On a miss it logs a console
        /// warning and returns the sprite in slot 0 rather than null.
        /// </summary>
        public dmSprite GetSpriteByName(string spriteName)
        {
            for (int i = 0; i < m_ListOfSprites.Length; i++)
                if (m_ListOfSprites[i].Name == spriteName)
                    return m_ListOfSprites[i];

            theGame.ConsoleWarning("String " + spriteName + "");
            return (m_ListOfSprites[0]);
        }

        /// <summary>
        /// The comparison ignores case and covers only the first iNumberOfTextures slots, so slots
        /// beyond the loaded count are never read. A miss returns missingTexture.
        /// </summary>
        public TextureInfo GetTextureByName(string textureName)
        {
            for (int i = 0; i < iNumberOfTextures; i++)
                if (m_ListOfTextures[i].Name.ToLowerInvariant() == textureName.ToLowerInvariant())
                    return m_ListOfTextures[i];

            return missingTexture;
        }

        /// <summary>
        /// An exact, case-sensitive match returns the slot index. On a miss, it returns the index
        /// of "textures/missing_texture" instead. It returns -1 only when that fallback name is
        /// itself absent, which the recursion reaches through the path check.
        /// </summary>
        public int GetIDFromTexturePath(string path)
        {
            int ID = 0;
            for (ID = 0; ID < m_ListOfTextures.Length; ID++)
            {
                if (m_ListOfTextures[ID].Name == path)
                    return ID;
            }
            if (path == "textures/missing_texture")
                return -1;
            return GetIDFromTexturePath("textures/missing_texture");
        }

        /// <summary>
        /// Each definition becomes one sprite with defaults of 64 by 64, draw sort 0 and a white
        /// effect color, overridden by recognized keys; unknown keys are ignored. Sprites are
        /// stored from iSpriteNum upward, and the ref lets a later call continue numbering.
        /// Int32.Parse throws on a non-numeric size or location.
        /// </summary>
        public void BuildSpriteFromLoadedEntityDefs(ref int iSpriteNum)
        {
            string dictKey = null, dictValue = null;
            var values = theGame.entityDefs.Values;

            foreach (var defValue in values)
            {
                defValue.ResetCounter();
                dmSprite newSprite = new dmSprite();
                newSprite.drawSort = 0.0f;
                newSprite.Width = 64;
                newSprite.Height = 64;
                newSprite.Name = defValue.entityName;
                newSprite.magicEffectDrawColor = Color.White;
                var tempTerrainType = TerrainType.TT_MAX;
                while (defValue.GetKeyAndValue(ref dictKey, ref dictValue))
                {
                    dictKey = dictKey.ToLowerInvariant();
                    switch (dictKey)
                    {
                        case "texturename":
                            dictValue = dictValue.ToLowerInvariant();
                            newSprite.TextureName = dictValue;
                            newSprite.iTextureID = GetIDFromTexturePath(dictValue);
                            // GetIDFromTexturePath returns the missing-texture ID instead of
                            // failing, so comparing the slot's name is what tells a real match
                            // from the fallback. For example, "hero_sheet" yields the fallback,
                            // the names differ, and "textures/hero_sheet" is tried next.
                            if (newSprite.iTextureID == -1 || m_ListOfTextures[newSprite.iTextureID].Name != dictValue)
                            {
                                newSprite.TextureName = "textures/" + dictValue;
                                newSprite.iTextureID = GetIDFromTexturePath("textures/" + dictValue);
                            }
                            // Throws when neither the value as given nor its "textures/" form
                            // names a loaded texture.
                            if (newSprite.iTextureID == -1 || m_ListOfTextures[newSprite.iTextureID].Name != newSprite.TextureName)
                                throw new Exception("Can't find a texture file named '" + dictValue + "'.");
                            break;
                        case "xloc":
                            newSprite.xLoc = Int32.Parse(dictValue);
                            break;
                        case "yloc":
                            newSprite.yLoc = Int32.Parse(dictValue);
                            break;
                        case "width":
                            newSprite.Width = Int32.Parse(dictValue);
                            break;
                        case "height":
                            newSprite.Height = Int32.Parse(dictValue);
                            break;
                        case "xvariance":
                            newSprite.iXVariance = Int32.Parse(dictValue);
                            break;
                        case "drawlayer":
                            newSprite.drawSort = dmUtilities.GetFloatValue(dictValue);
                            break;
                        case "overworldterrain":
                            // The uppercased value must be a TerrainType member name, or
                            // Enum.Parse throws. The mapping is stored after the key loop, so it
                            // gets the final texture ID whatever order texturename and
                            // overworldterrain appear in.
                            tempTerrainType = (TerrainType)Enum.Parse(typeof(TerrainType), dictValue.ToUpperInvariant());
                            break;
                    }
                    defValue.Advance();
                }
                // The screen size copies the final Width and Height, including the 64 defaults.
                newSprite.ScreenHeight = newSprite.Height;
                newSprite.ScreenWidth = newSprite.Width;
                m_ListOfSprites[iSpriteNum] = newSprite;
                if (tempTerrainType != TerrainType.TT_MAX)
                    overworldTerrainTextureIDs[(int)tempTerrainType] = newSprite.iTextureID;
                tempTerrainType = TerrainType.TT_MAX;
                iSpriteNum++;

            }

        }

        /// <summary>
        /// An exact, case-sensitive match on the name. A miss throws, unlike the sprite and texture
        /// lookups.
        /// </summary>
        public dmAnimation GetAnimByName(string animName)
        {
            for (int i = 0; i < m_ListOfAnims.Count; i++)
            {
                if (m_ListOfAnims[i].Name == animName)
                    return m_ListOfAnims[i];
            }
            throw new Exception("There was no anim by the name of " + animName);
        }

        /// <summary>
        /// Each definition becomes one animation named after the entity, unless a "name" key
        /// overrides it with a lowercased value. "loop" and "end" both set fEndTime and differ only
        /// in bLoop, and the last one read wins. The list is created on the first animation added.
        /// </summary>
        public void BuildAnimsFromLoadedEntityDefs()
        {
            var values = theGame.entityDefs.Values;
            foreach (var defValue in values)
            {
                string dictKey = null, dictValue = null;
                defValue.ResetCounter();
                dmAnimation anim = new dmAnimation();
                anim.frameList = new System.Collections.Generic.List<dmAnimationFrame>();
                anim.Name = defValue.entityName;
                while (defValue.GetKeyAndValue(ref dictKey, ref dictValue))
                {
                    dictKey = dictKey.ToLowerInvariant();
                    // Any key starting with "frame" adds one frame. The value is split on spaces
                    // and commas, so "64 128 0.25" gives xLoc 64, yLoc 128 and fTimeToPlay 0.25.
                    // Frames are sorted by time afterwards, so their order in the file does not
                    // matter.
                    if (dictKey.Length >= 5 && dictKey.Substring(0, 5) == "frame")
                    {
                        dmAnimationFrame frame = new dmAnimationFrame();
                        string[] frameInfo = dictValue.Split(new char[] { ' ', ',' });
                        frame.xLoc = Int32.Parse(frameInfo[0]);
                        frame.yLoc = Int32.Parse(frameInfo[1]);
                        frame.fTimeToPlay = dmUtilities.GetFloatValue(frameInfo[2]);
                        anim.frameList.Add(frame);
                    }
                    // Frame keys also reach this switch but match none of its cases.
                    switch (dictKey)
                    {
                        case ("name"):
                            anim.Name = dictValue.ToLowerInvariant();
                            break;
                        case ("loop"):
                            anim.bLoop = true;
                            anim.fEndTime = dmUtilities.GetFloatValue(dictValue.ToLowerInvariant());
                            break;
                        case ("end"):
                            anim.bLoop = false;
                            anim.fEndTime = dmUtilities.GetFloatValue(dictValue.ToLowerInvariant());
                            break;
                    }
                    defValue.Advance();
                }
                // Sorting by fTimeToPlay puts the frames in playback order.
                anim.frameList.Sort(new Comparison<dmAnimationFrame>(AnimFrameSorter));
                if (m_ListOfAnims == null)
                    m_ListOfAnims = new System.Collections.Generic.List<dmAnimation>();
                m_ListOfAnims.Add(anim);
            }
        }

        /// <summary>
        /// Returns -1 when x plays earlier and 1 otherwise. Equal times also return 1, so this
        /// comparer never reports two frames as equal.
        /// </summary>
        public int AnimFrameSorter(dmAnimationFrame x, dmAnimationFrame y)
        {
            if (x.fTimeToPlay < y.fTimeToPlay)
                return -1;
            return 1;
        }
    }
}
