using System;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// A window beside the game listing the console lines that the world generation thread posts
    /// through dmGame.strConsoleStringFromThread.
    /// </summary>
    public partial class dmExternalConsoleForm : Form
    {
        string strLastLine;

        public dmExternalConsoleForm()
        {
            InitializeComponent();
        }

        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            string strLine = dmGame.strConsoleStringFromThread;
            if (strLine != null && strLine != strLastLine)
            {
                txtConsole.AppendText(strLine + Environment.NewLine);
            }
            strLastLine = strLine;
        }
    }
}
