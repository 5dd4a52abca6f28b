/*
 * Holds one monster's knowledge progress and saves or restores four of its counters as child
 * elements of a dmMonsterKnowledge XML element. WriteToSaveGame and ReadFromSaveGame must keep the
 * same element order, because the reader takes values by position and not by name.
 */
using System;
using System.Xml;

namespace DungeonMans
{
    public class dmMonsterKnowledge
    {
        public Int32 iKnowledgePoints;
        public Int32 iCurrentKnowledgeRank;
        public Int32[] iRequiredKnowledgeForRank;

        public Int32 iHero_KnowledgePoints;
        public Int32 iHero_KnowledgeRank;
        public MonsterKnowledgeEnum myEnum;

        public void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmMonsterKnowledge");
            writer.WriteElementString("kp", iKnowledgePoints.ToString());
            writer.WriteElementString("ckr", iCurrentKnowledgeRank.ToString());
            writer.WriteElementString("h_kp", iHero_KnowledgePoints.ToString());
            writer.WriteElementString("h_kr", iHero_KnowledgeRank.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Does nothing unless the reader is on a dmMonsterKnowledge start element. The first Read
        /// steps inside, each following call consumes one child in write order, and ReadEndElement
        /// leaves the reader past the closing tag.
        /// </summary>
        public void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "dmMonsterKnowledge"))
            {
                reader.Read();
                iKnowledgePoints = reader.ReadElementContentAsInt();
                iCurrentKnowledgeRank = reader.ReadElementContentAsInt();
                iHero_KnowledgePoints = reader.ReadElementContentAsInt();
                iHero_KnowledgeRank = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
        }
    }
}
