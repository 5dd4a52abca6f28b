// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.GamerServices): only the message-box end call the game makes.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // The stand-in never begins a message box, so no result carries a chosen button.
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");
            return result.AsyncState as int?;
        }
    }
}
