/*
 * Packs every file of a folder into one Base64 text file named data.dmf, and reads such files
 * back. CompileFolderIntoDMF deletes old .dmf files and then passes each remaining file to
 * AddFileToEncodedString, which appends the file's text to currentStringToEncode; the source file
 * is deleted afterwards. WriteEncodedString then encodes the accumulated text, writes it and
 * resets it. GetDecodedStringFromFile reverses the encoding and returns the concatenated texts.
 */
using System;
using System.Text;
using System.IO;

namespace DungeonMans
{
          public class dvDefCompiler
          {
                    /// <summary>
                    /// Accumulates text between writes. It is null until the first
                    /// AddFileToEncodedString call and becomes "" after each WriteEncodedString.
                    /// </summary>
                    public string currentStringToEncode;

                    public void CompileFolderIntoDMF( string folderPath )
                    {
                              string[] fileNames = Directory.GetFiles( folderPath );

                              //if there's only one file, and it's already encoded, don't write it.
                              if ( fileNames.Length == 1 && fileNames[ 0 ].EndsWith( ".dmf" ) )
                                        return;

                              //clean out old .dmf file.
                              foreach ( string s in fileNames )
                                        if ( s.EndsWith( ".dmf" ) )
                                                  File.Delete( s );

                              // The folder is listed again after the deletions, so the removed
                              // .dmf files are not read. Each source file is deleted right after
                              // its text is added, so a failure partway through leaves part of the
                              // folder already consumed.
                              fileNames = Directory.GetFiles( folderPath );
                              foreach ( string fileName in fileNames )
                              {
                                        AddFileToEncodedString( fileName );
                                        File.Delete( fileName );
                              }

                              // The file name is appended directly, so folderPath needs a trailing
                              // separator for data.dmf to land inside the folder. An empty folder
                              // adds no text, so the write throws if nothing has been added since
                              // the object was created.
                              WriteEncodedString( folderPath  + "data.dmf" );
                    }

                    public void AddFileToEncodedString( string strFilename )
                    {

                              StreamReader fileIn = new StreamReader( strFilename );
                              string strData = fileIn.ReadToEnd( );
                              // Each file's text is followed by two newlines, which separate the
                              // files in the decoded output.
                              currentStringToEncode += strData + "\n\n";

                              //Close StreamRreader,  Close FileStream
                              fileIn.Close();
                    }

                    public void WriteEncodedString( string writeFilename )
                    {
                              if ( currentStringToEncode == null )
                              {
                                        throw new Exception( "Trying to write " + writeFilename + " but currentStringToEncode == null " );
                              }

                              // ASCII encoding turns any non-ASCII character into '?', so such
                              // text does not survive the round trip.
                              Byte[] textAsBytes = System.Text.Encoding.ASCII.GetBytes( currentStringToEncode );
                              string returnValue = System.Convert.ToBase64String( textAsBytes );

                              // The file is opened with append set to false, so an existing file
                              // is overwritten.
                              StreamWriter fileOut = new StreamWriter( writeFilename, false, System.Text.Encoding.ASCII );
                              fileOut.Write( returnValue );
                              fileOut.Close();

                              currentStringToEncode = "";
                    }

                    public string GetDecodedStringFromFile( string strFilename )
                    {
                              FileStream fileIn = new FileStream( strFilename, FileMode.Open );
                              byte[] strData = new Byte[ fileIn.Length ];
                              fileIn.Read( strData, 0, (int)( fileIn.Length ) );
                              fileIn.Close();

                              // The file's bytes are read as ASCII Base64 text and decoded in two
                              // steps: Base64 to bytes, then bytes to ASCII text. Content that is
                              // not valid Base64 makes FromBase64String throw a FormatException.
                              string c = System.Text.Encoding.ASCII.GetString( strData );
                              strData = System.Convert.FromBase64String( c );
                              string strOut = System.Text.Encoding.ASCII.GetString( strData );

                              return strOut;
                    }

                    public void ConvertFileToDMF( string strFilename )
                    {
                              using ( StreamReader fileIn = new StreamReader( strFilename ) )
                              {
                                        string strTemp = fileIn.ReadToEnd();
                                        Byte[] textAsBytes = System.Text.Encoding.ASCII.GetBytes( strTemp );
                                        
                                        string returnValue = System.Convert.ToBase64String( textAsBytes );

                                        string strOut = strFilename.Replace( ".txt", ".dmf" );
                              }
                    }
          }
}
