namespace DungeonMans
{
    public class loadableWorldData
    {
        // the contents of the loadableWorldData file
        public string strWorldName;
        public dmHero activeHero;
    }

}
