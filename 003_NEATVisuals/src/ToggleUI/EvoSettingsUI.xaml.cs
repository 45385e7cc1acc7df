/*
 * Exposes one evolution's settings for binding and toggles two of them on click. setEvolutionKey
 * looks up the single-evolution keys for the given key and takes the first. It then loads that
 * evolution's EvolutionSettings and its output-track play settings into dependency properties. The
 * two click handlers flip the rhythm and pitch hold flags on the loaded EvolutionSettings object
 * itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MaestroLibrary.Settings;
using MaestroLibrary.MasterManagers;
using NEAT.MasterManagers;

namespace NEATVisuals.ToggleUI
{
    /// <summary>
    /// Interaction logic for EvoSettingsUI.xaml
    /// </summary>
    public partial class EvoSettingsUI : UserControl
    {
        public static readonly DependencyProperty EvoSettingsProperty = DependencyProperty.Register("EvoSettings", typeof(EvolutionSettings), typeof(EvoSettingsUI), new UIPropertyMetadata(null));
        public EvolutionSettings EvoSettings { get { return (EvolutionSettings)GetValue(EvoSettingsProperty); } set { SetValue(EvoSettingsProperty, value); } }
        public static readonly DependencyProperty OutputSettingsProperty = DependencyProperty.Register("OutputSettings", typeof(OutputTrackSettings), typeof(EvoSettingsUI), new UIPropertyMetadata(null));
        public OutputTrackSettings OutputSettings { get { return (OutputTrackSettings)GetValue(OutputSettingsProperty); } set { SetValue(OutputSettingsProperty, value); } }


        private int memKey = -1;
        private int semKey;
        public void setEvolutionKey(int memKey)
        {
            this.memKey = memKey;
            List<int> sems = MasterEvolutionManager.SharedEvolutionManager.getSingleEvolutionKeys(memKey);
            // Only the first single-evolution key is used. An empty list makes this index throw,
            // so the key must map to at least one evolution.
            semKey = sems[0];
            EvoSettings = MasterSettingsManager.SharedSettingsManager.settingsForEvolution(semKey);
            OutputSettings = MaestroLibrary.MasterManagers.MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey).outTrackSettings;
        }
        public EvoSettingsUI()
        {
            InitializeComponent();
        }

        private void HoldRhythm_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The flag changes in place on the object the settings manager returned.
            // setEvolutionKey must have run first, or EvoSettings is null.
            EvoSettings.HoldRhythmEvolution = !EvoSettings.HoldRhythmEvolution;
        }

        private void HoldPitch_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EvoSettings.HoldPitchEvolution = !EvoSettings.HoldPitchEvolution;
        }

 
    }
}
