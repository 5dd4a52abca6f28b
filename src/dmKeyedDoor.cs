/*
 * Implements a door that stays locked until the hero spends one of a named key item. Archetype
 * init copies the key archetype and locked message, then forces the door locked and immune to
 * tossing and crushing; entity definitions fill the same two fields from "requiredkey" and
 * "lockedmessage". When the hero bumps the locked, closed door a dialog is spawned, and choosing
 * response 1 removes a key, clears those flags and tries to open the door. Save data holds only
 * the key archetype, written in a dmKeyedDoor element ahead of the base data.
 */
using System;
using System.Xml;

namespace DungeonMans
{
	public class dmKeyedDoor:dmDoor
	{
		public String strKeyArchetype;
		public String strDoorMessage;

		public override void InitFromArchetype (dmObject _arc)
		{
			dmKeyedDoor theArchetype = (dmKeyedDoor)_arc;
			this.strKeyArchetype = theArchetype.strKeyArchetype;
			this.strDoorMessage = theArchetype.strDoorMessage;
			// The three flags are set after the base call, so these values win over anything base
			// init assigns.
			base.InitFromArchetype (_arc);
			this.bCanNeverBeTossed = true;
			this.bCantBeCrushed = true;
			this.bLocked = true;
		}

		public override void WriteToSaveGame (XmlWriter writer)
		{
			writer.WriteStartElement ("dmKeyedDoor");

			// strDoorMessage is not part of the save element.
			writer.WriteElementString ("keyarc", this.strKeyArchetype);

			writer.WriteEndElement ();

			base.WriteToSaveGame (writer);
		}

		public override void ReadFromSaveGame (XmlReader reader, dmGame theGame)
		{
			// Without a dmKeyedDoor element at the current node the keyed data is skipped and base
			// reading starts here; otherwise the reads mirror the write order.
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmKeyedDoor") {
				reader.Read ();

				this.strKeyArchetype = reader.ReadElementContentAsString ();

				reader.ReadEndElement ();
			
			}

			base.ReadFromSaveGame (reader, theGame);
		}

		override public void BuildFromEntityDef(dvDefInfo def)
		{
			String key = null;
			String value = null;

			def.ResetCounter ();

			while (def.GetKeyAndValue(ref key,ref value))
			{
				key = key.ToLowerInvariant ();

				switch (key)
				{
				case "requiredkey":
					// The key archetype is stored lowercased, while the locked message keeps its
					// case.
					this.strKeyArchetype = value.ToLower ();
					break;
				case "lockedmessage":
					this.strDoorMessage = value;
					break;
				default:
					break;
				}

				def.Advance ();
			}

			base.BuildFromEntityDef (def);
		}



		override public bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if (this.bLocked == false) {
				return base.EncroachedBy (encroacher, theGame);
			}

			// Only a hero touching a closed door gets the dialog; base handling still runs
			// afterwards either way.
			if (this.bOpen == false && encroacher is dmHero) {
				dmHero theHero = (dmHero)encroacher;

				String keyName = theGame.GetItemNameFromArchetype (strKeyArchetype);


				int numKeys = theHero.GetItemQuantity (this.strKeyArchetype);


				dmDialogBox theDialog = new dmDialogBox ();

				theDialog.dialogInstigator = this;

				theDialog.instigatorSprites.Add (theHero.sprite);

				if (!String.IsNullOrEmpty (this.strDoorMessage)) {
					// Text before the first '|' becomes the dialog text and the next part the
					// single response, e.g. "Sealed|Leave" gives "Sealed" and "Leave"; with no '|'
					// the response is empty.
					String[] displayStrings = this.strDoorMessage.Split(new Char[] {'|'});

					theDialog.strDialogText = displayStrings [0];
					theDialog.iNumResponses = 1;
					theDialog.dialogResponses [0] = displayStrings.Length > 1 ? displayStrings [1] : "";
				} else if (numKeys == 0) {
					theDialog.strDialogText = "" + keyName + "";
					theDialog.iNumResponses = 1;
					theDialog.dialogResponses [0] = "";
				} else {
					theDialog.strDialogText = "" + keyName + "ੲ ߬ ƍ Օ " + numKeys.ToString ();
					// A second response exists only when no custom message is set and the hero
					// holds at least one key.
					theDialog.iNumResponses = 2;
					theDialog.dialogResponses [0] = "";
					theDialog.dialogResponses [1] = "Consume 1 " + keyName + "";
				}

				theGame.SpawnDialog (theDialog);
			}

			return base.EncroachedBy (encroacher, theGame);
		}

		override public void ProcessDialogResponse(int iResponseNum , dmGame theGame)
		{
			// Response 0 defers to base, response 1 spends a key and opens the door, and other
			// numbers do nothing.
			if (iResponseNum == 0)
			{
				base.ProcessDialogResponse (iResponseNum, theGame);
			}

			if (iResponseNum == 1)
			{
				dmHero theHero = theGame.dungeonMans;

				// The key is taken from theGame.dungeonMans, not from whoever encroached.
				theHero.RemoveItemFromInventory (strKeyArchetype, true);

				this.bLocked = false;
				this.bCanNeverBeTossed = false;
				this.bCantBeCrushed = false;
				TryOpenDoor (theHero);
			}
		}
	}
}
