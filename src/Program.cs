using System;

namespace CydaRel.Tracker.Windows
{
    public static class Program
    {
        /// <summary>
        /// The start. App's constructor runs InitializeComponent itself, so the generated Main,
        /// which would run it a second time, is not used.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }
    }
}
