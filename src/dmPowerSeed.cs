/*
 * Models an object placed on a map tile that launches a special power from its own Location toward
 * endLocation during end-of-turn recovery. PlantSeed fills in its settings, adds it to the level
 * tile and anchors any emitter the power asks for while planted. EndOfTurnRecovery decides whether
 * to fire, then counts iRoundsToPulse down and removes the seed once the count is spent, unless it
 * stays forever. Saving writes the planter's ID and the power's archetype name. Loading keeps
 * these in holding fields until PostLoadCleanup turns them back into objects and rebuilds the
 * emitter.
 */
using System;
using System.Xml;

namespace DungeonMans
{
public class dmPowerSeed : dmUpdateActor
{
    public dmActor seedPlanter;
    public dmSpecialPower powerToPulse;
    public bool bPulseEveryRound;
    public bool bStayActiveForever;
    public int iRoundsToPulse;
    public LocValue endLocation;

	/// <summary>
	/// These hold the values read from a save until PostLoadCleanup can resolve them into
	/// seedPlanter and powerToPulse.
	/// </summary>
	int seedPlanterIDForLoading;
    string strSpecialPowerForLoading;
	
    // ------------------------------------------------------------------------------------------------------

    public void PlantSeed(dmGame theGame, LocValue plantLocation, LocValue _endLocation, int roundsToPulse, bool pulseEveryRound, bool stayActiveForever, dmSpecialPower power, dmActor sourceActor)
    {
        seedPlanter = sourceActor;
        bPulseEveryRound = pulseEveryRound;
        bStayActiveForever = stayActiveForever;
        this.Location = plantLocation;
        endLocation = _endLocation;
        this.iRoundsToPulse = roundsToPulse;
		this.powerToPulse = power;

        // Location is set above first, because the tile it is added to comes from Location.
        theGame.theCurrentLevel.AddObjectToTile(this, Location.X, Location.Y);

        if (power.strEmitterWhilePlanted != null)
        {
            dmEmitter emitter = theGame.SpawnEmitterFromArchetype(power.strEmitterWhilePlanted);
            emitter.Location = plantLocation;
            this.anchoredEmitter.Add(emitter);
        }
    }

	// ------------------------------------------------------------------------------------------------------

	public override void Update(dmGame theGame)
    {
        // Base update runs only when the world is not updating this tick, or the game is waiting
        // for Enter/Space, or the update is delayed. Otherwise the call does nothing.
        if (!theGame.bUpdateWorldThisTick ||
            theGame.bWaitingForPlayerToPressEnterOrSpace ||
            theGame.bDelayingUpdate)
        {
            base.Update(theGame);
        }
    }
    // ------------------------------------------------------------------------------------------------------

    public override void EndOfTurnRecovery()
    {
        dmGame theGame = dmUtilities.theGame;

        // A one-shot seed planted with 2 rounds skips two turns, counting 2→1→0, then fires on the
        // third turn and is removed. With bPulseEveryRound, the same seed fires on all three
        // turns.
        if ( bPulseEveryRound || bStayActiveForever || iRoundsToPulse == 0)
        {
            // With no planter, for example a saved planter ID of 0, the seed itself is passed as
            // the source of the power.
            if (seedPlanter != null)
            {
                powerToPulse.LaunchSpecialPower(seedPlanter, Location, endLocation, theGame);
            }
            else
            {
                powerToPulse.LaunchSpecialPower(this, Location, endLocation, theGame);
            }
        }

        if (iRoundsToPulse > 0)
        {
            iRoundsToPulse--;
        }
        else
        {
            // A seed with bStayActiveForever keeps its count at 0 and fires every turn without
            // being removed.
            if (!bStayActiveForever)
            {
                RemoveMeFromGame(theGame);
            }
        }

        base.EndOfTurnRecovery();
    }

    // ------------------------------------------------------------------------------------------------------

    public override void WriteToSaveGame(XmlWriter writer)
    {
        // The elements are read back by position, so this order must match ReadFromSaveGame
        // exactly. Booleans are lowercased because XmlReader's boolean reader expects the XML
        // Schema forms "true" and "false".
        writer.WriteStartElement("dmPowerSeed");

        if (seedPlanter != null)
        {
            writer.WriteElementString("planter_id", seedPlanter.m_id.ToString());
        }
        else
        {
            // 0 stands for "no planter", and PostLoadCleanup skips the lookup for it.
            writer.WriteElementString("planter_id", "0");
        }

        writer.WriteElementString("power", powerToPulse.ArchetypeName);
        writer.WriteElementString("pulseeveryround", bPulseEveryRound.ToString().ToLowerInvariant());
        writer.WriteElementString("pulseforever", bStayActiveForever.ToString().ToLowerInvariant());
        writer.WriteElementString("roundstopulse", iRoundsToPulse.ToString().ToLowerInvariant());

        endLocation.WriteToXMLFile(ref writer);

        writer.WriteEndElement();
        // The base data follows the closed dmPowerSeed element, matching the read order, where the
        // base reads last.
        base.WriteToSaveGame(writer);
    }

    // ------------------------------------------------------------------------------------------------------

    public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
    {
        if (reader.NodeType == XmlNodeType.Element &&
            reader.Name == "dmPowerSeed")
        {
            // Moves past the start tag. The following reads then consume the child elements in
            // write order without checking their names.
            reader.Read();

            seedPlanterIDForLoading = reader.ReadElementContentAsInt();
            strSpecialPowerForLoading= reader.ReadElementContentAsString();
            bPulseEveryRound = reader.ReadElementContentAsBoolean();
            bStayActiveForever = reader.ReadElementContentAsBoolean();
            iRoundsToPulse = reader.ReadElementContentAsInt();

            endLocation.ReadFromXMLFile(reader);

            reader.ReadEndElement();
        }

        // This flag is set even when the element was absent, so PostLoadCleanup runs either way.
        this.bNeedPostLoadCleanup = true;

        base.ReadFromSaveGame(reader, theGame);
    }

    // ------------------------------------------------------------------------------------------------------

    public override void PostLoadCleanup(dmGame theGame)
    {
        if (seedPlanterIDForLoading != 0)
        {
            seedPlanter = dmUtilities.GetGameActorByID(seedPlanterIDForLoading);
        }

        // If no element was read, the name stays null and powerToPulse is left unresolved.
        if (strSpecialPowerForLoading != null)
        {
            powerToPulse = (dmSpecialPower)theGame.GetGenerationDataArchetype(strSpecialPowerForLoading);

            // Rebuilds the planted emitter just as PlantSeed does, at the loaded Location.
            if (powerToPulse.strEmitterWhilePlanted != null)
            {
                dmEmitter emitter = theGame.SpawnEmitterFromArchetype(powerToPulse.strEmitterWhilePlanted);
                emitter.Location = Location;
                this.anchoredEmitter.Add(emitter);
            }
        }


        base.PostLoadCleanup(theGame);
    }
}
}
