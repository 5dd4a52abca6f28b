using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace DungeonMans
{
    public class dmTriggerVolume : dmUpdateActor
    {
        #region Properties

        // Is this trigger volume checking for collisions (which screw up pathfinding at times)
        public bool bActive;
        public bool bHasTriggerCount;
        public int iTriggerCount;
        public Rectangle triggerArea;

        private List<dmActor> actorsToTrigger;
        private List<int> id_actorsToTrigger; // Used on when reading a level save file 

        #endregion

        // Constructor
        public dmTriggerVolume() {
            actorsToTrigger = new List<dmActor>();
        }

        // Update an actor/trigger
        public override void Update(dmGame theGame)
        {
            base.Update(theGame); // anim etc
            if (!bActive)
                return;
            foreach (dmUpdateActor act in theGame.allUpdateActors)
            {
                if (act is dmHero)
                {
                    Point pointToCheck = new Point(act.Location.X, act.Location.Y);
                    if (triggerArea.Contains(pointToCheck))
                    {
                    }
                }
            }
        }

        // Create a rectangular trigger area (x, y, width, height) in PIXEL coordinates
        public void CreateTriggerArea(Rectangle rect, int iMaxTriggerCount)
        {
            triggerArea = rect;
            if (iMaxTriggerCount > 0)
            {
                bHasTriggerCount = true;
                iTriggerCount = iMaxTriggerCount;
            }
        }

        // Save this trigger to xml
        public override void WriteToSaveGame(XmlWriter writer)
        {
            // Need to write connected actors..have to save a bit of special data for those here
            writer.WriteStartElement("dmTriggerVolume");
            writer.WriteElementString("connected_actors", actorsToTrigger.Count.ToString());
            if (actorsToTrigger.Count > 0)
            {
                foreach (dmActor act in actorsToTrigger)
                {
                    writer.WriteElementString("id_"+act.m_id, act.m_id.ToString());
                }
            }
            writer.WriteEndElement();

            // Save base object to xml
            base.WriteToSaveGame(writer);
        }

        // Load the object (or part of it) from the Xml stream
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Read this object
            id_actorsToTrigger = new List<int>();
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTriggerVolume")
            {
                reader.Read();
                // Get the list of id's of actors this trigger volume controls
                int iConnectedActors = reader.ReadElementContentAsInt();
                for (int loop = 0; loop < iConnectedActors; loop++)
                {
                    id_actorsToTrigger.Add(reader.ReadElementContentAsInt());
                }
                reader.ReadEndElement();
            }

            // Read parent object
            base.ReadFromSaveGame(reader, theGame);
        }

        // Do cleanup on any non-saveable refs    
        public override void PostLoadCleanup(dmGame theGame)
        {
            // Convert stored Actor ID's back into Actors
            base.PostLoadCleanup(theGame);

            // Get object ptrs to connected actors
            foreach (int id in id_actorsToTrigger)
            {
                actorsToTrigger.Add(dmUtilities.GetGameActorByID(id));
            }
        }

        // Connect an ACTOR to have this trigger volume's send/receive functions called from within this actor's handling
        public void AddActorToTrigger(dmActor a)
        {
            actorsToTrigger.Add(a);
        }
    }
}
