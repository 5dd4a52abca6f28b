namespace DungeonMans
{
    public partial class dmObject
    {
        // A struct: dmPerk builds procs from default(Proc) and fills the fields in place.
        public struct Proc
        {
            public string strScriptToRun;
            public float fChanceToProc;
            public string strProcDescription;
        }
    }
}
