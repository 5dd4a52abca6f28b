/*
 * Defines a coin pile actor. Its coin type comes from an entity definition or is copied from an
 * archetype, and a display name is derived from that type. Quantity and type are saved to XML
 * ahead of the base actor data and read back in the same order. When an actor that can pick up
 * coins steps onto the pile, the pickup is logged and the pile is removed from the game.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;

namespace DungeonMans
{
    public class dmCoins : dmActor
    {
        /// <summary>
        /// Number of coins in the pile. It picks the log wording in StandingOn: exactly 1 gives a
        /// singular noun, below 5 gives the " lousy" phrasing, and 5 or more goes through
        /// dmUtilities.ConvertIntToCoinString.
        /// </summary>
        public int iQuantity;
        public CoinType ctType;

        /// <summary>
        /// Lower-case metal name used in pickup messages. SetTypeName sets it, and
        /// InitFromArchetype is the only caller shown.
        /// </summary>
        public string strTypeName;

        public dmCoins()
        {
        }

        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);
            sprite.drawSort = 0.8f; // below items, above items on the floor
        }

        /// <summary>
        /// The coin type is copied from the archetype before the base initialisation runs, and the
        /// name is derived only after it, once ctType holds the archetype's value.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmCoins cArc = (dmCoins)_arc;

            ctType = cArc.ctType;

            base.InitFromArchetype(_arc);
            SetTypeName();
        }

        /// <summary>
        /// The dmCoins element is written before the base actor data, so ReadFromSaveGame must find
        /// it first in the stream.
        /// </summary>
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmCoins");

            writer.WriteElementString("quantity", iQuantity.ToString());
            // The enum is stored as its integer value and cast back on load.
            writer.WriteElementString("type", ((int)ctType).ToString());

            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // When the reader is not positioned on a dmCoins element, this block is skipped and
            // only the base data is read.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmCoins")
            {
                reader.Read();

                // Children are read positionally, quantity then type, matching the write order
                // rather than looking up element names.
                iQuantity = reader.ReadElementContentAsInt();

                ctType = (CoinType)reader.ReadElementContentAsInt();

                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Maps each of the four known coin types to a word. Any other value leaves strTypeName
        /// unchanged.
        /// </summary>
        private void SetTypeName()
        {
            switch (ctType)
            {
                case CoinType.CT_COPPER:
                    {
                        strTypeName = "copper";
                        break;
                    }
                case CoinType.CT_SILVER:
                    {
                        strTypeName = "silver";
                        break;
                    }
                case CoinType.CT_GOLD:
                    {
                        strTypeName = "gold";
                        break;
                    }
                case CoinType.CT_PLATINUM:
                    {
                        strTypeName = "platinum";
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns true whether or not the pickup succeeded. Nothing is logged or removed when
        /// PickupCoins refuses.
        /// </summary>
        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            if (stander.PickupCoins(this))
            {
                
                string plural = "s";
                string descriptor = "";
                if (iQuantity == 1)
                {
                    plural = "";
                }
                // Small piles build the message inline. For example, 3 silver coins logs "<name>
                // picks up 3 lousy silver pieces.", and 1 copper coin drops the plural "s".
                if (iQuantity < 5 )
                {
                    descriptor = " lousy";
                    theGame.AddStringToLog(stander.Name + " picks up " + iQuantity + descriptor + " " + strTypeName + " piece" + plural + ".");
                }
                else
                {
                    theGame.AddStringToLog(stander.Name + " picks up " + dmUtilities.ConvertIntToCoinString(iQuantity));
                }
                

                // The pile leaves the game only after a successful pickup, so refused coins stay
                // on the tile.
                RemoveMeFromGame(theGame);
            }
            return true;
        }

        /// <summary>
        /// Matches only these exact lower-case strings. Any other value, including a differently
        /// cased one, falls back to copper.
        /// </summary>
        public CoinType ConvertStringToCoinType(string _type)
        {
            CoinType ret = CoinType.CT_COPPER;
            switch (_type)
            {
                case "ct_copper":
                    ret = CoinType.CT_COPPER;
                    break;
                case "ct_silver":
                    ret = CoinType.CT_SILVER;
                    break;
                case "ct_gold":
                    ret = CoinType.CT_GOLD;
                    break;
                case "ct_platinum":
                    ret = CoinType.CT_PLATINUM;
                    break;
            }

            return ret;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();
            // The key is lower-cased before matching, but the value is passed through as written.
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "cointype":
                        {
                            ctType = ConvertStringToCoinType(value);
                            break;
                        }
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

    }
}
