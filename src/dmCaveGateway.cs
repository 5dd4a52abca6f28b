/*
 * Builds a cave gateway whose west-entry flag comes from an archetype or a definition's "west"
 * key, and whose west and east exit locations are saved in their own element before the base
 * gateway data.
 */
namespace DungeonMans {
public class dmCaveGateway : dmGateway {
	public bool bWestSideEntry;
	public LocValue eastExitLocation;
	public LocValue westExitLocation;

	public override void InitFromArchetype( dmObject _arc ) {
		var arc = (dmCaveGateway)_arc;
		bWestSideEntry = arc.bWestSideEntry;
		base.InitFromArchetype( _arc );
	}

	public override void BuildFromEntityDef( dvDefInfo def ) {
		def.ResetCounter();
		string key = null;
		string value = null;
		while( def.GetKeyAndValue( ref key, ref value ) ) {
			key = key.ToLowerInvariant();
			// Keys are lowercased first, so "West" matches; other keys are skipped.
			switch( key ) {
			case "west":
				bWestSideEntry = dmUtilities.ParseBoolean( value );
				break;
			}
			def.Advance();
		}
		base.BuildFromEntityDef( def );
	}

	public override void WriteToSaveGame( System.Xml.XmlWriter writer ) {
		writer.WriteStartElement( "dmCaveGateway" );
		westExitLocation.WriteToXMLFile( ref writer );
		eastExitLocation.WriteToXMLFile( ref writer );
		writer.WriteEndElement();
		base.WriteToSaveGame( writer );
	}

	public override void ReadFromSaveGame( System.Xml.XmlReader reader, dmGame theGame ) {
		// Locations are read back west then east, matching the write order; without this element
		// they stay unchanged.
		if( reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmCaveGateway" ) {
			reader.Read();
			westExitLocation.ReadFromXMLFile( reader );
			eastExitLocation.ReadFromXMLFile( reader );
			reader.ReadEndElement();
		}
		base.ReadFromSaveGame( reader, theGame );
	}
}
}
