/*
 * Holds one condition label: its text with caret codes stripped, a draw colour, an optional round
 * count shown in parentheses, and the label's pixel width in fontNyala18. Each SetConditionText
 * call replaces all of these, and the width is measured only at that time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
          public class dmConditionText
          {
                    private int iStrWidth;
                    /// <summary>
                    /// Pixel width as measured by the last SetConditionText call. It is not updated
                    /// when iRoundsRemaining changes later.
                    /// </summary>
                    public int width
                    {
                              get { return iStrWidth; }
                    }

                    private string _strText;

                    /// <summary>
                    /// When rounds are shown, the count is appended in parentheses with no space,
                    /// as in "Slowed(3)".
                    /// </summary>
                    public string strText // This property gets the full strText with remaining rounds
                    {
                              get {
                                        if ( bDrawRoundsRemaining )
                                                  return _strText + "(" + this.iRoundsRemaining + ")";
                                        else
                                                  return _strText;
                              }
                    }

                    public Color drawColor;
                    public int iRoundsRemaining;
                    public bool bDrawRoundsRemaining;

                    public void SetConditionText( string s, Color color )
                    {
                              bDrawRoundsRemaining = false;

                              bool bContinue = true;

                              // Each '^' is removed together with the character after it, and the
                              // search repeats until none is left, so "a^bc" becomes "ac". A null
                              // string skips the loop.
                              while ( bContinue && s != null )
                              {
                                        bContinue = false;

                                        if ( s.Contains( "^" ) )
                                        {
                                                  bContinue = true;
                                                  s = s.Remove( s.IndexOf( '^' ), 2 );
                                        }
                              }

                              _strText = s;
                              dmGame theGame = dmUtilities.theGame;

                              Vector2 v = theGame.theRenderer.fontNyala18.MeasureString( _strText );
                              iStrWidth = (int)v.X;

                              this.drawColor = color;
                    }

                    /// <summary>
                    /// Strips the text the same way as the two-argument overload, but it turns on
                    /// the round display and measures the width with the "(rounds)" suffix
                    /// included, so the width matches strText at the time of the call.
                    /// </summary>
                    public void SetConditionText( string s, int rounds, Color color )
                    {
                              bDrawRoundsRemaining = true;
                              iRoundsRemaining = rounds;

                              bool bContinue = true;

                              while ( bContinue && s != null )
                              {
                                        bContinue = false;

                                        if ( s.Contains( "^" ) )
                                        {
                                                  bContinue = true;
                                                  s = s.Remove( s.IndexOf( '^' ), 2 );
                                        }
                              }

                              _strText = s;
                              dmGame theGame = dmUtilities.theGame;


                              Vector2 v = theGame.theRenderer.fontNyala18.MeasureString( _strText + "(" + iRoundsRemaining + ")" );
                              iStrWidth = (int)v.X;

                              this.drawColor = color;
                    }
          }
}
