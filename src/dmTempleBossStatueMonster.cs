/*
 * Statue monster tied to a temple boss. It saves and restores the boss by actor id, and when it
 * dies it advances a counter on the boss's temple behavior power, shows a banter dialog for that
 * count, and may move the boss into its second phase. The boss reference is rebuilt from the id
 * only in PostLoadCleanup, so it is null between ReadFromSaveGame and that call. Every death
 * leaves a broken statue prop, a sound and a puff emitter at the statue's location.
 */
namespace DungeonMans
{
	// DUNGEON MANS
	public class dmTempleBossStatueMonster : dmMonster
	{
		public dmMonster attachedBoss;
		public int id_attachedBoss;

		public override void WriteToSaveGame(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("dmTempleBossStatueMonster");
			if (attachedBoss != null)
			{
				// -1 marks that there is no boss; PostLoadCleanup only resolves ids above 0.
				writer.WriteElementString("bossid", attachedBoss.m_id.ToString());
			}
			else
			{
				writer.WriteElementString("bossid", "-1");
			}
			writer.WriteEndElement();

			base.WriteToSaveGame(writer);
		}

		public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmTempleBossStatueMonster")
			{
				reader.ReadStartElement();
				id_attachedBoss = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
				// Moves past the statue element's end tag before the base reader runs.
				reader.Read();
			}

			base.ReadFromSaveGame(reader, theGame);
		}

		public override void PostLoadCleanup(dmGame theGame)
		{
			base.PostLoadCleanup(theGame);

			if (id_attachedBoss > 0)
			{
				attachedBoss = (dmMonster)dmUtilities.GetGameActorByID(id_attachedBoss);
			}
		}

		public override void Died(dmActor killer)
		{
			base.Died(killer);
			dmGame theGame = dmUtilities.theGame;

			bool bShowBossTooStrongMessage = false;
			if (attachedBoss != null)
			{
				foreach (dmSpecialPower sp in attachedBoss.specialPowers)
				{
					if (sp.ArchetypeName == "sp_temple_boss_behavior")
					{
						// iStoredValues[2] counts statue deaths on that boss power; only the count
						// reaching 4 sets the phase-two flag here.
						sp.iStoredValues[2]++;
						bShowBossTooStrongMessage = sp.iStoredValues[2] == 4;

						theGame.AddStringToLog(sp.iStoredValues[2] + "ə ׅ ʊ ੯ ");

						dmDialogBox d = new dmDialogBox();
						d.dialogInstigator = theGame.dungeonMans;
						d.instigatorSprites.Add(attachedBoss.sprite);
						d.bUseInstigatorSpriteList = true;
						d.strName = attachedBoss.Name;
						d.iNumResponses = 1;

						string lbanter = "";
						string lresponse = "";

						// Counts 1 to 4 each choose their own dialog text and response, count 4
						// also sets the hero's dialog reason, and higher counts keep the strings
						// as initialized.
						switch (sp.iStoredValues[2])
						{
							case 1:
								lbanter = @"";
								lresponse = @"";
								break;
							case 2:
								lbanter = @"";
								lresponse = @"";
								break;
							case 3:
								lbanter = @"";
								lresponse = @"˥ ąą";
								break;
							case 4:
								lbanter = @"";
								lresponse = @"";
								theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_CraplordBanter;
								break;
							default:
								break;
						}
						d.strDialogText = lbanter;
						d.dialogResponses[0] = lresponse;
						theGame.SpawnDialog(d);
					}
				}
			}

			// Check to see if there are other actors who need the boss still alive.
			if (!bShowBossTooStrongMessage)
			{
				// If the count did not reach 4, phase two still triggers when no actor with this
				// statue's archetype remains in the update list.
				bShowBossTooStrongMessage = true;
				foreach (dmActor a in theGame.allUpdateActors)
				{
					if (a.ArchetypeName == ArchetypeName)
					{
						bShowBossTooStrongMessage = false;
						break;
					}
				}
			}


			if (bShowBossTooStrongMessage && attachedBoss != null)
			{
				dmStatusEffect se = null;
				// If several matching effects exist, the last one found is the one removed.
				foreach(dmStatusEffect see in attachedBoss.statusEffects)
				{
					if(see.ArchetypeName == "temple_boss_battle_effect")
					{
						se = see;
					}
				}

				if(se!=null)
					attachedBoss.RemoveStatusEffect(se);

				// Phase two adds its status effect and enables ranged attacks for the boss.
				attachedBoss.AddNewStatusEffect("temple_boss_battle_effect_phase_2", attachedBoss);

				attachedBoss.bCanRangedAttack = true;
			}

			// These steps follow every death, whether or not a boss is attached.
			dmUtilities.theGame.theCurrentLevel.SpawnActorProp((int)Location.X, (int)Location.Y, "obstacle_temple_boss_statue_broken");

			dmAudio.PlayFX("statue_break");

			dmEmitter puff = dmUtilities.theGame.SpawnEmitterFromArchetype("summoning_poof");
			puff.Location = Location;
		}
	}
}
