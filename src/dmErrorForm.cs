using System;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// Shows the exception that ended the game, with its stack trace, until the player closes it.
    /// </summary>
    public partial class dmErrorForm : Form
    {
        public Exception thrownException;

        public dmErrorForm()
        {
            InitializeComponent();
        }

        private void dmErrorForm_Load(object sender, EventArgs e)
        {
            if (thrownException != null)
            {
                // ToString carries the type, the message, the stack trace and any inner exception.
                txtError.Text = thrownException.ToString();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
