/*
 * A WPF control that lays major-key boxes out on an ellipse around a center text, and each box's
 * highlight is two-way bound to the KeyConstraint of the output track settings. The constructor
 * binds OutputSettings and BinSettings to sub-paths of PlaySettings and passes BinSettings on to
 * the Binning element. setCircleFifths clears the canvas and rebuilds everything on each render
 * size change and each click on the center text. setEvoData replaces PlaySettings, and the other
 * settings follow through those bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;

using MidiLibrary;
using MidiLibrary.MusicalInfo;
using MaestroLibrary;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Settings;


namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for KeySelection.xaml
    /// </summary>
    public partial class KeySelection : UserControl
    {
        //Global variable for major-minor key text
        private static string MajorText = "Major Keys";
        private static string MinorText = "Minor Keys";

        #region Dependency Properties
        /// <summary>
        /// The default value is created once, at registration, and like any dependency property
        /// default it is shared by every KeySelection that never sets PlaySettings.
        /// </summary>
        public static readonly DependencyProperty PlaySettingsProperty =
            DependencyProperty.Register("PlaySettings", typeof(PlaybackSettings), typeof(KeySelection), new UIPropertyMetadata(PlaybackSettings.DefaultPlaybackSettings()));


        public static readonly DependencyProperty OutputSettingsProperty =
            DependencyProperty.Register("OutputSettings", typeof(OutputTrackSettings), typeof(KeySelection), new UIPropertyMetadata(OutputTrackSettings.DefaultOutputSettings()));


        public static readonly DependencyProperty BinSettingsProperty =
            DependencyProperty.Register("BinSettings", typeof(BinSettings), typeof(KeySelection), new UIPropertyMetadata(BinSettings.defaultBinSettings()));

        public PlaybackSettings PlaySettings
        {
            get { return (PlaybackSettings)GetValue(PlaySettingsProperty); }
            set { SetValue(PlaySettingsProperty, value); }
        }

        public OutputTrackSettings OutputSettings
        {
            get { return (OutputTrackSettings)GetValue(OutputSettingsProperty); }
            set { SetValue(OutputSettingsProperty, value); }
        }

        public BinSettings BinSettings
        {
            get { return (BinSettings)GetValue(BinSettingsProperty); }
            set { SetValue(BinSettingsProperty, value); }
        }

        /// <summary>
        /// The default reads MajorText, which works only because that static field is declared, and
        /// so initialized, above this one.
        /// </summary>
        public static readonly DependencyProperty MajorMinorSelectionProperty =
            DependencyProperty.Register("MajorMinorSelection", typeof(string), typeof(KeySelection), new UIPropertyMetadata(MajorText));

        public string MajorMinorSelection
        {
            get { return (string)GetValue(MajorMinorSelectionProperty); }
            set { SetValue(MajorMinorSelectionProperty, value); }
        }
        #endregion

        #region Visual Elements
        /// <summary>
        /// TransformFromRender indexes into this child order (Translate, Rotate, Scale), so
        /// reordering the children breaks the casts in setCircleFifths.
        /// </summary>
        protected TransformGroup baseTransform()
        {
            return new TransformGroup { Children = { new TranslateTransform(), new RotateTransform(), new ScaleTransform() } };
        }

        /// <summary>
        /// Casts the render transform back to the group built by baseTransform and picks a child by
        /// the enum's integer value, so GroupOrdering's values must match that child order.
        /// </summary>
        protected static object TransformFromRender(Transform tg, GroupOrdering go)
        {
            return ((TransformGroup)tg).Children[(int)go];
        }
        #endregion

        public KeySelection()
        {
            InitializeComponent();

            // Because these targets are paths under PlaySettings, replacing PlaySettings (as
            // setEvoData does) updates OutputSettings and BinSettings with no further code.
            Binding outSettingSource = new Binding();
            outSettingSource.Source = this;
            outSettingSource.Path = new PropertyPath("PlaySettings.outTrackSettings");
            SetBinding(OutputSettingsProperty, outSettingSource);

            Binding binSettingSource = new Binding();
            binSettingSource.Source = this;
            binSettingSource.Path = new PropertyPath("PlaySettings.binSettings");
            SetBinding(BinSettingsProperty, binSettingSource);

            Binding binSource = new Binding();
            binSource.Source = this;
            binSource.Path = new PropertyPath("BinSettings");
            // Binning follows BinSettings, so through this chain it also follows PlaySettings.
            Binning.SetBinding(NoteBinning.BinningSettingsProperty, binSource);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The ring is rebuilt from scratch, because box positions come from the canvas's
            // ActualWidth and ActualHeight.
            setCircleFifths();
            base.OnRenderSizeChanged(sizeInfo);
        }

        #region User Interaction Management
        /// <summary>
        /// Worked example with 12 notes on a 600x400 canvas: delta is 30 degrees, the center is
        /// (300,200), xRadius is 225 and yRadius is 150, so the first box translates by (0,-150)
        /// and sits straight above the center.
        /// </summary>
        private void setCircleFifths()
        {
            //1.) First initialize variables:
            int numKeys = MusicalKeys.Notes.Count;
            int direction = 1;
            int curIx = 0; //hold the current bin index (the same accross both rings)
            double angle = -90; //Start at 12:00
            double delta = 360.0 / numKeys;

            CircleCanvas.Children.Clear();

            //2.) Non-Type Specific Variables
            Point center = new Point(CircleCanvas.ActualWidth / 2, CircleCanvas.ActualHeight / 2);
            double keyWidth = 150;
            double keyHeight = 100;
            // Subtracting half a box keeps boxes at the ends of the ellipse inside the canvas.
            double xRadius = CircleCanvas.ActualWidth / 2 - keyWidth / 2;
            double yRadius = CircleCanvas.ActualHeight / 2 - keyHeight / 2;
            // Holds the indices that already have a box, so the counter-clockwise pass stops when
            // it reaches one.
            List<int> coveredIx = new List<int>();
            Dictionary<string, string> majMinConvert = MusicalKeys.MajorMinorConvert;
            // Any selection text containing "Major" counts as major. Otherwise each major key name
            // goes through MajorMinorConvert, and a name missing from that dictionary throws.
            bool major = MajorMinorSelection.Contains("Major");

            //3.) Center Major-Minor selector:
            TextBlock newText = new TextBlock
            {
                Background = Brushes.Transparent,
                Text = major ? MinorText : MajorText,
                TextAlignment = TextAlignment.Center,
                Foreground = (Brush)Resources["K3Brush"],
                FontFamily = new FontFamily("Sketch Block"),
                FontSize = 25,
                TextWrapping = TextWrapping.Wrap,
                Style = (Style)Resources["TextBlockStyle"],
                Width = 120,
                Height = 60
            };
            // The center text shows the mode a click switches to, not the current mode.
            newText.MouseLeftButtonUp += new MouseButtonEventHandler(tb_MouseLeftButtonUp);
            CircleCanvas.Children.Add(newText);
            Canvas.SetLeft(newText, (center.X) - newText.Width / 2);
            Canvas.SetTop(newText, (center.Y) - newText.Height / 2);

            //4.) First Iteration - Going clockwise        
            var majCollection = MusicalKeys.Keys.Where(x => x.Key.Contains("Major")).GroupBy(x => x.Key.Contains("b") || x.Key == "F Major");
            foreach (var groupSet in majCollection)
            {
                // Sorts by how many note names contain "#", fewest first. OrderBy is stable, so
                // ties keep their source order.
                List<KeyValuePair<string, string[]>> sortSet = groupSet.OrderBy(group => group.Value.Count(notes => notes.Contains("#"))).ToList();
                sortSet.ForEach(x =>
                {
                    // Returning here does not advance curIx or angle, so every later key in the
                    // same group is skipped too.
                    if (coveredIx.Contains(curIx))
                        return;

                    coveredIx.Add(curIx);

                    // Layout always follows the major ordering, while KeyConstraint carries the
                    // name for the current mode.
                    KeyBox newBin = new KeyBox { Width = keyWidth, Height = keyHeight, KeyConstraint = (major ? x.Key : majMinConvert[x.Key]), RenderTransform = baseTransform() };
                    Binding keyBinder = new Binding();
                    // The source is the OutputSettings object present at build time, so a
                    // replacement is seen only after the ring is rebuilt.
                    keyBinder.Source = OutputSettings;
                    keyBinder.Path = new PropertyPath("KeyConstraint");
                    // If the path cannot be resolved, the box stays unhighlighted.
                    keyBinder.FallbackValue = false;
                    // TwoWay lets changes to Highlighted flow back through the converter into
                    // KeyConstraint.
                    keyBinder.Mode = BindingMode.TwoWay;
                    keyBinder.Converter = new KeyToBoolConverter(OutputSettings, newBin);
                    newBin.SetBinding(KeyBox.HighlightedProperty, keyBinder);

                    // Every box is anchored at the center, and only the translate below moves it
                    // onto the ellipse.
                    Canvas.SetLeft(newBin, center.X - newBin.Width / 2);
                    Canvas.SetTop(newBin, center.Y - newBin.Height / 2);

                    System.Windows.Media.RotateTransform rotate = (System.Windows.Media.RotateTransform)TransformFromRender(newBin.RenderTransform, GroupOrdering.Rotate);
                    System.Windows.Media.TranslateTransform translate = (System.Windows.Media.TranslateTransform)TransformFromRender(newBin.RenderTransform, GroupOrdering.Translate);
                    // The angle is in degrees and is converted to radians here. -90 is the top
                    // because canvas Y grows downward.
                    translate.X = xRadius * Math.Cos(angle * Math.PI / 180);
                    translate.Y = yRadius * Math.Sin(angle * Math.PI / 180);

                    CircleCanvas.Children.Add(newBin);

                    curIx += direction;
                    angle += direction * delta;
                });
                // The second group goes counter-clockwise from the last index, one step left of
                // the top (with 12 notes: angle -120, index 11), so the two groups meet from
                // opposite sides.
                angle = -90 - delta;
                direction = -1;
                curIx = numKeys - 1;
            }
        }

        /// <summary>
        /// Any value other than exactly MajorText becomes MajorText. The ring does not react to
        /// MajorMinorSelection by itself, so it is rebuilt here.
        /// </summary>
        private void tb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MajorMinorSelection = (MajorMinorSelection == MajorText) ? MinorText : MajorText;
            setCircleFifths();
        }

        int semKey;
        /// <summary>
        /// Stores semKey and swaps in the shared manager's play settings for it. Existing boxes
        /// stay bound to the previous OutputSettings until the next rebuild.
        /// </summary>
        public void setEvoData(int memKey, int semKey)
        {
            this.semKey = semKey;

            PlaySettings = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey);
        }

        #region ControlBox Event Listeners  
        private void setSettingsBinding()
        {
        }

        private void CircleCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Donw:");
        }
        #endregion
        #endregion
    }
}
