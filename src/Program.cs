#region Using Statements
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
#endregion

namespace DungeonMans
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        public static dmSplashScreen splash;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
#if !DEBUG
            splash = new dmSplashScreen();
            splash.Show();
            splash.Update();
            Application.DoEvents();
#endif

            // "errors dont really show up in output so here
            try
            {
                using (dmGame game = new dmGame())
                {
                    game.Run();
                }
            }
            catch(Exception e)
            {
                dmErrorForm errorForm = new dmErrorForm();
                errorForm.thrownException = e;
                errorForm.ShowDialog();
            }
        }        
    }
}
