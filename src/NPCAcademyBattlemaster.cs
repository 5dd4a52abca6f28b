/*
 * Runs the academy battlemaster's dialogue when the player's hero bumps into it. If at least one
 * Proof of Stremf unlock exists, the hero gets the spend-points menu; otherwise the hero gets a
 * greeting. Each dialog method builds a dmDialogBox with this NPC as instigator and records a
 * conversation key in strConversation before calling SpawnDialog. ProcessDialogResponse later
 * switches on that key to decide what the chosen response index means. Any other actor bumping the
 * NPC gets the base behavior.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
	public class NPCAcademyBattlemaster : dmTownsmans
	{
		/// <summary>
		/// Key of the last dialog shown, read by ProcessDialogResponse; only "offer_spend_points"
		/// and "explain_again" are acted on.
		/// </summary>
		string strConversation;

		/// <summary>
		/// Singular only for exactly one, so a count of 0 or 2 both get the plural wording.
		/// </summary>
		string ProofString(int iCount)
		{
			return iCount==1?"Proof of Stremf":"Proofs of Stremf";
		}

		/// <summary>
		/// Returns false for the hero, so the bump only starts a conversation, and the cast to
		/// dmHero relies on theGame.dungeonMans being the hero.
		/// </summary>
		public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if (encroacher != theGame.dungeonMans)
			{
				return base.EncroachedBy(encroacher, theGame);
			}

			dmHero hero = (dmHero)encroacher;
			if(dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF) > 0)
			{
				TalkToNewHeroAboutSpendingStremf(hero);
			}
			else
			{
				TalkToNewHero(hero);
			}

			return false;
		}

		void TalkToNewHeroAboutSpendingStremf(dmHero hero)
		{
			dmGame theGame = dmUtilities.theGame;

			int iStremfCount = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);
			int iPointsLeft = dmGazetteer.academyProgress.iUnspentProofsOfStremf;

			string diaText = "我聽說令尊過去一直為學院傲為佰爭光，特別頒發以下補助為祝賀。^5" + hero.Name + "同學有" + iStremfCount + " " + ProofString(iStremfCount) + "^7，";
			diaText += "" + iPointsLeft + " " + dmUtilities.Pluralize("point",iPointsLeft) + "提示分";
			dmDialogBox diag = new dmDialogBox();
			diag.dialogInstigator = this;
			diag.strDialogText = diaText;
			// Responses map to indices 0 to 2: index 0 enters spend mode, index 1 opens the
			// explanation, and index 2 is not handled, so it only closes the dialog.
			diag.iNumResponses = 3;
			diag.dialogResponses[0] = "";
			diag.dialogResponses[1] = "請解釋分配方式";
			diag.dialogResponses[2] = "返回";
			strConversation = "offer_spend_points";
			theGame.SpawnDialog(diag);
		}

		void TalkToNewHero(dmHero hero)
		{
			dmGame theGame = dmUtilities.theGame;

			string diaText = "你好 - 我是授課者 Professor " + hero.Name + "^7，^5" + hero.Name + "!";

			diaText += "敝校學生通過初試、第二試及第三試，完成學童的基本訓練。";

			diaText += "可否告知你目前在訓練中心開訓的課程 " + hero.Name + "^7?";
			dmDialogBox diag = new dmDialogBox();
			diag.strDialogText = diaText;
			diag.dialogInstigator = this;
			diag.iNumResponses = 4;
			diag.dialogResponses[0] = "已經開訓";
			diag.dialogResponses[1] = "何謂開訓?";
			diag.dialogResponses[2] = "夠了，" + hero.Name + "走了";
			diag.dialogResponses[3] = "k.";
			theGame.SpawnDialog(diag);
		}

		void TalkExplainPointsAgain(dmHero hero)
		{
			dmGame theGame = dmUtilities.theGame;
			int iStremfCount = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);
			int iPointsLeft = dmGazetteer.academyProgress.iUnspentProofsOfStremf;
			string diaText = "";
			diaText += "學童可使用Stremf補助金自行分配提示分的方式，加強其身心發育。";
			diaText += "";
			dmDialogBox diag = new dmDialogBox();
			diag.dialogInstigator = this;
			diag.strDialogText = diaText;
			// In the "explain_again" case only index 0 is handled and enters spend mode; index 1
			// just closes the dialog.
			diag.iNumResponses = 2;
			diag.dialogResponses[0] = "了解!";
			diag.dialogResponses[1] = "';請在解釋一次。";
			strConversation = "explain_again";
			theGame.SpawnDialog(diag);
		}

		/// <summary>
		/// The meaning of a response index depends on which dialog set strConversation last;
		/// indices not matched in a case do nothing.
		/// </summary>
		public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
		{
			switch (strConversation)
			{
				case "offer_spend_points":
					if (iResponseNum == 0)
					{
						theGame.EnterSpendProofsMode();
					}
					else if (iResponseNum == 1)
					{
						TalkExplainPointsAgain(theGame.dungeonMans);
					}

				break;
				case "explain_again":
				if (iResponseNum == 0)
				{
					theGame.EnterSpendProofsMode();
				}
				break;
			}
		}
	} // end NPCAcademyBattlemaster
}
