/*
 * A user control with no logic beyond loading its XAML markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using MaestroLibrary.Settings;
using MaestroLibrary.MasterManagers;
using NEAT.MasterManagers;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for StartPanel.xaml
    /// </summary>
    public partial class StartPanel : UserControl
    {

        public StartPanel()
        {
            InitializeComponent();
        }

    }
}
