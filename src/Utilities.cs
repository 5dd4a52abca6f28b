/*
 * Holds small shared data types. dvDefInfo is a string-keyed definition store with nested child
 * definitions and a one-at-a-time cursor over its own keys: callers call ResetCounter, then loop
 * on GetKeyAndValue and Advance. DamageData classifies a damage type's flags once at construction,
 * so PenetratesArmor can answer from that result. The remaining types hold a line segment, a timed
 * log message and text colour codes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections;

namespace DungeonMans
{
      public class dvDefInfo
      {
            private Hashtable hashKeys;
            private Hashtable hashEntities;
            private System.Collections.IDictionaryEnumerator dictCount;
            /// <summary>
            /// Cursor state starts at the end, so GetKeyAndValue returns false until ResetCounter
            /// has been called.
            /// </summary>
            private bool endOfKeys;
            private bool bIsEmpty = true;
            private string name;

            public dvDefInfo()
            {
                  hashKeys = new Hashtable(256);
                  hashEntities = new Hashtable(16);
                  dictCount = hashKeys.GetEnumerator();
                  endOfKeys = true;
                  bIsEmpty = true;
            }

            public string GetKey(string strKey)
            {
                  // An absent key gives null rather than throwing, and a stored value comes back
                  // through ToString.
                  if(hashKeys[strKey] != null)
                  {
                        string strResult;
                        strResult = hashKeys[strKey].ToString();            
                        return strResult;
                  }
                  return null;
            }

            public void SetKey(string strKey, string strValue)
            {
                  bIsEmpty = false;
                  // Hashtable.Add throws ArgumentException when the key already exists, so each
                  // key can be set only once.
                  hashKeys.Add(strKey,strValue);
            }

            public void SetEntity(dvDefInfo eDef)
            {
                  // Children are keyed by their entityName, which must be set before this call and
                  // differ among siblings; a null name makes Hashtable.Add throw.
                  hashEntities.Add(eDef.entityName, eDef);            
            }

            public dvDefInfo GetEntity(string strKey)
            {
                  if(hashEntities[strKey] != null)
                  {
                        dvDefInfo eDef = (dvDefInfo)hashEntities[strKey];
                        return eDef;
                  }
                  return null;
            }

            public void WriteToConsole()
            {                
                  foreach(string t in hashKeys.Keys)
                  {
                  }

                  foreach(string s in hashEntities.Keys)
                  {
                        ((dvDefInfo)hashEntities[s]).WriteToConsole();      
                  }

                  // Recurses into each child, then leaves this definition's cursor rewound to its
                  // first key.
                  ResetCounter();
            }

            public void WriteKeysToConsole()
            {
                  ResetCounter();
                  string k = null;
                  string v = null;
                  while(GetKeyAndValue(ref k,ref v))
                  {
                        Advance();
                  }
                  ResetCounter();
            }

            public string entityName
            {
                  get
                  {
                        return name;
                  }
                  set
                  {
                        name = value;
                  }
            }

            public void ResetCounter()
            {
                  // A fresh enumerator is moved onto the first entry and endOfKeys is cleared even
                  // when the table is empty; in that case the next GetKeyAndValue reads Key with
                  // no current entry, catches the exception and returns false.
                  dictCount = hashKeys.GetEnumerator();
                  dictCount.Reset();
                  dictCount.MoveNext();
                  endOfKeys = false;
            }

            public bool GetKeyAndValue(ref string strKey, ref string strValue)
            {
                  if(endOfKeys)
                  {
                        return false;
                  }
                  // Reads the current entry without moving; Advance must be called between reads,
                  // or the loop gets the same pair forever.
                  try
                  {
                        strKey = dictCount.Key.ToString();
                        strValue = dictCount.Value.ToString();
                  }
                  catch
                  {
                        return false;
                  }
                  return true;
            }

            public void Advance()
            {
                  // Once MoveNext fails, endOfKeys stays true until the next ResetCounter.
                  endOfKeys = !dictCount.MoveNext();            
            }
            
            public bool isEmpty
            {
                  get
                  {
                        // Only SetKey clears this flag, so a definition holding only child
                        // entities still reports empty.
                        return bIsEmpty;
                  }
            }
      }

      public class LineSegment
      {
            public LineSegment(Vector2 _Start, Vector2 _End)
            {
                  Start.X = _Start.X;
                  Start.Y = _Start.Y;
                  End.X = _End.X;
                  End.Y = _End.Y;
            }

            public Vector2 Start;
            public Vector2 End;       
      }

      public class logMessageInfo
      {
            public logMessageInfo()
            {        
            }
            public string strMessage;
            public TimeSpan msgTime;
      }

      public class DamageData
      {
            public DamageData(int amount, DamageTypes dt)
            {
                  this.iAmountOfDamage = amount;
                  this.typeOfDamage = dt;
                  this.nonElemental = false;

                  // Damage is nonElemental when none of these seven flags is set; DMG_FIRE, alone
                  // or combined with other bits, makes it elemental.
                  if((this.typeOfDamage & (DamageTypes.DMG_FIRE | DamageTypes.DMG_ICE | DamageTypes.DMG_STARLIGHT |
                        DamageTypes.DMG_POISON | DamageTypes.DMG_PURPLE | DamageTypes.DMG_RANDOMELEMENT |
                        DamageTypes.DMG_BLEED)) == 0)
                  {
                        this.nonElemental = true;
                  }
            }

            public bool PenetratesArmor()
            {
                  // Elemental damage always penetrates; a type with none of the elemental flags
                  // penetrates only when HAS_BEEN_ARMOR_PENETRATED is also set.
                  return ((!nonElemental) || ((typeOfDamage & DamageTypes.HAS_BEEN_ARMOR_PENETRATED) > 0));
            }

            public int iAmountOfDamage;
            public DamageTypes typeOfDamage;
            public bool nonElemental;    
      }       

      // Colour codes for text: DrawString reads "^x" and wg2DRenderer.ChangeStringDrawColor maps x to a colour.
      public static class Utilities
      {
            public const string CRED_COLORCODE = "^1";
            public const string CGREEN_COLORCODE = "^2";
            public const string CORANGEBROWN_COLORCODE = "^3";
            public const string CBLUE_COLORCODE = "^5";
            public const string CWHITE_COLORCODE = "^7";
            /// <summary>
            /// The default code is the same string as white.
            /// </summary>
            public const string CDEFAULT_COLORCODE = "^7";
            public const string CORANGE_COLORCODE = "^o";
      }
}
