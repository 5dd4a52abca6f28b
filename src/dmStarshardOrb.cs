using System;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A usable orb that holds star shards up to a maximum. Its contents are either
    /// stored on the orb itself or drawn from the academy's star shard pool.
    /// Walking into it as the hero shows a dialog until star shards have been
    /// discovered, and afterwards enters the move-shards mode.
    /// </summary>
    public class dmStarshardOrb : dmUsableActor
    {
        int iContainedShards;
        int iMaxShards;
        public bool bOrbContentTiedToAcademy = false; // makes the orb draw from the academy pool instead of its own contents.

        public override void InitFromArchetype(dmObject _arc)
        {
            dmStarshardOrb theArchetype = (dmStarshardOrb)_arc;
            iMaxShards = theArchetype.iMaxShards;
            bOrbContentTiedToAcademy = theArchetype.bOrbContentTiedToAcademy;

            base.InitFromArchetype(_arc);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                switch (key)
                {
                    #region maxshards
                    case ("maxshards"):
                        // NOTES: Maximum number of shards the orb can hold
                        iMaxShards = dmUtilities.GetIntValue(value);
                        break;
                    #endregion
                    #region academyorb
                    case ("academyorb"):
                        // NOTES: orb contents come from the academy pool
                        this.bOrbContentTiedToAcademy = dmUtilities.ParseBoolean(value);
                        break;
                    #endregion
                    default: 
                        break;
                }
                def.Advance();
            }

            // Base Class Creation
            base.BuildFromEntityDef(def);
        }
        #region Serialization
        /// <summary>
        /// Starshard Orbs store their contained and maximum shards.
        /// </summary>
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmStarshardOrb");
            writer.WriteElementString("contained", iContainedShards.ToString());
            writer.WriteElementString("max", iMaxShards.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        /// <summary>
        /// Verifies it's a dmStarshardOrb element, then loads the contained and
        /// maximum shard values.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmStarshardOrb")
            {
                reader.Read();
                iContainedShards = reader.ReadElementContentAsInt();
                iMaxShards = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
        #endregion
        /// <summary>
        /// Gets the Starshard orb's contained shards: Either its own, or the academy's
        /// pool if bOrbContentTiedToAcademy is set.
        /// </summary>
        public int GetContainedShards()
        {
            if (this.bOrbContentTiedToAcademy)
            {
                return dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD);
            }
            return iContainedShards;
        }

        /// <summary>
        /// Gets the maximum number of star shards the orb can store.
        /// </summary>
        public int GetMaxShards()
        {
            return iMaxShards;
        }
        /// <summary>
        /// Stores a new shard value, either in the academy progress or on the orb itself.
        /// </summary>
        /// <param name="iNewValue"></param>
        public void CommitNewShardValue(int iNewValue)
        {
            if (this.bOrbContentTiedToAcademy)
            {
                dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(
                    AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD,
                    iNewValue);
            }
            else
            {
                iContainedShards = iNewValue;
            }
        }

        /// <summary>
        /// Consuming the shards:  AcademyProgress or the orb's own content.
        /// </summary>
        public bool ConsumeShards(int iConsumeCount)
        {
            if (this.bOrbContentTiedToAcademy)
            {
                int iAcademyShards = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD);
                if (iAcademyShards < iConsumeCount)
                {
                    return false;
                }
                iAcademyShards -= iConsumeCount;
                dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(
                    AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD,
                    iAcademyShards);
            }
            else
            {
                if (iContainedShards < iConsumeCount)
                {
                    return false;
                }
                iContainedShards -= iConsumeCount;
            }
            return true;
        }

        /// <summary>
        /// Initiates the activation of the Orb, or shows the orb's dialog if star shards
        /// have not been discovered yet.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                if (!dmGazetteer.bStarshardDiscovered)
                {
                    dmDialogBox charData = new dmDialogBox();
                    charData.strDialogText = "";
                    charData.iNumResponses = 1;
                    charData.dialogResponses[0] = "";
                    charData.dialogInstigator = this;
                    theGame.SpawnDialog(charData);
                    return base.EncroachedBy(encroacher, theGame);
                }
                else
                {
                    theGame.EnterMoveShardsMode(this);
                    return base.EncroachedBy(encroacher, theGame);
                }
            }
            else
            {
                return base.EncroachedBy(encroacher, theGame);
            }
        }
    }
}
