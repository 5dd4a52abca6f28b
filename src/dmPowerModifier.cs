using System.Collections.Generic;

namespace DungeonMans
{
#if INCLUDE_EXPANSION_PRIMORDIAL
    public class dmPowerModifier : dmObject
    {
        public List<string> powersIModify;

        public string strReplacementScript; // default null
        public int iRangeModifier;
        public float fStaminaCostModifier;
        public float fManaCostModifier;
        public float fIreCostModifier;
        public int iDeadpulseDelta; // default 0

        public dmPowerModifier()
        {
            powersIModify = new List<string>();
        }

        public override void BuildFromEntityDef( dvDefInfo def )
        {
            string strKey = null, strValue = null;
            def.ResetCounter();

            while( def.GetKeyAndValue( ref strKey, ref strValue ) )
            {
                strKey = strKey.ToLowerInvariant();

                if( strKey.Contains( "power" ) )
                {
                    if( powersIModify == null )
                        powersIModify = new List<string>();
                    powersIModify.Add( strValue );
                }
                else
                {
                    switch( strKey )
                    {
                        case "range":
                            iRangeModifier = dmUtilities.GetIntValue( strValue );
                            break;
                        case "stamcost":
                            fStaminaCostModifier = dmUtilities.GetFloatValue( strValue );
                            break;
                        case "manacost":
                            fManaCostModifier = dmUtilities.GetFloatValue( strValue );
                            break;
                        case "irecost":
                            fIreCostModifier = dmUtilities.GetFloatValue( strValue );
                            break;
                        case "deadpulsecost":
                            iDeadpulseDelta = dmUtilities.GetIntValue( strValue );
                            break;
                        case "script":
                            strReplacementScript = strValue;
                            break;
                        default:
                            break;
                    }
                }

                def.Advance();
            }

            base.BuildFromEntityDef( def );
        }

        public override void InitFromArchetype( dmObject _arc )
        {
            dmPowerModifier arc = _arc as dmPowerModifier;

            this.strReplacementScript = arc.strReplacementScript;
            this.fStaminaCostModifier = arc.fStaminaCostModifier;
            this.fManaCostModifier = arc.fManaCostModifier;
            this.fIreCostModifier = arc.fIreCostModifier;
            this.iRangeModifier = arc.iRangeModifier;
            this.iDeadpulseDelta = arc.iDeadpulseDelta;
            this.powersIModify = new List<string>();
            dmUtilities.AddAllItemsFrom<string>( this.powersIModify, arc.powersIModify );

            base.InitFromArchetype( _arc );
        }
    }
#endif
}
