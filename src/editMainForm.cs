/*
 * Drives a WinForms editor for the game's monster archetypes. On load it copies the game's actor
 * list, fills the monster and sprite lists and the damage-type combo boxes, and binds each row of
 * attack, resistance and ranged controls into small box groups. Picking a monster first commits
 * the edits shown for the previous one. It then loads the new one by recomputing its level-based
 * stats and unpacking its pipe-separated editor string into the boxes. Committing parses the boxes
 * back into the monster, rebuilds that string and its damage lists, and redisplays; saving writes
 * every monster in the copy to a text data file and puts those monsters back into the game's
 * archetype list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class editMainForm : Form
    {
        /// <summary>
        /// Extra first entry in every damage-type combo box; when committed, a row whose type text
        /// equals it, or reads "none" in any letter case, makes no damage modifier.
        /// </summary>
        const string defaultString = "ԫ ";

        /// <summary>
        /// Game instance taken from dmUtilities.theGame in the constructor; its renderer supplies
        /// sprites, and its actorArchetypes list is read on load and has its monsters replaced on
        /// save.
        /// </summary>
        dmGame theGame;
        /// <summary>
        /// Working list of actors; edits go to the monsters in it, and only a save pushes its
        /// monsters into the game's list.
        /// </summary>
        public List<dmActor> copyOfGameActorList;
        /// <summary>
        /// Monster whose values the boxes show; null until the first pick, which
        /// CommitChangesToSelectedMonster checks before doing anything.
        /// </summary>
        dmMonster selectedMonster;
        /// <summary>
        /// Holds the PNG bytes behind the picture box image; it is kept in a field because an Image
        /// made by Image.FromStream needs its stream to stay open.
        /// </summary>
        System.IO.MemoryStream monsterImage;
        dmSprite noSelectedSprite;

        /// <summary>
        /// Four melee rows, indices 0 to 3, matching the four attack groups in the editor string.
        /// </summary>
        DamageTypeEditBoxes[] attackBoxes;
        /// <summary>
        /// Five resistance rows, indices 0 to 4, matching the five defense groups in the editor
        /// string.
        /// </summary>
        DamageTypeEditBoxes[] defenseBoxes;
        RangedDamageTypeEditBoxes rangedBoxes;

        /// <summary>
        /// Groups the three controls of one damage row: type combo box, added-damage text and
        /// multiplier text, in the same order they take in the editor string.
        /// </summary>
        public class DamageTypeEditBoxes
        {
            public ComboBox typeBox;
            public TextBox damageString;
            public TextBox damageMultiplier;
        }

        /// <summary>
        /// Ranged row, adding four boxes; Unpack and Commit handle them after the three inherited
        /// fields, in the order close-enough, range, recharge, sprite.
        /// </summary>
        public class RangedDamageTypeEditBoxes : DamageTypeEditBoxes
        {
            public TextBox rangeBox;
            public TextBox closeEnoughBox;
            public TextBox rechargeBox;
            public TextBox spriteBox;
        }

        public editMainForm()
        {
            InitializeComponent();
            // Taken after InitializeComponent; the Load handler reads theGame.actorArchetypes and
            // theGame.theRenderer, so dmUtilities.theGame has to be set before this form loads.
            theGame = dmUtilities.theGame;

        }

        

	//	Load the list of monsters and sprites, then set up the edit boxes
	//
	

		private void editMainForm_Load(object sender, EventArgs e)
		{
            // Make a list we can change without messing up the game list of actors
            //
            copyOfGameActorList = new List<dmActor>();
            dmUtilities.AddAllItemsFrom(copyOfGameActorList, theGame.actorArchetypes);

            foreach (dmActor anActor in copyOfGameActorList) {
		    if (anActor is dmMonster){
                // Any exception from these adds is swallowed; if the second add throws, the
                // monster name is listed without its sprite name.
                try
                {
                    listBoxAllMonsters.Items.Add(anActor.ArchetypeName);
                    // A sprite name is added once per monster, so a sprite shared by several
                    // monsters appears several times in the combo box.
                    cboxSpriteList.Items.Add(anActor.spriteName);
                }
                catch (Exception)
                {
                }
		    }
            }

    			
			// Populate the stat monster type selection control
			//
			for (int i=0;i<4;i++) {
			// The MonsterStatType values 0 to 3 are added as enum objects, not as strings.
			cboxMonsterType.Items.Add((MonsterStatType)(i));
			}
			
			cboxMonsterType.SelectedIndex = 0;
		
			
		
			listBoxAllMonsters.Sorted = true;
			
			// Needs at least one monster, since Items[0] throws on an empty list; moving the index
			// from -1 to 0 fires cboxSpriteList_SelectedIndexChanged, which draws that sprite.
			cboxSpriteList.SelectedIndex = 0;
			cboxSpriteList.Text = (string)cboxSpriteList.Items[0];
            noSelectedSprite = theGame.theRenderer.GetSpriteByName("no_sprite");

            // Populate the melee attack and weaknesses damage combo boxes
            //
            attackBoxes = new DamageTypeEditBoxes[4];
            defenseBoxes = new DamageTypeEditBoxes[5];
            rangedBoxes = new RangedDamageTypeEditBoxes();

            // One loop fills both groups: d runs 0 to 4, every d gets a defense row and only d
            // below 4 gets an attack row.
            for (int d = 0; d < 5; d++)
            {
                // Builds the two-digit suffix of the designer control names, e.g. d = 3 gives
                // "03", so "cboxDamageType_" + test finds cboxDamageType_03.
                string test = "0";
                if (d > 9)
                {
                    test = d.ToString();
                }
                else
                {
                    test = test + d.ToString();
                }

                if (d < 4)
                {
                    attackBoxes[d] = new DamageTypeEditBoxes();
                    // Controls.Find searches child controls too; each name must match a designer
                    // control, because a miss leaves null and the next line then throws.
                    attackBoxes[d].typeBox = (ComboBox)this.Controls.Find("cboxDamageType_" + test, true).FirstOrDefault();
                    attackBoxes[d].typeBox.Items.Add(defaultString);
                    attackBoxes[d].damageString = (TextBox)this.Controls.Find("txtDamageCode_" + test, true).FirstOrDefault();
                    attackBoxes[d].damageMultiplier = (TextBox)this.Controls.Find("txtDamageMultiplier_" + test, true).FirstOrDefault();

                    // Every DamageTypes value except DMG_MAX is listed by its ToString name, which
                    // is the text Commit later upper-cases and parses back.
                    foreach (DamageTypes dmgType in Enum.GetValues(typeof(DamageTypes)))
                    {
                        if (dmgType != DamageTypes.DMG_MAX)
                        {
                            attackBoxes[d].typeBox.Items.Add(dmgType.ToString());
                        }
                    }
                }
                

                defenseBoxes[d] = new DamageTypeEditBoxes();
                defenseBoxes[d].typeBox = (ComboBox)this.Controls.Find("cboxDefenseType_" + test, true).FirstOrDefault();
                defenseBoxes[d].damageString = (TextBox)this.Controls.Find("txtDamageResistCode_" + test, true).FirstOrDefault();
                defenseBoxes[d].damageMultiplier = (TextBox)this.Controls.Find("txtDamageResistMultiplier_" + test, true).FirstOrDefault();

                defenseBoxes[d].typeBox.Items.Add(defaultString);
                foreach (DamageTypes dmgType in Enum.GetValues(typeof(DamageTypes)))
                {
                    if (dmgType != DamageTypes.DMG_MAX)
                    {
                        defenseBoxes[d].typeBox.Items.Add(dmgType.ToString());
                    }
                }
            }

            // The ranged type box gets only the default entry here, with no damage type names
            // listed.
            rangedBoxes.typeBox = (ComboBox)this.Controls.Find("cboxRangedDamageType", true).FirstOrDefault();
            rangedBoxes.damageString = (TextBox)this.Controls.Find("txtRangedDamageCode", true).FirstOrDefault();
            rangedBoxes.damageMultiplier = (TextBox)this.Controls.Find("txtRangedDamageMultiplier", true).FirstOrDefault();
            rangedBoxes.typeBox.Items.Add(defaultString);
            rangedBoxes.closeEnoughBox = (TextBox)this.Controls.Find("txtRangedCloseEnough", true).FirstOrDefault();
            rangedBoxes.rechargeBox = (TextBox)this.Controls.Find("txtRangedRecharge", true).FirstOrDefault();
            rangedBoxes.rangeBox = (TextBox)this.Controls.Find("txtRangedRange", true).FirstOrDefault();
            rangedBoxes.spriteBox = (TextBox)this.Controls.Find("txtRangedSprite", true).FirstOrDefault();



            // Knowledge values 0 to 13 are listed by name; Commit parses the chosen text back with
            // Enum.Parse.
            for (int knowledgeType = 0; knowledgeType < 14; knowledgeType++)
            {
                cboxKnowledge.Items.Add(((MonsterKnowledgeEnum)knowledgeType).ToString());
            }

            
		}
		
		/// <summary>
		/// Sorting is switched on again once the form is shown; turning Sorted on reorders the
		/// items already added to each control.
		/// </summary>
		private void editMainForm_Shown(object sender, EventArgs e) {
			listBoxAllMonsters.Sorted = true;
			cboxSpriteList.Sorted = true;
		}



	//	Selection is changed in the monster list, write changes to old monster and
	//	display new monster/sprite
	//
		
		private void listBoxAllMonsters_SelectedValueChanged(object sender, EventArgs e) {
				// Commits the boxes to the previous monster before they are overwritten with the
				// new one's values; on the first pick selectedMonster is null and the commit
				// returns at once.
				CommitChangesToSelectedMonster();
				
				// Assumes an item is selected; a SelectedIndex of -1 would make
				// Items[selectedIndex] throw.
				int selectedIndex = listBoxAllMonsters.SelectedIndex;
				string monName = (string)(listBoxAllMonsters.Items[selectedIndex]);
				// Takes the first actor whose archetype name equals the list text and casts it to
				// dmMonster.
				foreach (dmActor anActor in copyOfGameActorList) {
					if (anActor.ArchetypeName == monName) {
						ChangeActiveMonster((dmMonster)(anActor));
						break;
					}
				}
		}

        private void ChangeActiveMonster(dmMonster m)
		{
		    selectedMonster = m;
		    UpdateActiveMonster();
		}
		
		/// <summary>
		/// Refreshes the whole form from selectedMonster: it draws the sprite, reloads the level
		/// stats, fills the modifier boxes from the editor string and shows each final value as
		/// base plus base times modifier.
		/// </summary>
		private void UpdateActiveMonster()
        {
            
            AssignSpriteToPictureBox(selectedMonster.spriteName);

            // The monster's stat fields go in by ref for the level in iLevel; the labels below
            // treat what comes back in them as base values.
            dmDefaultMonsterStats.GetStatsForMonsterLevel(selectedMonster.iLevel, ref selectedMonster.maxHealth, ref selectedMonster.iHitBonus, ref selectedMonster.iArmorValue, ref selectedMonster.iBlockValue, ref selectedMonster.iDodgeValue, ref selectedMonster.iParryValue, ref selectedMonster.baseDefeatArmor, ref selectedMonster.baseDefeatBlock, ref selectedMonster.baseDefeatParry);
            // Must run after the level stats and before the boxes and labels below, since it sets
            // the fEditor modifier fields they read.
            UnpackMonsterEditorString(selectedMonster);


            txtBoxHealthMultiplier.Text = selectedMonster.fEditorHealthMod.ToString();
            // Shown HP is maxHealth times one plus the modifier, e.g. 40 with 0.25 shows 50.
            lblActualHP.Text = (selectedMonster.maxHealth + selectedMonster.maxHealth * selectedMonster.fEditorHealthMod).ToString();

            txtBoxLevel.Text = selectedMonster.iLevel.ToString();
		    txtBoxMonsterName.Text = selectedMonster.Name;
            
		    


            // Flags a defense that is zero but has a nonzero modifier, so Math.Max below uses 1
            // instead of 0 as the base: armor 0 with modifier 0.5 shows 0.5, while armor 10 with
            // 0.5 shows 15.
            int iArmorAffectsDefense = (selectedMonster.fEditorArmorMod != 0 && selectedMonster.iArmorValue == 0) ? 1 : 0;
            int iBlockAffectsDefense = (selectedMonster.fEditorBlockMod != 0 && selectedMonster.iBlockValue == 0) ? 1 : 0;
            int iParryAffectsDefense = (selectedMonster.fEditorParryMod != 0 && selectedMonster.iParryValue == 0) ? 1 : 0;
            lblArmorVal.Text = (selectedMonster.iArmorValue + selectedMonster.fEditorArmorMod * Math.Max(selectedMonster.iArmorValue, iArmorAffectsDefense)).ToString();
            lblBlockVal.Text = (selectedMonster.iBlockValue + selectedMonster.fEditorBlockMod * Math.Max(selectedMonster.iBlockValue,iBlockAffectsDefense)).ToString();
            // Dodge, the three defeat values and hit have no such floor, so a zero base always
            // shows zero here.
            lblDodgeVal.Text = (selectedMonster.iDodgeValue + selectedMonster.fEditorDodgeMod * selectedMonster.iDodgeValue).ToString();
            lblParryVal.Text = (selectedMonster.iParryValue + selectedMonster.fEditorParryMod * Math.Max(selectedMonster.iParryValue,iParryAffectsDefense)).ToString();
            lblDefeatArmorVal.Text = (selectedMonster.baseDefeatArmor + selectedMonster.fEditorDefeatArmorMod * selectedMonster.baseDefeatArmor).ToString();
            lblDefeatBlockVal.Text = (selectedMonster.baseDefeatBlock + selectedMonster.fEditorDefeatBlockMod * selectedMonster.baseDefeatBlock).ToString();
            lblDefeatParryVal.Text = (selectedMonster.baseDefeatParry + selectedMonster.fEditorDefeatParryMod * selectedMonster.baseDefeatParry).ToString();
            lblHitVal.Text = (selectedMonster.iHitBonus + selectedMonster.fEditorHitMod * selectedMonster.iHitBonus).ToString();



            txtBoxDodge.Text = selectedMonster.fEditorDodgeMod.ToString();
            txtBoxArmor.Text = selectedMonster.fEditorArmorMod.ToString();
            txtBoxBlock.Text = selectedMonster.fEditorBlockMod.ToString();
            txtBoxParry.Text = selectedMonster.fEditorParryMod.ToString();
            txtBoxDefeatArmor.Text = selectedMonster.fEditorDefeatArmorMod.ToString();
            txtBoxDefeatBlock.Text = selectedMonster.fEditorDefeatBlockMod.ToString();
            txtBoxDefeatParry.Text = selectedMonster.fEditorDefeatParryMod.ToString();
            txtBoxHit.Text = selectedMonster.fEditorHitMod.ToString();

            txtSpecialTreasureTable.Text = selectedMonster.strMonsterTreasureTable;
            txtSpecialTreasureChance.Text = selectedMonster.fMonsterTreasureTablePercent.ToString();
            chkNoXPNoDrop.Checked = selectedMonster.bNoDropNoXP;

            // Sets the text, not the selected index; Commit reads this text back.
            cboxKnowledge.Text = selectedMonster.monsterKnowledgeType.ToString();

            // the base stats set above are for the labels; the monster keeps them with its modifiers
            dmMonster m = selectedMonster;
		    // Applies each modifier to the fields themselves and truncates the product to int,
		    // e.g. hit 7 with modifier 0.5 becomes 7 + 3 = 10; health is not changed here.
		    m.iHitBonus += (int)(m.iHitBonus * m.fEditorHitMod);
		    m.iArmorValue += (int)(m.iArmorValue *m.fEditorArmorMod);
		    m.iBlockValue += (int)(m.iBlockValue *m.fEditorBlockMod);
		    m.iDodgeValue += (int)(m.iDodgeValue *m.fEditorDodgeMod);
		    m.iParryValue += (int)(m.iParryValue *m.fEditorParryMod);
		    m.baseDefeatArmor += (int)(m.baseDefeatArmor*m.fEditorDefeatArmorMod);
		    m.baseDefeatBlock += (int)(m.baseDefeatBlock*m.fEditorDefeatBlockMod);
		    m.baseDefeatParry += (int)(m.baseDefeatParry*m.fEditorDefeatParryMod);
        }

        /// <summary>
        /// Builds an editor string for a monster that has none, in the layout
        /// UnpackMonsterEditorString expects: nine modifier fields from the current text of the
        /// stat boxes, then four melee triples, five resistance triples and seven ranged fields,
        /// each field ending in "|".
        /// </summary>
        private void CreateDefaultMonsterEditorString(dmMonster m)
        {
            m.strEditorDataString = "";
		    m.strEditorDataString += txtBoxHealthMultiplier.Text + "|";
		    m.strEditorDataString += txtBoxHit.Text + "|";
		    m.strEditorDataString += txtBoxDodge.Text + "|";
		    m.strEditorDataString += txtBoxArmor.Text + "|";
		    m.strEditorDataString += txtBoxBlock.Text + "|";
		    m.strEditorDataString += txtBoxParry.Text + "|";
		    m.strEditorDataString += txtBoxDefeatArmor.Text + "|";
		    m.strEditorDataString += txtBoxDefeatBlock.Text + "|";
		    m.strEditorDataString += txtBoxDefeatParry.Text + "|";
		

		    // Only the first four melee attacks are written; missing ones are padded with
		    // NONE|NONE|0.0, so the field count stays fixed whatever the list length.
		    for (int i=0;i<4;i++) {
		
			
			    if (i < m.meleeAttacks.Count) {
				    m.strEditorDataString += m.meleeAttacks[i].damageTypeFlag.ToString()+"|";
				    m.strEditorDataString += m.meleeAttacks[i].strAddedDamage+"|";
				    m.strEditorDataString += m.meleeAttacks[i].fDamageMultiplier.ToString()+"|";
			
			    } else {
				    m.strEditorDataString += "NONE|NONE|0.0|";
			    }
		    }
		
		
		    for (int i=0;i<5;i++) {
		
			
			    // Same padding for the five resistance slots; entries past the fifth are not
			    // written.
			    if (i < m.weaknessesAndResists.Count()) {
				
				    m.strEditorDataString += m.weaknessesAndResists[i].damageTypeFlag.ToString()+"|";
				    m.strEditorDataString += m.weaknessesAndResists[i].strAddedDamage+"|";
				    m.strEditorDataString += m.weaknessesAndResists[i].fDamageMultiplier.ToString()+"|";
			
			    } else {
				    m.strEditorDataString += "NONE|NONE|0.0|";
			    }
		
		    }
		
		    // Only the first ranged attack is stored, followed by too-close distance, range,
		    // recharge and sprite; with no ranged attack, the seven fields get placeholder values.
		    if (m.rangedAttacks!=null && m.rangedAttacks.Count > 0) {
			    m.strEditorDataString += m.rangedAttacks[0].damageTypeFlag.ToString()+"|";
			    m.strEditorDataString += m.rangedAttacks[0].strAddedDamage+"|";
			    m.strEditorDataString += m.rangedAttacks[0].fDamageMultiplier.ToString()+"|";
			    m.strEditorDataString += ""+m.fTooCloseDistance+"|";
			    m.strEditorDataString += m.rangedAttackRange.ToString()+"|";
			    m.strEditorDataString += m.rangedAttackRechargeString+"|";
			    m.strEditorDataString += m.rangedAttackSpriteName+"|";
		    } else {
			    m.strEditorDataString += "NONE|NONE|0.0|0|0|0|NONE|";
		    }
		
		    
		
		
        }

        /// <summary>
        /// Fills the modifier fields and the damage rows from the editor string, building a default
        /// string first when it is null or empty.
        /// </summary>
        private void UnpackMonsterEditorString(dmMonster m)
        {
            if (m.strEditorDataString == null || m.strEditorDataString == "")
            {
                CreateDefaultMonsterEditorString(m);
            }



            // A full string has 43 fields and ends with "|", so Split gives 44 parts with an empty
            // last one; a string with fewer fields makes one of the indexes below throw.
            string[] parseString = m.strEditorDataString.Split('|');
            m.fEditorHealthMod = dmUtilities.GetFloatValue(parseString[0]);
            m.fEditorHitMod = dmUtilities.GetFloatValue(parseString[1]);
            m.fEditorDodgeMod = dmUtilities.GetFloatValue(parseString[2]);
            m.fEditorArmorMod = dmUtilities.GetFloatValue(parseString[3]);
            m.fEditorBlockMod = dmUtilities.GetFloatValue(parseString[4]);
            m.fEditorParryMod = dmUtilities.GetFloatValue(parseString[5]);
            m.fEditorDefeatArmorMod = dmUtilities.GetFloatValue(parseString[6]);
            m.fEditorDefeatBlockMod = dmUtilities.GetFloatValue(parseString[7]);
            m.fEditorDefeatParryMod = dmUtilities.GetFloatValue(parseString[8]);

            // Melee triples start at part 9; after four of them pIndex is 21, after the five
            // resistance triples it is 36, and the ranged fields take parts 36 to 42.
            int pIndex = 9;

            for (int i = 0; i < 4; i++)
            {
                // Setting a combo box's Text shows the stored type even when it is not one of the
                // listed items.
                attackBoxes[i].typeBox.Text = parseString[pIndex + 0];
                attackBoxes[i].damageString.Text = parseString[pIndex + 1];
                attackBoxes[i].damageMultiplier.Text = parseString[pIndex + 2];
                pIndex += 3;

            }
            for (int i = 0; i < 5; i++)
            {
                defenseBoxes[i].typeBox.Text = parseString[pIndex + 0];
                defenseBoxes[i].damageString.Text = parseString[pIndex + 1];
                defenseBoxes[i].damageMultiplier.Text = parseString[pIndex + 2];
                pIndex += 3;
            }

            rangedBoxes.typeBox.Text = parseString[pIndex + 0];
            rangedBoxes.damageString.Text = parseString[pIndex + 1];
            rangedBoxes.damageMultiplier.Text = parseString[pIndex + 2];
            rangedBoxes.closeEnoughBox.Text = parseString[pIndex+3];
            rangedBoxes.rangeBox.Text = parseString[pIndex+4];
            rangedBoxes.rechargeBox.Text = parseString[pIndex+5];
            rangedBoxes.spriteBox.Text = parseString[pIndex+6];
            pIndex += 7;
        }



       
		
	//	Get the sprite and use it to assign the picture in the upper right
	//

		private void AssignSpriteToPictureBox(string strSpriteName) {

		    // A null or empty name falls back to the "no_sprite" sprite.
		    if (strSpriteName == null || strSpriteName == "") 
		    {
		        strSpriteName = "no_sprite";
		    }
		    wg2DRenderer renderer = theGame.theRenderer;
		    dmSprite s = renderer.GetSpriteByName(strSpriteName);
		    // The sprite's rectangle is cut out of its texture with CropTexture, then saved as PNG
		    // at the sprite's own size into memory.
		    Texture2D t = renderer.GetTextureByName(s.TextureName).Texture;
		    Microsoft.Xna.Framework.Rectangle sRec = new Rectangle(s.xLoc, s.yLoc,  s.Width,  s.Height);
		    Texture2D tImage = theGame.theRenderer.CropTexture(t, sRec);

		    monsterImage = new System.IO.MemoryStream();
		    tImage.SaveAsPng(monsterImage, s.Width*1, s.Height*1);
		    // Rewinds the stream so Image.FromStream reads from the first byte.
		    monsterImage.Position = 0;

		    pboxMonsterSprite.Image = System.Drawing.Image.FromStream(monsterImage);
		

		
		    // Selects the combo item with the same name. The SelectedIndexChanged this can fire
		    // calls back here with that name, finds it already selected and stops; a name not in
		    // the list leaves the selection as it was.
		    foreach (var item in cboxSpriteList.Items)
		    {
			
			    if (((string)(item)) == strSpriteName) {
				    cboxSpriteList.SelectedItem = item;
			    }
		    }
	
	    }
		

		/// <summary>
		/// Returns iDefault whenever dmUtilities.GetIntValue throws, e.g. text "abc" with default 5
		/// gives 5.
		/// </summary>
		private int GetIntOrReturnDefault(string parseMe, int iDefault)
        {
		    int iRet = 0;
		    try 
		    {
			    iRet = dmUtilities.GetIntValue(parseMe);
		    } 
		    catch(Exception) {
			    iRet = iDefault;
		    }
		
		    return iRet;
	    }

        /// <summary>
        /// Float counterpart of GetIntOrReturnDefault, with the same fall-back on any exception.
        /// </summary>
        private float GetFloatOrReturnDefault(string parseMe, float fDefault)
        {
            float iRet = 0.0f;
            try
            {
                iRet = dmUtilities.GetFloatValue(parseMe);
            }
            catch (Exception)
            {
                iRet = fDefault;
            }

            return iRet;
        }

        /// <summary>
        /// Writes "key value" only for a non-empty value, so optional keys are left out of the file
        /// rather than written blank.
        /// </summary>
        private void WriteIfNotNull(string strKey, string strValue, System.IO.StreamWriter sw)
        {
            if (strValue != null && strValue != "")
            {
                sw.WriteLine(strKey + " " + strValue);
            }
        }


        /// <summary>
        /// Overwrites the monster data file with one entityDef block per monster in the working
        /// list, then replaces the game's monster archetypes with those monsters.
        /// </summary>
        private void WriteAllMonstersToDataFile()
        {
           
            // Relative path, resolved against the process's current directory; File.CreateText
            // truncates any existing file.
            string dataFileLoc = "Content/ActorData/MonsterData/monsterdata.txt";

            using (System.IO.StreamWriter sw = System.IO.File.CreateText(dataFileLoc))
            {
                foreach (dmActor anActor in copyOfGameActorList) 
                {
				    if (anActor is dmMonster) 
				    {
					    dmMonster m = (dmMonster)(anActor);
					    // Gives every monster an editor line, even one never opened in the form.
					    if (m.strEditorDataString == null || m.strEditorDataString == "") {
						    CreateDefaultMonsterEditorString(m);
					    }
					    sw.WriteLine("entityDef " + m.ArchetypeName);
                        sw.WriteLine("{");
                        sw.WriteLine("class dmMonster");
                        sw.WriteLine("sprite " + m.spriteName);
                        sw.WriteLine("bblocktileentry " + m.bBlockTileEntry.ToString());
                        sw.WriteLine("bblocksamearchetype " + m.bBlockSameArchetype.ToString());
                        sw.WriteLine("name \"" + m.Name + "\"");
                        // Health is written from strMaxHealth, which Commit sets to the modified
                        // value, rather than from maxHealth.
                        sw.WriteLine("health " + m.strMaxHealth);
                        sw.WriteLine("cantakedamage " + m.bCanTakeDamage.ToString());
                        sw.WriteLine("bdontsave " + m.bDontSave.ToString());
                        sw.WriteLine("lightradius " + m.iLightRadius.ToString());
                        sw.WriteLine("money " + m.iMoney.ToString());

					    sw.WriteLine("blocklos "+(m.bBlockLOS));
					    sw.WriteLine("dontdraw "+(m.bDontDrawMe));
					    sw.WriteLine("invisible "+(m.bInvisible));
					
					    WriteIfNotNull("idle", m.strIdleAnimation, sw);
					    WriteIfNotNull("chattertable", m.strChatterTable, sw);
					    WriteIfNotNull("selfdecay", m.strSelfDecay, sw);
					
					    // Y and X offsets
					    sw.WriteLine("yoffsetfrombottom "+(m.iVerticalOffsetFromBottomOfSprite));
					    sw.WriteLine("xoffsetfromleft "+(m.iHorizontalOffsetFromLeftOfTile));


                        // Write all of the tags
                        //
                        int tagINdex = 0;
					    foreach (string aTag in m.tags) {
						    // The post-increment numbers the keys tag_0, tag_1 and so on in list
						    // order; powers, damage entries and ranged damage use the same
						    // pattern.
						    sw.WriteLine("tag_"+tagINdex+++" "+aTag);
					    }

                        // Write the power archetypes to the dataFile
                        int powerIndex = 0;
					    foreach (dmSpecialPower aPower in m.specialPowers) {
						    sw.WriteLine("power_"+powerIndex+++" "+aPower.ArchetypeName);
					    }
					    
					    WriteIfNotNull("attacker_sfx", m.strAttackSfx, sw);
					    WriteIfNotNull("die_sfx", m.strDieSfx, sw);

                        
					    // These values come straight from the monster's fields, which
					    // UpdateActiveMonster has already raised by the editor modifiers for any
					    // monster shown in the form.
					    sw.WriteLine("base_defeatarmor "+m.baseDefeatArmor);
					    sw.WriteLine("base_defeatparry "+m.baseDefeatParry);
					    sw.WriteLine("base_defeatblock "+m.baseDefeatBlock);
					    sw.WriteLine("level "+m.iLevel);
					    sw.WriteLine("baseapgain "+m.baseAPGainPerTurn);
					    sw.WriteLine("fleevalue "+m.iFleeValue);
					    sw.WriteLine("rangevalue "+m.iRageValue);
					    sw.WriteLine("threat "+m.iGeneratedThreat);
					
					    WriteIfNotNull("nametable", m.strNameGeneration, sw);
					    WriteIfNotNull("banter", m.strBanterTag, sw);
					    WriteIfNotNull("knowledge", m.monsterKnowledgeType.ToString(), sw);
					    WriteIfNotNull("basicattackparticle", m.strBasicAttackParticle, sw);
					
					    int damageTypeIndex;
					    damageTypeIndex=0;
                        foreach (dmDamageModifier d in m.weaknessesAndResists)
                        {
						    // Each damage entry is written by dmDamageModifier.WriteAsDataString
						    // under its indexed key.
						    sw.WriteLine("damagetaken_"+damageTypeIndex+++" "+d.WriteAsDataString());
					    }

					    damageTypeIndex = 0;
                        foreach (dmDamageModifier d in m.meleeAttacks)
                        {
						    sw.WriteLine("meleedamage_"+damageTypeIndex+++" "+d.WriteAsDataString());
					    }
					    
					    // Range, recharge, sprite and ranged damage lines appear only when
					    // bCanRangedAttack is set, while tooclosedistance below is written for
					    // every monster.
					    if (m.bCanRangedAttack) {
						    sw.WriteLine("hasranged true");
						    sw.WriteLine("rangedattackrange "+m.rangedAttackRange);
						    sw.WriteLine("rangedattackrecharge "+m.rangedAttackRechargeString);
						    WriteIfNotNull("rangedattacksprite", m.rangedAttackSpriteName, sw);
						    damageTypeIndex = 0;
                            foreach (dmDamageModifier d in m.rangedAttacks)
                            {
							    sw.WriteLine("rangeddamage_"+damageTypeIndex+++" "+d.WriteAsDataString());
						    }
					    }
					
					    sw.WriteLine("tooclosedistance "+m.fTooCloseDistance);
					    sw.WriteLine("parry "+ m.iParryValue);
					    sw.WriteLine("block "+ m.iBlockValue);
					    sw.WriteLine("dodge "+ m.iDodgeValue);
					    sw.WriteLine("armor "+ m.iArmorValue);
					    sw.WriteLine("hitbonus "+ m.iHitBonus);
					    sw.WriteLine("nodrop "+ m.bNoDropNoXP);
					    sw.WriteLine("xpmultiplier "+m.fXPMultiplier);
					
					    WriteIfNotNull("treasurerolls", m.strTreasureDropRolls, sw);
					    if (m.strMonsterTreasureTable != null && m.strMonsterTreasureTable != "") {
						    // Table name and chance share one comma-separated line, written only
						    // when a table name is set.
						    sw.WriteLine("treasuretable " + m.strMonsterTreasureTable+","+m.fMonsterTreasureTablePercent);
					    }
					
					    // A monster with no allegiance is written as allegiance_monster.
					    if (m.strMyAllegiance == null || m.strMyAllegiance == "") {
						    sw.WriteLine("allegiance allegiance_monster");
					    } else {
						    sw.WriteLine("allegiance " + m.strMyAllegiance);
					    }
					
					    // The editor string is quoted so its pipe-separated fields stay one value;
					    // "}\n\n" plus the WriteLine newline leaves blank lines between blocks.
					    sw.WriteLine("editor \"" + m.strEditorDataString + "\"");
					    sw.WriteLine("}\n\n");

                        
				    }
			    }
            }
            // Copies the written file to a second fixed location and overwrites it there; any
            // failure is ignored, and the game list update below still runs.
            try
            {
               System.IO.File.Copy(dataFileLoc, "D:\\Projects\\Dungeonmans 2012\\Content\\ActorData\\MonsterData\\monsterdata.txt",
                    true);
            }
            catch (Exception)
            {
                // well, couldn't copy, so what
            }

            // update the Game's monsterlist

            theGame.actorArchetypes.RemoveAll(a => a is dmMonster);
            // After the game's monster archetypes are removed, the working list's monsters are
            // appended in its order, and non-monster archetypes stay in place.
            foreach (dmActor anActor in copyOfGameActorList)
            {
                if (anActor is dmMonster)
                {
                    theGame.actorArchetypes.Add(anActor);
                }
            }
        }


	//  Copy the sprite name, the run the various '.Get' methods with empty boxes to
	//	get the game monster's default stats, which don't get changed by the user if
	//	the box is left blank.

		private void CommitChangesToSelectedMonster()
        {
		    // Nothing to commit before the first monster is picked.
		    if (selectedMonster == null) return;
		
		    // Copy the image name to our selected monster
		    //
		    if (cboxSpriteList.SelectedItem != null) {
			    // The sprite is only changed when something is selected in the combo box.
			    selectedMonster.spriteName = cboxSpriteList.SelectedItem.ToString();
		    }
            // Level text that fails to parse keeps the old level, and the box is then rewritten
            // with the value actually used.
            selectedMonster.iLevel = GetIntOrReturnDefault(txtBoxLevel.Text, selectedMonster.iLevel);
		    txtBoxLevel.Text = selectedMonster.iLevel.ToString();
		
		    // Refreshes the level-based stats before the health line below reads maxHealth.
		    dmDefaultMonsterStats.GetStatsForMonsterLevel(selectedMonster.iLevel, ref selectedMonster.maxHealth, ref  selectedMonster.iHitBonus, ref  selectedMonster.iArmorValue, ref  selectedMonster.iBlockValue, ref  selectedMonster.iDodgeValue, ref  selectedMonster.iParryValue, ref  selectedMonster.baseDefeatArmor, ref  selectedMonster.baseDefeatBlock, ref  selectedMonster.baseDefeatParry);

            dmMonster m = selectedMonster;


            m.Name = txtBoxMonsterName.Text;
		   
            // Each AssignBoxStatToMonster call parses its box with the current modifier as the
            // fall-back and rewrites the box with the parsed value, e.g. "0.50" becomes "0.5" and
            // "abc" restores the old modifier.
            m.fEditorHealthMod = AssignBoxStatToMonster(selectedMonster.fEditorHealthMod, txtBoxHealthMultiplier);
		    // Stored health is base times one plus the modifier, e.g. 40 and 0.25 give "50"; the
		    // save writes this string as health.
		    m.strMaxHealth = (selectedMonster.maxHealth + selectedMonster.maxHealth * selectedMonster.fEditorHealthMod).ToString();

            m.fEditorBlockMod = AssignBoxStatToMonster(selectedMonster.fEditorBlockMod, txtBoxBlock);
		    m.fEditorArmorMod = AssignBoxStatToMonster(selectedMonster.fEditorArmorMod, txtBoxArmor);
		    m.fEditorDodgeMod = AssignBoxStatToMonster(selectedMonster.fEditorDodgeMod, txtBoxDodge);
		    m.fEditorParryMod = AssignBoxStatToMonster(selectedMonster.fEditorParryMod, txtBoxParry);
		    m.fEditorHitMod = AssignBoxStatToMonster(selectedMonster.fEditorHitMod, txtBoxHit);
		    m.fEditorDefeatBlockMod = AssignBoxStatToMonster(selectedMonster.fEditorDefeatBlockMod, txtBoxDefeatBlock);
		    m.fEditorDefeatArmorMod = AssignBoxStatToMonster(selectedMonster.fEditorDefeatArmorMod, txtBoxDefeatArmor);
		    m.fEditorDefeatParryMod = AssignBoxStatToMonster(selectedMonster.fEditorDefeatParryMod, txtBoxDefeatParry);
		
		    m.strMonsterTreasureTable = txtSpecialTreasureTable.Text;
		    // There is no fall-back here: the chance is parsed straight from the box text.
		    m.fMonsterTreasureTablePercent = dmUtilities.GetFloatValue(txtSpecialTreasureChance.Text);
		    m.bNoDropNoXP = chkNoXPNoDrop.Checked;

            // Enum.Parse throws if the knowledge text is not one of the enum names, including when
            // it is empty.
            m.monsterKnowledgeType = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), cboxKnowledge.Text);
		    // Build the editor data string
		    //
		
		    String strMonsterEditorData = "";
		
		    // Rebuilds the editor string in the layout Unpack reads, starting with the nine
		    // modifiers just parsed.
		    strMonsterEditorData += m.fEditorHealthMod+"|";
		    strMonsterEditorData += m.fEditorHitMod+"|"; 
		    strMonsterEditorData += m.fEditorDodgeMod+"|"; 
		    strMonsterEditorData += m.fEditorArmorMod+"|"; 
		    strMonsterEditorData += m.fEditorBlockMod+"|"; 
		    strMonsterEditorData += m.fEditorParryMod+"|"; 
		    strMonsterEditorData += m.fEditorDefeatArmorMod+"|"; 
		    strMonsterEditorData += m.fEditorDefeatBlockMod+"|";
		    strMonsterEditorData += m.fEditorDefeatParryMod+"|";
		
		
		
		    // Melee damage types
		    //
		
		    m.meleeAttacks = new List<dmDamageModifier>();

            
		
            // Every row adds its three texts to the string, even a skipped row, so the field count
            // stays 43; only rows with a real type become modifiers.
            for (int i = 0; i < 4; i++)
            {

                strMonsterEditorData += attackBoxes[i].typeBox.Text + "|";
                strMonsterEditorData += attackBoxes[i].damageString.Text + "|";
                strMonsterEditorData += attackBoxes[i].damageMultiplier.Text + "|";

                if (attackBoxes[i].typeBox.Text != defaultString && attackBoxes[i].typeBox.Text.ToLowerInvariant() != "none")
                {
                    // The type text is upper-cased before the case-sensitive Enum.Parse, so
                    // parsing only succeeds for text matching a DamageTypes member written in
                    // upper case; any other text throws.
                    dmDamageModifier dmgType = new dmDamageModifier((DamageTypes)Enum.Parse(typeof(DamageTypes), attackBoxes[i].typeBox.Text.ToUpperInvariant()));
                    dmgType.strAddedDamage = attackBoxes[i].damageString.Text;
                    dmgType.fDamageMultiplier = dmUtilities.GetFloatValue(attackBoxes[i].damageMultiplier.Text);
                    m.meleeAttacks.Add(dmgType);
                }
            }

		    // Damage resistances
		    //

            if (m.weaknessesAndResists != null)
            {
                // The resistance list is emptied in place, while melee got a new list above.
                m.weaknessesAndResists.Clear();
            }

            for (int i = 0; i < 5; i++)
            {
                strMonsterEditorData += defenseBoxes[i].typeBox.Text + "|";
                strMonsterEditorData += defenseBoxes[i].damageString.Text + "|";
                strMonsterEditorData += defenseBoxes[i].damageMultiplier.Text + "|";

                if (defenseBoxes[i].typeBox.Text != defaultString && defenseBoxes[i].typeBox.Text.ToLowerInvariant() != "none")
                {
                    dmDamageModifier dmgType = new dmDamageModifier((DamageTypes)Enum.Parse(typeof(DamageTypes), defenseBoxes[i].typeBox.Text.ToUpperInvariant()));
                    dmgType.strAddedDamage = defenseBoxes[i].damageString.Text;
                    dmgType.fDamageMultiplier = dmUtilities.GetFloatValue(defenseBoxes[i].damageMultiplier.Text);
                    m.weaknessesAndResists.Add(dmgType);
                }
            }
		
		
		    // Ranged attack stuff
		    //
		    
		    strMonsterEditorData += rangedBoxes.typeBox.Text+"|";
		    strMonsterEditorData += rangedBoxes.damageString.Text+"|";
		    strMonsterEditorData += rangedBoxes.damageMultiplier.Text+"|";
		    strMonsterEditorData += rangedBoxes.closeEnoughBox.Text+"|";
            strMonsterEditorData += rangedBoxes.rangeBox.Text+"|";
            strMonsterEditorData += rangedBoxes.rechargeBox.Text+"|";
            strMonsterEditorData += rangedBoxes.spriteBox.Text+"|";

            if (m.rangedAttacks != null)
            {
                m.rangedAttacks.Clear();
            }

            // Range, too-close distance, recharge and sprite reach the monster only when a ranged
            // type is chosen; otherwise they keep their old values even though the ranged list was
            // cleared.
            if (rangedBoxes.typeBox.Text != defaultString && rangedBoxes.typeBox.Text.ToLowerInvariant() != "none")
            {
                dmDamageModifier dmgType = new dmDamageModifier((DamageTypes)Enum.Parse(typeof(DamageTypes), rangedBoxes.typeBox.Text.ToUpperInvariant()));
                dmgType.strAddedDamage = rangedBoxes.damageString.Text;
                dmgType.fDamageMultiplier = dmUtilities.GetFloatValue(rangedBoxes.damageMultiplier.Text);
                m.rangedAttacks.Add(dmgType);
                m.rangedAttackRange = dmUtilities.GetIntValue(rangedBoxes.rangeBox.Text);
                m.fTooCloseDistance = dmUtilities.GetFloatValue(rangedBoxes.closeEnoughBox.Text);
                m.rangedAttackRechargeString = rangedBoxes.rechargeBox.Text;
                m.rangedAttackSpriteName = rangedBoxes.spriteBox.Text;
            }
		
		
		
		
		    // Storing the string and then calling UpdateActiveMonster unpacks it again, so the
		    // boxes, labels and modified stats all show the committed values.
		    m.strEditorDataString = strMonsterEditorData;
		    UpdateActiveMonster();
	    }
		
		
	//	Assign an int to the given monster stat, using the given TextBox, return the value

		private int AssignBoxStatToMonster(int iDefaultValue, TextBox tbox) {
            // Int overload with the same parse-and-rewrite as the float one below; callers passing
            // a float field get the float overload.
            int iRet = GetIntOrReturnDefault(tbox.Text, iDefaultValue);
		    tbox.Text = iRet.ToString();
		    return iRet;
        }

        private float AssignBoxStatToMonster(float fDefaultValue, TextBox tbox) {
            float iRet = GetFloatOrReturnDefault(tbox.Text, fDefaultValue);
		    tbox.Text = iRet.ToString();
		    return iRet;
	    }
		
	//	Sprite selection changed in the combo box, update the picture box
	//
		
		private void cboxSpriteList_SelectedIndexChanged(object sender, EventArgs e) {
		    int selectedIndex = cboxSpriteList.SelectedIndex;
		    // Ignores the -1 index reported when the selection is cleared.
		    if(selectedIndex < 0) return;
		    string spritename = (string)(cboxSpriteList.Items[selectedIndex]);
		    AssignSpriteToPictureBox(spritename);
	    }

		private void textBox1_TextChanged(object sender, EventArgs e) {
			
		}
	
		private void label2_Click(object sender, EventArgs e) {
		
		}
		
		// Write a textbox change when Enter has been pressed
		//
	
		private void statTextBoxKeyDown(object sender, KeyEventArgs e) {
		    // Enter commits the edit at once; leaving the box commits it as well.
		    if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return) {
				    CommitChangesToSelectedMonster();
				
		    }
	    }
	
		private void statTextBoxLeave(object sender, EventArgs e) {
		   CommitChangesToSelectedMonster();
		}
		
		
		private void label11_Click(object sender, EventArgs e) {
		
		}
		
		
	
		private void trackBar1_Scroll(object sender, EventArgs e) {
			
		}
		
		private void label12_Click(object sender, EventArgs e) {
		
		}
		
		/// <summary>
		/// This button's click saves all monsters, the same as Ctrl+S.
		/// </summary>
		private void btnUseDefaultStats_Click(object sender, EventArgs e) {
            WriteAllMonstersToDataFile();
        }
		


		private void textBox3_TextChanged(object sender, EventArgs e) {
			
		}
		
		
		
		
		
		
		
		private void label14_Click(object sender, EventArgs e) {
			
		}
		
		
		
		private void label13_Click(object sender, EventArgs e) {
		
		}
	
		
		
		private void txtDamageResistMultiplier_04_TextChanged(object sender, EventArgs e) {
			
		}
		
		private void txtDamageResistMultiplier_03_TextChanged(object sender, EventArgs e) {
			
		}
		
		private void txtDamageResistMultiplier_02_TextChanged(object sender, EventArgs e) {
			
		}
		
		private void txtDamageResistMultiplier_01_TextChanged(object sender, EventArgs e) {
			
		}
		
		
		
		
		
	
		private void txtDamageResistCode_04_TextChanged(object sender, EventArgs e) {
			
		}
		
		private void txtDamageResistCode_03_TextChanged(object sender, EventArgs e) {
			
		}
		
		private void txtDamageResistCode_01_TextChanged(object sender, EventArgs e) {
			
		}
		
		
		
		
		
		
		
		
		private void cboxDefenseType_04_SelectedIndexChanged(object sender, EventArgs e) {
			
		}
		
		private void cboxDefenseType_03_SelectedIndexChanged(object sender, EventArgs e) {
			
		}
		
		private void cboxDefenseType_02_SelectedIndexChanged(object sender, EventArgs e) {
			
		}
		
		private void cboxDefenseType_01_SelectedIndexChanged(object sender, EventArgs e) {
			
		}
		
		
		
		private void txtDamageResistMultiplier_00_TextChanged(object sender, EventArgs e) {
			
		}
		
		private void txtDamageResistCode_00_TextChanged(object sender, EventArgs e) {
			
		}
		
		
		private void cboxDefenseType_00_SelectedIndexChanged(object sender, EventArgs e) {
			
		}
		
		
	


        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void editMainForm_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void editMainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // With KeyPreview on, Ctrl+S reaches the form whichever control has focus; it saves
            // the monsters as last committed, so text in a box not yet left or confirmed with
            // Enter is not included.
            if (e.KeyCode == Keys.S && e.Control)
            {
                WriteAllMonstersToDataFile();
            }
        }
	}
}
