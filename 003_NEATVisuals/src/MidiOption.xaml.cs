/*
 * A user control standing for one MIDI entry. setBindValues stores the source name and hands the
 * save string to two converters taken from the control's resources. It also binds IsSelected to a
 * named property of a parent object through the string converter. Clicks on the label and mute
 * elements are forwarded through ClickHandler and MuteHandler, with this control as sender. The
 * close handler asks the shared data manager to remove the track identified by SelectedMidi, so
 * setBindValues must run before the close handler is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using Toub.Sound.Midi;
using MaestroLibrary.MasterManagers;
using PrinoZa.Sequencing;
using PrinoZa;

namespace NEATVisuals
{
	/// <summary>
	/// Interaction logic for MidiOption.xaml
	/// </summary>
	public partial class MidiOption : UserControl
	{
        private string midiSource;
        public string MidiSource
        {
            get { return midiSource; }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(MidiOption), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsMuteProperty =
            DependencyProperty.Register("IsMute", typeof (bool), typeof (MidiOption),
                                        new UIPropertyMetadata(false));

        public static readonly DependencyProperty SelectedMidiProperty =
            DependencyProperty.Register("SelectedMidi", typeof(string), typeof(MidiOption), new UIPropertyMetadata(null));


        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsMute
        {
            get { return (bool)GetValue(IsMuteProperty); }
            set { SetValue(IsMuteProperty, value); }
        }

        public string SelectedMidi
        {
            get { return (string)GetValue(SelectedMidiProperty); }
            set { SetValue(SelectedMidiProperty, value); }
        }

		public MidiOption()
		{
			this.InitializeComponent();
		}

        StringBoolConverter sbc;
        IntBoolConverter ibc;

        /// <summary>
        /// Requires resources keyed SBC and IBC reachable from this control; if one is missing,
        /// TryFindResource yields null and the following setString call throws.
        /// </summary>
        public void setBindValues(string midiSource, string saveString, DependencyObject parent, string propName)
        {
            this.midiSource = midiSource;

            sbc = (StringBoolConverter)this.TryFindResource("SBC");
            sbc.setString(saveString);

            ibc = (IntBoolConverter)this.TryFindResource("IBC");
            ibc.setString(saveString);

            // SelectedMidi holds the save string; it stays null until this method runs.
            SelectedMidi = saveString;


            // The binding reads the property named propName on parent, so IsSelected follows that
            // property as converted by sbc after it was given the save string.
            var b = new Binding();
            b.Source = parent;
                                
            b.Path = new System.Windows.PropertyPath(propName);
            b.Converter = sbc;

            SetBinding(MidiOption.IsSelectedProperty, b);
        }

        public event MouseButtonEventHandler ClickHandler;

        public event MouseButtonEventHandler MuteHandler;

        private void tb_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Raised only when a handler is attached; the control itself, not the clicked element,
            // is passed as sender.
            if (ClickHandler != null)
            {
                ClickHandler(this, e);
            }
        }

        private void muteBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MuteHandler != null)
            {
                MuteHandler(this, e);
            }
        }

        private void close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Removes the track keyed by the save string given to setBindValues.
            MaestroManager.SharedDataManager.removeMidiTrackData(SelectedMidi);
        }
	}
}
