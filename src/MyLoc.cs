namespace DungeonMans
{
    /// <summary>
    /// Localised text by key, with {0}, {1}... in the text filled from the arguments.
    /// </summary>
    public static class MyLoc
    {
        public static string s(string strKey, params object[] args)
        {
            string strText = Strings.Get(strKey);
            return args.Length > 0 ? string.Format(strText, args) : strText;
        }
    }
}
