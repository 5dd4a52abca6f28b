using System;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// Shown by Program.Main while the game starts up; the first dmGame.Update hides it.
    /// </summary>
    public partial class dmSplashScreen : Form
    {
        public dmSplashScreen()
        {
            InitializeComponent();
        }
    }
}
