namespace NEATVisuals
{
    using System;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml; it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The demo songs ship in a Songs folder beside the program.
        /// </summary>
        public static string SongsFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Songs"); }
        }
    }
}
