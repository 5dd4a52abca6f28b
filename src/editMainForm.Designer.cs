namespace DungeonMans
{
    partial class editMainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pboxMonsterSprite = new System.Windows.Forms.PictureBox();
            this.cboxSpriteList = new System.Windows.Forms.ComboBox();
            this.txtBoxMonsterName = new System.Windows.Forms.TextBox();
            this.txtBoxLevel = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtBoxHit = new System.Windows.Forms.TextBox();
            this.txtBoxDodge = new System.Windows.Forms.TextBox();
            this.txtBoxBlock = new System.Windows.Forms.TextBox();
            this.txtBoxParry = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.txtBoxArmor = new System.Windows.Forms.TextBox();
            this.txtBoxDefeatBlock = new System.Windows.Forms.TextBox();
            this.txtBoxDefeatParry = new System.Windows.Forms.TextBox();
            this.txtBoxDefeatArmor = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.cboxMonsterType = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.btnUseDefaultStats = new System.Windows.Forms.Button();
            this.cboxDamageType_00 = new System.Windows.Forms.ComboBox();
            this.txtDamageCode_00 = new System.Windows.Forms.TextBox();
            this.txtDamageMultiplier_00 = new System.Windows.Forms.TextBox();
            this.txtDamageMultiplier_01 = new System.Windows.Forms.TextBox();
            this.txtDamageCode_01 = new System.Windows.Forms.TextBox();
            this.cboxDamageType_01 = new System.Windows.Forms.ComboBox();
            this.txtDamageMultiplier_02 = new System.Windows.Forms.TextBox();
            this.txtDamageCode_02 = new System.Windows.Forms.TextBox();
            this.cboxDamageType_02 = new System.Windows.Forms.ComboBox();
            this.txtDamageMultiplier_03 = new System.Windows.Forms.TextBox();
            this.txtDamageCode_03 = new System.Windows.Forms.TextBox();
            this.cboxDamageType_03 = new System.Windows.Forms.ComboBox();
            this.listBoxAllMonsters = new ListBoxAlphaSorted();
            this.lblDodgeVal = new System.Windows.Forms.Label();
            this.lblHitVal = new System.Windows.Forms.Label();
            this.lblBlockVal = new System.Windows.Forms.Label();
            this.lblDefeatBlockVal = new System.Windows.Forms.Label();
            this.lblDefeatParryVal = new System.Windows.Forms.Label();
            this.lblParryVal = new System.Windows.Forms.Label();
            this.lblArmorVal = new System.Windows.Forms.Label();
            this.lblDefeatArmorVal = new System.Windows.Forms.Label();
            this.lbllol = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.txtDamageResistMultiplier_00 = new System.Windows.Forms.TextBox();
            this.txtDamageResistCode_00 = new System.Windows.Forms.TextBox();
            this.cboxDefenseType_00 = new System.Windows.Forms.ComboBox();
            this.cboxDefenseType_01 = new System.Windows.Forms.ComboBox();
            this.cboxDefenseType_02 = new System.Windows.Forms.ComboBox();
            this.cboxDefenseType_03 = new System.Windows.Forms.ComboBox();
            this.cboxDefenseType_04 = new System.Windows.Forms.ComboBox();
            this.txtDamageResistCode_01 = new System.Windows.Forms.TextBox();
            this.txtDamageResistCode_02 = new System.Windows.Forms.TextBox();
            this.txtDamageResistCode_03 = new System.Windows.Forms.TextBox();
            this.txtDamageResistCode_04 = new System.Windows.Forms.TextBox();
            this.txtDamageResistMultiplier_01 = new System.Windows.Forms.TextBox();
            this.txtDamageResistMultiplier_02 = new System.Windows.Forms.TextBox();
            this.txtDamageResistMultiplier_03 = new System.Windows.Forms.TextBox();
            this.txtDamageResistMultiplier_04 = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtSpecialAttacks = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.txtRangedDamageMultiplier = new System.Windows.Forms.TextBox();
            this.txtRangedDamageCode = new System.Windows.Forms.TextBox();
            this.cboxRangedDamageType = new System.Windows.Forms.ComboBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtRangedCloseEnough = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.txtRangedRecharge = new System.Windows.Forms.TextBox();
            this.txtRangedSprite = new System.Windows.Forms.TextBox();
            this.txtRangedRange = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.txtBoxHealthMultiplier = new System.Windows.Forms.TextBox();
            this.chkNoXPNoDrop = new System.Windows.Forms.CheckBox();
            this.label20 = new System.Windows.Forms.Label();
            this.txtSpecialTreasureTable = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.txtSpecialTreasureChance = new System.Windows.Forms.TextBox();
            this.cboxKnowledge = new System.Windows.Forms.ComboBox();
            this.label22 = new System.Windows.Forms.Label();
            this.lblActualHP = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pboxMonsterSprite)).BeginInit();
            this.SuspendLayout();
            // 
            // pboxMonsterSprite
            // 
            this.pboxMonsterSprite.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.pboxMonsterSprite.Location = new System.Drawing.Point(1008, 38);
            this.pboxMonsterSprite.Name = "pboxMonsterSprite";
            this.pboxMonsterSprite.Size = new System.Drawing.Size(161, 159);
            this.pboxMonsterSprite.TabIndex = 1;
            this.pboxMonsterSprite.TabStop = false;
            // 
            // cboxSpriteList
            // 
            this.cboxSpriteList.FormattingEnabled = true;
            this.cboxSpriteList.Location = new System.Drawing.Point(1008, 203);
            this.cboxSpriteList.Name = "cboxSpriteList";
            this.cboxSpriteList.Size = new System.Drawing.Size(161, 21);
            this.cboxSpriteList.TabIndex = 2;
            this.cboxSpriteList.SelectedIndexChanged += new System.EventHandler(this.cboxSpriteList_SelectedIndexChanged);
            // 
            // txtBoxMonsterName
            // 
            this.txtBoxMonsterName.Font = new System.Drawing.Font("Kingthings Exeter", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBoxMonsterName.Location = new System.Drawing.Point(255, 38);
            this.txtBoxMonsterName.Name = "txtBoxMonsterName";
            this.txtBoxMonsterName.Size = new System.Drawing.Size(424, 44);
            this.txtBoxMonsterName.TabIndex = 4;
            this.txtBoxMonsterName.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // txtBoxLevel
            // 
            this.txtBoxLevel.Location = new System.Drawing.Point(778, 38);
            this.txtBoxLevel.Name = "txtBoxLevel";
            this.txtBoxLevel.Size = new System.Drawing.Size(46, 20);
            this.txtBoxLevel.TabIndex = 5;
            this.txtBoxLevel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxLevel.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(698, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(876, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "ۍ ʣ ";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // txtBoxHit
            // 
            this.txtBoxHit.Location = new System.Drawing.Point(879, 137);
            this.txtBoxHit.Name = "txtBoxHit";
            this.txtBoxHit.Size = new System.Drawing.Size(88, 20);
            this.txtBoxHit.TabIndex = 9;
            this.txtBoxHit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxHit.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // txtBoxDodge
            // 
            this.txtBoxDodge.Location = new System.Drawing.Point(736, 136);
            this.txtBoxDodge.Name = "txtBoxDodge";
            this.txtBoxDodge.Size = new System.Drawing.Size(88, 20);
            this.txtBoxDodge.TabIndex = 10;
            this.txtBoxDodge.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxDodge.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // txtBoxBlock
            // 
            this.txtBoxBlock.Location = new System.Drawing.Point(736, 185);
            this.txtBoxBlock.Name = "txtBoxBlock";
            this.txtBoxBlock.Size = new System.Drawing.Size(88, 20);
            this.txtBoxBlock.TabIndex = 11;
            this.txtBoxBlock.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxBlock.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // txtBoxParry
            // 
            this.txtBoxParry.Location = new System.Drawing.Point(736, 229);
            this.txtBoxParry.Name = "txtBoxParry";
            this.txtBoxParry.Size = new System.Drawing.Size(88, 20);
            this.txtBoxParry.TabIndex = 12;
            this.txtBoxParry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxParry.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(876, 117);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Ǵ Ҍ ";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(734, 212);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(31, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "ҷ ս ";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(733, 117);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(39, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "ऺ \u09CA ";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(733, 166);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(34, 13);
            this.label6.TabIndex = 16;
            this.label6.Text = "֕ ӌ ";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(734, 255);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(34, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "Ҩ ۑ ";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtBoxArmor
            // 
            this.txtBoxArmor.Location = new System.Drawing.Point(737, 274);
            this.txtBoxArmor.Name = "txtBoxArmor";
            this.txtBoxArmor.Size = new System.Drawing.Size(87, 20);
            this.txtBoxArmor.TabIndex = 17;
            this.txtBoxArmor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxArmor.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // txtBoxDefeatBlock
            // 
            this.txtBoxDefeatBlock.Location = new System.Drawing.Point(879, 185);
            this.txtBoxDefeatBlock.Name = "txtBoxDefeatBlock";
            this.txtBoxDefeatBlock.Size = new System.Drawing.Size(88, 20);
            this.txtBoxDefeatBlock.TabIndex = 19;
            this.txtBoxDefeatBlock.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxDefeatBlock.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // txtBoxDefeatParry
            // 
            this.txtBoxDefeatParry.Location = new System.Drawing.Point(879, 229);
            this.txtBoxDefeatParry.Name = "txtBoxDefeatParry";
            this.txtBoxDefeatParry.Size = new System.Drawing.Size(88, 20);
            this.txtBoxDefeatParry.TabIndex = 20;
            this.txtBoxDefeatParry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxDefeatParry.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // txtBoxDefeatArmor
            // 
            this.txtBoxDefeatArmor.Location = new System.Drawing.Point(879, 274);
            this.txtBoxDefeatArmor.Name = "txtBoxDefeatArmor";
            this.txtBoxDefeatArmor.Size = new System.Drawing.Size(88, 20);
            this.txtBoxDefeatArmor.TabIndex = 21;
            this.txtBoxDefeatArmor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.statTextBoxKeyDown);
            this.txtBoxDefeatArmor.Leave += new System.EventHandler(this.statTextBoxLeave);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(876, 167);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(69, 13);
            this.label8.TabIndex = 22;
            this.label8.Text = "֕ ӌ Ǵ ܣ ";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(876, 212);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(66, 13);
            this.label9.TabIndex = 23;
            this.label9.Text = "";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(876, 255);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(69, 13);
            this.label10.TabIndex = 24;
            this.label10.Text = "";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboxMonsterType
            // 
            this.cboxMonsterType.FormattingEnabled = true;
            this.cboxMonsterType.Location = new System.Drawing.Point(874, 38);
            this.cboxMonsterType.Name = "cboxMonsterType";
            this.cboxMonsterType.Size = new System.Drawing.Size(93, 21);
            this.cboxMonsterType.TabIndex = 25;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(837, 41);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(31, 13);
            this.label11.TabIndex = 26;
            this.label11.Text = "Type";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label11.Click += new System.EventHandler(this.label11_Click);
            // 
            // btnUseDefaultStats
            // 
            this.btnUseDefaultStats.Location = new System.Drawing.Point(12, 8);
            this.btnUseDefaultStats.Name = "btnUseDefaultStats";
            this.btnUseDefaultStats.Size = new System.Drawing.Size(231, 24);
            this.btnUseDefaultStats.TabIndex = 27;
            this.btnUseDefaultStats.Text = "";
            this.btnUseDefaultStats.UseVisualStyleBackColor = true;
            this.btnUseDefaultStats.Click += new System.EventHandler(this.btnUseDefaultStats_Click);
            // 
            // cboxDamageType_00
            // 
            this.cboxDamageType_00.FormattingEnabled = true;
            this.cboxDamageType_00.Location = new System.Drawing.Point(255, 114);
            this.cboxDamageType_00.Name = "cboxDamageType_00";
            this.cboxDamageType_00.Size = new System.Drawing.Size(121, 21);
            this.cboxDamageType_00.TabIndex = 28;
            this.cboxDamageType_00.Tag = "0";
            // 
            // txtDamageCode_00
            // 
            this.txtDamageCode_00.Location = new System.Drawing.Point(383, 114);
            this.txtDamageCode_00.Name = "txtDamageCode_00";
            this.txtDamageCode_00.Size = new System.Drawing.Size(151, 20);
            this.txtDamageCode_00.TabIndex = 29;
            // 
            // txtDamageMultiplier_00
            // 
            this.txtDamageMultiplier_00.Location = new System.Drawing.Point(540, 115);
            this.txtDamageMultiplier_00.Name = "txtDamageMultiplier_00";
            this.txtDamageMultiplier_00.Size = new System.Drawing.Size(100, 20);
            this.txtDamageMultiplier_00.TabIndex = 30;
            // 
            // txtDamageMultiplier_01
            // 
            this.txtDamageMultiplier_01.Location = new System.Drawing.Point(540, 141);
            this.txtDamageMultiplier_01.Name = "txtDamageMultiplier_01";
            this.txtDamageMultiplier_01.Size = new System.Drawing.Size(100, 20);
            this.txtDamageMultiplier_01.TabIndex = 33;
            // 
            // txtDamageCode_01
            // 
            this.txtDamageCode_01.Location = new System.Drawing.Point(383, 140);
            this.txtDamageCode_01.Name = "txtDamageCode_01";
            this.txtDamageCode_01.Size = new System.Drawing.Size(151, 20);
            this.txtDamageCode_01.TabIndex = 32;
            // 
            // cboxDamageType_01
            // 
            this.cboxDamageType_01.FormattingEnabled = true;
            this.cboxDamageType_01.Location = new System.Drawing.Point(255, 140);
            this.cboxDamageType_01.Name = "cboxDamageType_01";
            this.cboxDamageType_01.Size = new System.Drawing.Size(121, 21);
            this.cboxDamageType_01.TabIndex = 31;
            this.cboxDamageType_01.Tag = "0";
            // 
            // txtDamageMultiplier_02
            // 
            this.txtDamageMultiplier_02.Location = new System.Drawing.Point(540, 168);
            this.txtDamageMultiplier_02.Name = "txtDamageMultiplier_02";
            this.txtDamageMultiplier_02.Size = new System.Drawing.Size(100, 20);
            this.txtDamageMultiplier_02.TabIndex = 36;
            // 
            // txtDamageCode_02
            // 
            this.txtDamageCode_02.Location = new System.Drawing.Point(383, 167);
            this.txtDamageCode_02.Name = "txtDamageCode_02";
            this.txtDamageCode_02.Size = new System.Drawing.Size(151, 20);
            this.txtDamageCode_02.TabIndex = 35;
            // 
            // cboxDamageType_02
            // 
            this.cboxDamageType_02.FormattingEnabled = true;
            this.cboxDamageType_02.Location = new System.Drawing.Point(255, 167);
            this.cboxDamageType_02.Name = "cboxDamageType_02";
            this.cboxDamageType_02.Size = new System.Drawing.Size(121, 21);
            this.cboxDamageType_02.TabIndex = 34;
            this.cboxDamageType_02.Tag = "0";
            // 
            // txtDamageMultiplier_03
            // 
            this.txtDamageMultiplier_03.Location = new System.Drawing.Point(540, 194);
            this.txtDamageMultiplier_03.Name = "txtDamageMultiplier_03";
            this.txtDamageMultiplier_03.Size = new System.Drawing.Size(100, 20);
            this.txtDamageMultiplier_03.TabIndex = 39;
            // 
            // txtDamageCode_03
            // 
            this.txtDamageCode_03.Location = new System.Drawing.Point(383, 193);
            this.txtDamageCode_03.Name = "txtDamageCode_03";
            this.txtDamageCode_03.Size = new System.Drawing.Size(151, 20);
            this.txtDamageCode_03.TabIndex = 38;
            // 
            // cboxDamageType_03
            // 
            this.cboxDamageType_03.FormattingEnabled = true;
            this.cboxDamageType_03.Location = new System.Drawing.Point(255, 193);
            this.cboxDamageType_03.Name = "cboxDamageType_03";
            this.cboxDamageType_03.Size = new System.Drawing.Size(121, 21);
            this.cboxDamageType_03.TabIndex = 37;
            this.cboxDamageType_03.Tag = "0";
            // 
            // listBoxAllMonsters
            // 
            this.listBoxAllMonsters.FormattingEnabled = true;
            this.listBoxAllMonsters.Location = new System.Drawing.Point(12, 38);
            this.listBoxAllMonsters.Name = "listBoxAllMonsters";
            this.listBoxAllMonsters.Size = new System.Drawing.Size(225, 563);
            this.listBoxAllMonsters.TabIndex = 3;
            this.listBoxAllMonsters.SelectedValueChanged += new System.EventHandler(this.listBoxAllMonsters_SelectedValueChanged);
            // 
            // lblDodgeVal
            // 
            this.lblDodgeVal.AutoSize = true;
            this.lblDodgeVal.Location = new System.Drawing.Point(783, 117);
            this.lblDodgeVal.Name = "lblDodgeVal";
            this.lblDodgeVal.Size = new System.Drawing.Size(41, 13);
            this.lblDodgeVal.TabIndex = 40;
            this.lblDodgeVal.Text = "label12";
            this.lblDodgeVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblHitVal
            // 
            this.lblHitVal.AutoSize = true;
            this.lblHitVal.Location = new System.Drawing.Point(951, 117);
            this.lblHitVal.Name = "lblHitVal";
            this.lblHitVal.Size = new System.Drawing.Size(41, 13);
            this.lblHitVal.TabIndex = 41;
            this.lblHitVal.Text = "label12";
            this.lblHitVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBlockVal
            // 
            this.lblBlockVal.AutoSize = true;
            this.lblBlockVal.Location = new System.Drawing.Point(783, 167);
            this.lblBlockVal.Name = "lblBlockVal";
            this.lblBlockVal.Size = new System.Drawing.Size(41, 13);
            this.lblBlockVal.TabIndex = 42;
            this.lblBlockVal.Text = "label12";
            this.lblBlockVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblDefeatBlockVal
            // 
            this.lblDefeatBlockVal.AutoSize = true;
            this.lblDefeatBlockVal.Location = new System.Drawing.Point(951, 166);
            this.lblDefeatBlockVal.Name = "lblDefeatBlockVal";
            this.lblDefeatBlockVal.Size = new System.Drawing.Size(41, 13);
            this.lblDefeatBlockVal.TabIndex = 43;
            this.lblDefeatBlockVal.Text = "label12";
            this.lblDefeatBlockVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblDefeatParryVal
            // 
            this.lblDefeatParryVal.AutoSize = true;
            this.lblDefeatParryVal.Location = new System.Drawing.Point(951, 210);
            this.lblDefeatParryVal.Name = "lblDefeatParryVal";
            this.lblDefeatParryVal.Size = new System.Drawing.Size(41, 13);
            this.lblDefeatParryVal.TabIndex = 44;
            this.lblDefeatParryVal.Text = "label12";
            this.lblDefeatParryVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblParryVal
            // 
            this.lblParryVal.AutoSize = true;
            this.lblParryVal.Location = new System.Drawing.Point(783, 212);
            this.lblParryVal.Name = "lblParryVal";
            this.lblParryVal.Size = new System.Drawing.Size(41, 13);
            this.lblParryVal.TabIndex = 45;
            this.lblParryVal.Text = "label12";
            this.lblParryVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblArmorVal
            // 
            this.lblArmorVal.AutoSize = true;
            this.lblArmorVal.Location = new System.Drawing.Point(783, 255);
            this.lblArmorVal.Name = "lblArmorVal";
            this.lblArmorVal.Size = new System.Drawing.Size(41, 13);
            this.lblArmorVal.TabIndex = 46;
            this.lblArmorVal.Text = "label12";
            this.lblArmorVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblDefeatArmorVal
            // 
            this.lblDefeatArmorVal.AutoSize = true;
            this.lblDefeatArmorVal.Location = new System.Drawing.Point(951, 255);
            this.lblDefeatArmorVal.Name = "lblDefeatArmorVal";
            this.lblDefeatArmorVal.Size = new System.Drawing.Size(41, 13);
            this.lblDefeatArmorVal.TabIndex = 47;
            this.lblDefeatArmorVal.Text = "label12";
            this.lblDefeatArmorVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbllol
            // 
            this.lbllol.AutoSize = true;
            this.lbllol.Location = new System.Drawing.Point(734, 69);
            this.lbllol.Name = "lbllol";
            this.lbllol.Size = new System.Drawing.Size(82, 13);
            this.lbllol.TabIndex = 48;
            this.lbllol.Text = "";
            this.lbllol.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(252, 97);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(43, 13);
            this.label12.TabIndex = 49;
            this.label12.Text = "ԉ Ǵ ";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label12.Click += new System.EventHandler(this.label12_Click);
            // 
            // txtDamageResistMultiplier_00
            // 
            this.txtDamageResistMultiplier_00.Location = new System.Drawing.Point(540, 383);
            this.txtDamageResistMultiplier_00.Name = "txtDamageResistMultiplier_00";
            this.txtDamageResistMultiplier_00.Size = new System.Drawing.Size(100, 20);
            this.txtDamageResistMultiplier_00.TabIndex = 52;
            this.txtDamageResistMultiplier_00.TextChanged += new System.EventHandler(this.txtDamageResistMultiplier_00_TextChanged);
            // 
            // txtDamageResistCode_00
            // 
            this.txtDamageResistCode_00.Location = new System.Drawing.Point(383, 382);
            this.txtDamageResistCode_00.Name = "txtDamageResistCode_00";
            this.txtDamageResistCode_00.Size = new System.Drawing.Size(151, 20);
            this.txtDamageResistCode_00.TabIndex = 51;
            this.txtDamageResistCode_00.TextChanged += new System.EventHandler(this.txtDamageResistCode_00_TextChanged);
            // 
            // cboxDefenseType_00
            // 
            this.cboxDefenseType_00.FormattingEnabled = true;
            this.cboxDefenseType_00.Location = new System.Drawing.Point(255, 382);
            this.cboxDefenseType_00.Name = "cboxDefenseType_00";
            this.cboxDefenseType_00.Size = new System.Drawing.Size(121, 21);
            this.cboxDefenseType_00.TabIndex = 50;
            this.cboxDefenseType_00.Tag = "0";
            this.cboxDefenseType_00.SelectedIndexChanged += new System.EventHandler(this.cboxDefenseType_00_SelectedIndexChanged);
            // 
            // cboxDefenseType_01
            // 
            this.cboxDefenseType_01.FormattingEnabled = true;
            this.cboxDefenseType_01.Location = new System.Drawing.Point(255, 409);
            this.cboxDefenseType_01.Name = "cboxDefenseType_01";
            this.cboxDefenseType_01.Size = new System.Drawing.Size(121, 21);
            this.cboxDefenseType_01.TabIndex = 53;
            this.cboxDefenseType_01.Tag = "0";
            this.cboxDefenseType_01.SelectedIndexChanged += new System.EventHandler(this.cboxDefenseType_01_SelectedIndexChanged);
            // 
            // cboxDefenseType_02
            // 
            this.cboxDefenseType_02.FormattingEnabled = true;
            this.cboxDefenseType_02.Location = new System.Drawing.Point(255, 436);
            this.cboxDefenseType_02.Name = "cboxDefenseType_02";
            this.cboxDefenseType_02.Size = new System.Drawing.Size(121, 21);
            this.cboxDefenseType_02.TabIndex = 54;
            this.cboxDefenseType_02.Tag = "0";
            this.cboxDefenseType_02.SelectedIndexChanged += new System.EventHandler(this.cboxDefenseType_02_SelectedIndexChanged);
            // 
            // cboxDefenseType_03
            // 
            this.cboxDefenseType_03.FormattingEnabled = true;
            this.cboxDefenseType_03.Location = new System.Drawing.Point(255, 463);
            this.cboxDefenseType_03.Name = "cboxDefenseType_03";
            this.cboxDefenseType_03.Size = new System.Drawing.Size(121, 21);
            this.cboxDefenseType_03.TabIndex = 55;
            this.cboxDefenseType_03.Tag = "0";
            this.cboxDefenseType_03.SelectedIndexChanged += new System.EventHandler(this.cboxDefenseType_03_SelectedIndexChanged);
            // 
            // cboxDefenseType_04
            // 
            this.cboxDefenseType_04.FormattingEnabled = true;
            this.cboxDefenseType_04.Location = new System.Drawing.Point(255, 490);
            this.cboxDefenseType_04.Name = "cboxDefenseType_04";
            this.cboxDefenseType_04.Size = new System.Drawing.Size(121, 21);
            this.cboxDefenseType_04.TabIndex = 56;
            this.cboxDefenseType_04.Tag = "0";
            this.cboxDefenseType_04.SelectedIndexChanged += new System.EventHandler(this.cboxDefenseType_04_SelectedIndexChanged);
            // 
            // txtDamageResistCode_01
            // 
            this.txtDamageResistCode_01.Location = new System.Drawing.Point(383, 410);
            this.txtDamageResistCode_01.Name = "txtDamageResistCode_01";
            this.txtDamageResistCode_01.Size = new System.Drawing.Size(151, 20);
            this.txtDamageResistCode_01.TabIndex = 57;
            this.txtDamageResistCode_01.TextChanged += new System.EventHandler(this.txtDamageResistCode_01_TextChanged);
            // 
            // txtDamageResistCode_02
            // 
            this.txtDamageResistCode_02.Location = new System.Drawing.Point(383, 437);
            this.txtDamageResistCode_02.Name = "txtDamageResistCode_02";
            this.txtDamageResistCode_02.Size = new System.Drawing.Size(151, 20);
            this.txtDamageResistCode_02.TabIndex = 58;
            this.txtDamageResistCode_02.TextChanged += new System.EventHandler(this.textBox3_TextChanged);
            // 
            // txtDamageResistCode_03
            // 
            this.txtDamageResistCode_03.Location = new System.Drawing.Point(383, 464);
            this.txtDamageResistCode_03.Name = "txtDamageResistCode_03";
            this.txtDamageResistCode_03.Size = new System.Drawing.Size(151, 20);
            this.txtDamageResistCode_03.TabIndex = 59;
            this.txtDamageResistCode_03.TextChanged += new System.EventHandler(this.txtDamageResistCode_03_TextChanged);
            // 
            // txtDamageResistCode_04
            // 
            this.txtDamageResistCode_04.Location = new System.Drawing.Point(383, 491);
            this.txtDamageResistCode_04.Name = "txtDamageResistCode_04";
            this.txtDamageResistCode_04.Size = new System.Drawing.Size(151, 20);
            this.txtDamageResistCode_04.TabIndex = 60;
            this.txtDamageResistCode_04.TextChanged += new System.EventHandler(this.txtDamageResistCode_04_TextChanged);
            // 
            // txtDamageResistMultiplier_01
            // 
            this.txtDamageResistMultiplier_01.Location = new System.Drawing.Point(540, 410);
            this.txtDamageResistMultiplier_01.Name = "txtDamageResistMultiplier_01";
            this.txtDamageResistMultiplier_01.Size = new System.Drawing.Size(100, 20);
            this.txtDamageResistMultiplier_01.TabIndex = 61;
            this.txtDamageResistMultiplier_01.TextChanged += new System.EventHandler(this.txtDamageResistMultiplier_01_TextChanged);
            // 
            // txtDamageResistMultiplier_02
            // 
            this.txtDamageResistMultiplier_02.Location = new System.Drawing.Point(540, 437);
            this.txtDamageResistMultiplier_02.Name = "txtDamageResistMultiplier_02";
            this.txtDamageResistMultiplier_02.Size = new System.Drawing.Size(100, 20);
            this.txtDamageResistMultiplier_02.TabIndex = 62;
            this.txtDamageResistMultiplier_02.TextChanged += new System.EventHandler(this.txtDamageResistMultiplier_02_TextChanged);
            // 
            // txtDamageResistMultiplier_03
            // 
            this.txtDamageResistMultiplier_03.Location = new System.Drawing.Point(540, 464);
            this.txtDamageResistMultiplier_03.Name = "txtDamageResistMultiplier_03";
            this.txtDamageResistMultiplier_03.Size = new System.Drawing.Size(100, 20);
            this.txtDamageResistMultiplier_03.TabIndex = 63;
            this.txtDamageResistMultiplier_03.TextChanged += new System.EventHandler(this.txtDamageResistMultiplier_03_TextChanged);
            // 
            // txtDamageResistMultiplier_04
            // 
            this.txtDamageResistMultiplier_04.Location = new System.Drawing.Point(540, 491);
            this.txtDamageResistMultiplier_04.Name = "txtDamageResistMultiplier_04";
            this.txtDamageResistMultiplier_04.Size = new System.Drawing.Size(100, 20);
            this.txtDamageResistMultiplier_04.TabIndex = 64;
            this.txtDamageResistMultiplier_04.TextChanged += new System.EventHandler(this.txtDamageResistMultiplier_04_TextChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(252, 366);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(52, 13);
            this.label13.TabIndex = 65;
            this.label13.Text = "\u09D6 Ц ";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label13.Click += new System.EventHandler(this.label13_Click);
            // 
            // txtSpecialAttacks
            // 
            this.txtSpecialAttacks.Location = new System.Drawing.Point(255, 537);
            this.txtSpecialAttacks.Multiline = true;
            this.txtSpecialAttacks.Name = "txtSpecialAttacks";
            this.txtSpecialAttacks.Size = new System.Drawing.Size(385, 64);
            this.txtSpecialAttacks.TabIndex = 66;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(252, 521);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(47, 13);
            this.label14.TabIndex = 67;
            this.label14.Text = "ژ ׇ ";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label14.Click += new System.EventHandler(this.label14_Click);
            // 
            // txtRangedDamageMultiplier
            // 
            this.txtRangedDamageMultiplier.Location = new System.Drawing.Point(540, 248);
            this.txtRangedDamageMultiplier.Name = "txtRangedDamageMultiplier";
            this.txtRangedDamageMultiplier.Size = new System.Drawing.Size(100, 20);
            this.txtRangedDamageMultiplier.TabIndex = 70;
            // 
            // txtRangedDamageCode
            // 
            this.txtRangedDamageCode.Location = new System.Drawing.Point(383, 247);
            this.txtRangedDamageCode.Name = "txtRangedDamageCode";
            this.txtRangedDamageCode.Size = new System.Drawing.Size(151, 20);
            this.txtRangedDamageCode.TabIndex = 69;
            // 
            // cboxRangedDamageType
            // 
            this.cboxRangedDamageType.FormattingEnabled = true;
            this.cboxRangedDamageType.Location = new System.Drawing.Point(255, 247);
            this.cboxRangedDamageType.Name = "cboxRangedDamageType";
            this.cboxRangedDamageType.Size = new System.Drawing.Size(121, 21);
            this.cboxRangedDamageType.TabIndex = 68;
            this.cboxRangedDamageType.Tag = "0";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(252, 229);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(79, 13);
            this.label15.TabIndex = 71;
            this.label15.Text = "";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtRangedCloseEnough
            // 
            this.txtRangedCloseEnough.Location = new System.Drawing.Point(255, 297);
            this.txtRangedCloseEnough.Name = "txtRangedCloseEnough";
            this.txtRangedCloseEnough.Size = new System.Drawing.Size(49, 20);
            this.txtRangedCloseEnough.TabIndex = 72;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(252, 281);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(70, 13);
            this.label16.TabIndex = 73;
            this.label16.Text = "CloseEnough";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(328, 281);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(54, 13);
            this.label17.TabIndex = 74;
            this.label17.Text = "Ƽ ࠔ ";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(471, 281);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(65, 13);
            this.label18.TabIndex = 75;
            this.label18.Text = "͝ ޕ ɿ \u074B ";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtRangedRecharge
            // 
            this.txtRangedRecharge.Location = new System.Drawing.Point(331, 297);
            this.txtRangedRecharge.Name = "txtRangedRecharge";
            this.txtRangedRecharge.Size = new System.Drawing.Size(49, 20);
            this.txtRangedRecharge.TabIndex = 76;
            // 
            // txtRangedSprite
            // 
            this.txtRangedSprite.Location = new System.Drawing.Point(476, 297);
            this.txtRangedSprite.Name = "txtRangedSprite";
            this.txtRangedSprite.Size = new System.Drawing.Size(164, 20);
            this.txtRangedSprite.TabIndex = 77;
            // 
            // txtRangedRange
            // 
            this.txtRangedRange.Location = new System.Drawing.Point(399, 297);
            this.txtRangedRange.Name = "txtRangedRange";
            this.txtRangedRange.Size = new System.Drawing.Size(49, 20);
            this.txtRangedRange.TabIndex = 78;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(396, 281);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(39, 13);
            this.label19.TabIndex = 79;
            this.label19.Text = "ॡ ݏ ";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtBoxHealthMultiplier
            // 
            this.txtBoxHealthMultiplier.Location = new System.Drawing.Point(736, 90);
            this.txtBoxHealthMultiplier.Name = "txtBoxHealthMultiplier";
            this.txtBoxHealthMultiplier.Size = new System.Drawing.Size(88, 20);
            this.txtBoxHealthMultiplier.TabIndex = 80;
            // 
            // chkNoXPNoDrop
            // 
            this.chkNoXPNoDrop.AutoSize = true;
            this.chkNoXPNoDrop.Location = new System.Drawing.Point(737, 383);
            this.chkNoXPNoDrop.Name = "chkNoXPNoDrop";
            this.chkNoXPNoDrop.Size = new System.Drawing.Size(108, 17);
            this.chkNoXPNoDrop.TabIndex = 81;
            this.chkNoXPNoDrop.Text = "";
            this.chkNoXPNoDrop.UseVisualStyleBackColor = true;
            this.chkNoXPNoDrop.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(733, 409);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(117, 13);
            this.label20.TabIndex = 82;
            this.label20.Text = "ژ ׇ Ϳ ࡶ ࢛ ";
            // 
            // txtSpecialTreasureTable
            // 
            this.txtSpecialTreasureTable.Location = new System.Drawing.Point(736, 425);
            this.txtSpecialTreasureTable.Name = "txtSpecialTreasureTable";
            this.txtSpecialTreasureTable.Size = new System.Drawing.Size(202, 20);
            this.txtSpecialTreasureTable.TabIndex = 83;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(951, 410);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(44, 13);
            this.label21.TabIndex = 84;
            this.label21.Text = "դ ڳ ";
            // 
            // txtSpecialTreasureChance
            // 
            this.txtSpecialTreasureChance.Location = new System.Drawing.Point(954, 425);
            this.txtSpecialTreasureChance.Name = "txtSpecialTreasureChance";
            this.txtSpecialTreasureChance.Size = new System.Drawing.Size(41, 20);
            this.txtSpecialTreasureChance.TabIndex = 85;
            // 
            // cboxKnowledge
            // 
            this.cboxKnowledge.FormattingEnabled = true;
            this.cboxKnowledge.Location = new System.Drawing.Point(737, 464);
            this.cboxKnowledge.Name = "cboxKnowledge";
            this.cboxKnowledge.Size = new System.Drawing.Size(201, 21);
            this.cboxKnowledge.TabIndex = 86;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(734, 448);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(87, 13);
            this.label22.TabIndex = 87;
            this.label22.Text = "ܙ ࣍ ތ ̙ ";
            // 
            // lblActualHP
            // 
            this.lblActualHP.AutoSize = true;
            this.lblActualHP.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblActualHP.Location = new System.Drawing.Point(875, 85);
            this.lblActualHP.Name = "lblActualHP";
            this.lblActualHP.Size = new System.Drawing.Size(73, 24);
            this.lblActualHP.TabIndex = 88;
            this.lblActualHP.Text = "ۍ ʣ ";
            this.lblActualHP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // editMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1181, 610);
            this.Controls.Add(this.lblActualHP);
            this.Controls.Add(this.label22);
            this.Controls.Add(this.cboxKnowledge);
            this.Controls.Add(this.txtSpecialTreasureChance);
            this.Controls.Add(this.label21);
            this.Controls.Add(this.txtSpecialTreasureTable);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.chkNoXPNoDrop);
            this.Controls.Add(this.txtBoxHealthMultiplier);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.txtRangedRange);
            this.Controls.Add(this.txtRangedSprite);
            this.Controls.Add(this.txtRangedRecharge);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.txtRangedCloseEnough);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.txtRangedDamageMultiplier);
            this.Controls.Add(this.txtRangedDamageCode);
            this.Controls.Add(this.cboxRangedDamageType);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtSpecialAttacks);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txtDamageResistMultiplier_04);
            this.Controls.Add(this.txtDamageResistMultiplier_03);
            this.Controls.Add(this.txtDamageResistMultiplier_02);
            this.Controls.Add(this.txtDamageResistMultiplier_01);
            this.Controls.Add(this.txtDamageResistCode_04);
            this.Controls.Add(this.txtDamageResistCode_03);
            this.Controls.Add(this.txtDamageResistCode_02);
            this.Controls.Add(this.txtDamageResistCode_01);
            this.Controls.Add(this.cboxDefenseType_04);
            this.Controls.Add(this.cboxDefenseType_03);
            this.Controls.Add(this.cboxDefenseType_02);
            this.Controls.Add(this.cboxDefenseType_01);
            this.Controls.Add(this.txtDamageResistMultiplier_00);
            this.Controls.Add(this.txtDamageResistCode_00);
            this.Controls.Add(this.cboxDefenseType_00);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.lbllol);
            this.Controls.Add(this.lblDefeatArmorVal);
            this.Controls.Add(this.lblArmorVal);
            this.Controls.Add(this.lblParryVal);
            this.Controls.Add(this.lblDefeatParryVal);
            this.Controls.Add(this.lblDefeatBlockVal);
            this.Controls.Add(this.lblBlockVal);
            this.Controls.Add(this.lblHitVal);
            this.Controls.Add(this.lblDodgeVal);
            this.Controls.Add(this.txtDamageMultiplier_03);
            this.Controls.Add(this.txtDamageCode_03);
            this.Controls.Add(this.cboxDamageType_03);
            this.Controls.Add(this.txtDamageMultiplier_02);
            this.Controls.Add(this.txtDamageCode_02);
            this.Controls.Add(this.cboxDamageType_02);
            this.Controls.Add(this.txtDamageMultiplier_01);
            this.Controls.Add(this.txtDamageCode_01);
            this.Controls.Add(this.cboxDamageType_01);
            this.Controls.Add(this.txtDamageMultiplier_00);
            this.Controls.Add(this.txtDamageCode_00);
            this.Controls.Add(this.cboxDamageType_00);
            this.Controls.Add(this.btnUseDefaultStats);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.cboxMonsterType);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtBoxDefeatArmor);
            this.Controls.Add(this.txtBoxDefeatParry);
            this.Controls.Add(this.txtBoxDefeatBlock);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtBoxArmor);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtBoxParry);
            this.Controls.Add(this.txtBoxBlock);
            this.Controls.Add(this.txtBoxDodge);
            this.Controls.Add(this.txtBoxHit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtBoxLevel);
            this.Controls.Add(this.txtBoxMonsterName);
            this.Controls.Add(this.listBoxAllMonsters);
            this.Controls.Add(this.cboxSpriteList);
            this.Controls.Add(this.pboxMonsterSprite);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.KeyPreview = true;
            this.Name = "editMainForm";
            this.Text = "Dungeonmans Monster Forge";
            this.Load += new System.EventHandler(this.editMainForm_Load);
            this.Shown += new System.EventHandler(this.editMainForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.editMainForm_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.editMainForm_KeyPress);
            ((System.ComponentModel.ISupportInitialize)(this.pboxMonsterSprite)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pboxMonsterSprite;
        private System.Windows.Forms.ComboBox cboxSpriteList;
        private ListBoxAlphaSorted listBoxAllMonsters;
        private System.Windows.Forms.TextBox txtBoxMonsterName;
        private System.Windows.Forms.TextBox txtBoxLevel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtBoxHit;
        private System.Windows.Forms.TextBox txtBoxDodge;
        private System.Windows.Forms.TextBox txtBoxBlock;
        private System.Windows.Forms.TextBox txtBoxParry;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtBoxArmor;
        private System.Windows.Forms.TextBox txtBoxDefeatBlock;
        private System.Windows.Forms.TextBox txtBoxDefeatParry;
        private System.Windows.Forms.TextBox txtBoxDefeatArmor;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cboxMonsterType;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button btnUseDefaultStats;
        private System.Windows.Forms.ComboBox cboxDamageType_00;
        private System.Windows.Forms.TextBox txtDamageCode_00;
        private System.Windows.Forms.TextBox txtDamageMultiplier_00;
        private System.Windows.Forms.TextBox txtDamageMultiplier_01;
        private System.Windows.Forms.TextBox txtDamageCode_01;
        private System.Windows.Forms.ComboBox cboxDamageType_01;
        private System.Windows.Forms.TextBox txtDamageMultiplier_02;
        private System.Windows.Forms.TextBox txtDamageCode_02;
        private System.Windows.Forms.ComboBox cboxDamageType_02;
        private System.Windows.Forms.TextBox txtDamageMultiplier_03;
        private System.Windows.Forms.TextBox txtDamageCode_03;
        private System.Windows.Forms.ComboBox cboxDamageType_03;
        private System.Windows.Forms.Label lblDodgeVal;
        private System.Windows.Forms.Label lblHitVal;
        private System.Windows.Forms.Label lblBlockVal;
        private System.Windows.Forms.Label lblDefeatBlockVal;
        private System.Windows.Forms.Label lblDefeatParryVal;
        private System.Windows.Forms.Label lblParryVal;
        private System.Windows.Forms.Label lblArmorVal;
        private System.Windows.Forms.Label lblDefeatArmorVal;
        private System.Windows.Forms.Label lbllol;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtDamageResistMultiplier_00;
        private System.Windows.Forms.TextBox txtDamageResistCode_00;
        private System.Windows.Forms.ComboBox cboxDefenseType_00;
        private System.Windows.Forms.ComboBox cboxDefenseType_01;
        private System.Windows.Forms.ComboBox cboxDefenseType_02;
        private System.Windows.Forms.ComboBox cboxDefenseType_03;
        private System.Windows.Forms.ComboBox cboxDefenseType_04;
        private System.Windows.Forms.TextBox txtDamageResistCode_01;
        private System.Windows.Forms.TextBox txtDamageResistCode_02;
        private System.Windows.Forms.TextBox txtDamageResistCode_03;
        private System.Windows.Forms.TextBox txtDamageResistCode_04;
        private System.Windows.Forms.TextBox txtDamageResistMultiplier_01;
        private System.Windows.Forms.TextBox txtDamageResistMultiplier_02;
        private System.Windows.Forms.TextBox txtDamageResistMultiplier_03;
        private System.Windows.Forms.TextBox txtDamageResistMultiplier_04;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtSpecialAttacks;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtRangedDamageMultiplier;
        private System.Windows.Forms.TextBox txtRangedDamageCode;
        private System.Windows.Forms.ComboBox cboxRangedDamageType;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtRangedCloseEnough;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtRangedRecharge;
        private System.Windows.Forms.TextBox txtRangedSprite;
        private System.Windows.Forms.TextBox txtRangedRange;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox txtBoxHealthMultiplier;
        private System.Windows.Forms.CheckBox chkNoXPNoDrop;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.TextBox txtSpecialTreasureTable;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.TextBox txtSpecialTreasureChance;
        private System.Windows.Forms.ComboBox cboxKnowledge;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label lblActualHP;
    }
}
