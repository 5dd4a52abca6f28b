/*
 * Lets the hero pay a fixed coin price to be teleported to a stored destination where three linked
 * treasure chests are spawned. Walking into the actor opens a dialog whose number of choices
 * depends on the hero's coins. The chosen response charges the hero and spawns the chests at the
 * first three stored treasure locations. Each chest's contents are rolled separately, with the
 * paid tier picking the item tables. The treasure locations and destination are kept in the save
 * game alongside the base actor data.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
	public class dmBlingReaper : dmUsableActor
	{
		/// <summary>
		/// Where the hero is sent after paying; it is saved and restored with the actor.
		/// </summary>
		public LocValue teleportDestination;
		/// <summary>
		/// Chest spawn points, filled through AddTreasureLocation; PrepareTreasureChestsRank reads
		/// indexes 0 to 2.
		/// </summary>
		private List<LocValue> treasureLocs;

		public override void InitFromArchetype (dmObject _arc)
		{
			
			base.InitFromArchetype (_arc);
			
		}
		
		public  override void  BuildFromEntityDef(dvDefInfo def)
		{
			
			base.BuildFromEntityDef (def);
		}
	

		//----------------------------------------------------------------------
		// saving/loading
	
		public override void  WriteToSaveGame (XmlWriter writer)
		{
			// Creating an empty list here means a save made before any location was added writes a
			// count of 0.
			if (treasureLocs == null)
			{
				//just in case
				treasureLocs = new List<LocValue>();
			}
			
			
			// The element's layout is the count, each location, then the teleport destination, and
			// ReadFromSaveGame reads them back in that order.
			writer.WriteStartElement ("dmBlingReaper");
			
			
			writer.WriteElementString ("count", (treasureLocs.Count).ToString ());
			foreach (LocValue l in treasureLocs)
			{
				l.WriteToXMLFile (ref writer);
			}
			
			
			teleportDestination.WriteToXMLFile (ref writer);
			
			writer.WriteEndElement ();
			
			// Base data is written after this element, so ReadFromSaveGame must consume this
			// element before calling the base reader.
			base.WriteToSaveGame (writer);
		}
		
		
		public override void  ReadFromSaveGame (XmlReader reader, dmGame theGame)
		{
			
			int count;
			int i;
			LocValue lReadIn;
			
			// The list is reset first, so a reader not positioned on this element leaves the actor
			// with no treasure locations.
			treasureLocs = new List<LocValue>();
			
			if (reader.NodeType == XmlNodeType.Element)
			{
				if (reader.Name == "dmBlingReaper")
				{
					reader.Read ();
					
					// The count written by WriteToSaveGame says how many LocValue entries follow
					// before the teleport destination.
					count = reader.ReadElementContentAsInt ();
					for (i = 0; i < count; ++i)
					{
						lReadIn = new LocValue ();
						lReadIn.ReadFromXMLFile (reader);
						treasureLocs.Add (lReadIn);
					}
					
					teleportDestination = new LocValue ();
					teleportDestination.ReadFromXMLFile (reader);
					
					reader.ReadEndElement ();
				}
			}
			
			base.ReadFromSaveGame (reader, theGame);
		}


		//----------------------------------------------------------------------
	
		public override bool EncroachedBy (dmActor encroacher, dmGame theGame)
		{
			
			if ((encroacher is dmHero))
			{
				dmHero enchHero = (dmHero)(encroacher);
				dmDialogBox dialog = new dmDialogBox();
				dialog.dialogInstigator = this;
				// The dialog offers one choice per tier the hero can afford, e.g. 2,500,000 coins
				// gives responses 0 and 1, while 10,000,000 or more also adds response 2.
				if (enchHero.iMoney >= 10 * 1000 * 1000)
				{
					dialog.strDialogText = "";
					dialog.iNumResponses = 3;
					dialog.dialogResponses[0] = "";
					dialog.dialogResponses[1] = dmUtilities.ConvertIntToCoinString (1000 * 1000) + " lucky.";
					dialog.dialogResponses[2] = dmUtilities.ConvertIntToCoinString (10 * 1000 * 1000) + " L U X U R Y!";
				}
				else if (enchHero.iMoney >= 1000 * 1000)
				{
					dialog.strDialogText = "";
					dialog.iNumResponses = 2;
					dialog.dialogResponses[0] = "";
					dialog.dialogResponses[1] = dmUtilities.ConvertIntToCoinString (1000 * 1000) + " lucky.";
				}
				else
				{
					dialog.strDialogText = dmUtilities.ConvertIntToCoinString (1000 * 1000) + " /per chest/";
					dialog.iNumResponses = 1;
					dialog.dialogResponses[0] = "";
				}
				theGame.SpawnDialog (dialog);
			}
			
			// The base handling runs for every encroacher, including heroes who were just shown
			// the dialog.
			return base.EncroachedBy (encroacher, theGame);
		}
		
		public LocValue AddTreasureLocation (LocValue l)
		{
			if (treasureLocs == null)
			{
				treasureLocs = new List<LocValue>();
			}
			
			
			// Duplicate locations are ignored, so three distinct points must be added to spawn
			// three chests.
			if (treasureLocs.Contains (l) == false)
			{
				treasureLocs.Add (l);
			}
			
			return l;
		}
		
		public override void ProcessDialogResponse (int iResponseNum, dmGame theGame)
		{
			
			dmHero enchHero = theGame.dungeonMans;
			
			switch (iResponseNum)
			{
			
				// Response 0 returns before the chests, teleport and base handling, so the hero
				// pays nothing and stays put.
				case 0:
				{
					return;
				}
				case 1:
				{
					TakeMoneyFromPlayer (enchHero, 1 * 1000 * 1000);
					break;
				}
				case 2:
				{
					TakeMoneyFromPlayer (enchHero, 10 * 1000 * 1000);
					break;
				}
			}
			
			// Response 1 becomes chest rank 0 and response 2 becomes rank 1, which picks the
			// higher item tables.
			PrepareTreasureChestsRank (iResponseNum - 1);
			
			theGame.TeleportHeroToLocation (teleportDestination);
			theGame.AddStringToLog ("");
			
			
			base.ProcessDialogResponse (iResponseNum, theGame);
		}
		
		
		private void  TakeMoneyFromPlayer (dmHero hero, int iMoney)
		{
			
			hero.iMoney -= iMoney;
			
			dmAudio.PlayFX ("pickup_coin");
		}


		/// <summary>
		/// Spawns one chest on each of the first three treasure locations in the current level, all
		/// at the same rank.
		/// </summary>
		private void  PrepareTreasureChestsRank (int iChestRank)
		{
			
			dmGame g = dmUtilities.theGame;
			dmDungeonLevel d = (dmDungeonLevel)(g.theCurrentLevel);
	
			
			dmSingleUseConjuringBox box;
			
			
			box = (dmSingleUseConjuringBox)(g.SpawnActorFromArchetype ("single_use_fancy_chest"));
			d.AddObjectToTile (box,(int)treasureLocs[0].X, (int)treasureLocs[0].Y);
			DecideWhatTheHellToPutInTheChest (box, iChestRank);
			
			
			dmSingleUseConjuringBox box2;
			box2 = (dmSingleUseConjuringBox)(g.SpawnActorFromArchetype ("single_use_fancy_chest"));
			d.AddObjectToTile (box2,(int)treasureLocs[1].X, (int)treasureLocs[1].Y);
			DecideWhatTheHellToPutInTheChest (box2, iChestRank);
			
			
			dmSingleUseConjuringBox box3;
			box3 = (dmSingleUseConjuringBox)(g.SpawnActorFromArchetype ("single_use_fancy_chest"));
			d.AddObjectToTile (box3,(int)treasureLocs[2].X, (int)treasureLocs[2].Y);
			DecideWhatTheHellToPutInTheChest (box3, iChestRank);
			
			
			// Every chest is linked to the other two, giving each box both of its partners.
			box.LinkToBox (box2);
			box.LinkToBox (box3);
			
			box2.LinkToBox (box);
			box2.LinkToBox (box3);
			
			box3.LinkToBox (box);
			box3.LinkToBox (box2);
		}
		
		
		private void  DecideWhatTheHellToPutInTheChest (dmSingleUseConjuringBox box, int iChestRank)
		{
			
			int iRoll;
			
			
			// A 1d20 roll yields 1 to 20, and each value falls into exactly one branch below.
			iRoll = dmUtilities.RollDice ("1d20");
			
			dmGame g = dmUtilities.theGame;
			
			
			// Rolls 1 to 3 give a fixed item, an epic weapon or an epic armor, each with a chance
			// of 1 in 20.
			if (iRoll == 1)
			{
				box.strItemEnchant = "";
				box.strArchetypeOfThingToSpawn = "academyitem_star_shard";
				box.bIsItem = true;
				
			}
			else if (iRoll == 2)
			{
				box.strItemEnchant = "tt_epic_loot_weapon_prefixes_master";
				
				if (iChestRank == 0)
				{
					box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable ("tt_epic_loot_treasure_weapons_1", 0);
				}
				else
				{
					box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable ("tt_epic_loot_treasure_weapons_2", 0);
				}
				
				box.bIsItem = true;
			}
			else if (iRoll == 3)
			{
				box.strItemEnchant = "tt_epic_loot_armor_prefixes_master";
				
				if (iChestRank == 0)
				{
					box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable ("tt_epic_loot_treasure_armor_1", 0);
				}
				else
				{
					box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable ("tt_epic_loot_treasure_armor_2", 0);
				}
				
				
				box.bIsItem = true;
			}
			else if (iRoll < 10)
			{
				box.strItemEnchant = "tt_weapon_rack_prefixes_03";
				
				if (iChestRank == 0)
				{
					box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable ("tt_weapons_6", 0);
				}
				else
				{
					box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable ("tt_weapons_9", 0);
				}
				
				
				box.bIsItem = true;
			}
			else if (iRoll < 18)
			{
				box.strArchetypeOfThingToSpawn = dmUtilities.GetTableEntry ("generic_humanoid_boss", g.dungeonMans.iLevel + 3);
				box.iChampionRank = 1;
			}
			else if (iRoll < 20)
			{
				box.strArchetypeOfThingToSpawn = dmUtilities.GetTableEntry ("generic_humanoid_boss", g.dungeonMans.iLevel + 3);
				box.iChampionRank = 2;
			}
			else if (iRoll == 20)
			{
				box.strArchetypeOfThingToSpawn = "purpleated_jibbasnap";
				box.iChampionRank = 2;
			}
			
		}
	}
}
