/*
 * A modal settings view that sizes its main grid to three quarters of the control on each resize.
 * A left-click release on the outer border hides the dialog through the base HideHandlerDialog.
 * The inner grid's handler marks the release handled, and hyperlink requests open their URI
 * through the operating system.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for ProgramSettings.xaml
    /// </summary>
    public partial class ProgramSettings : ModalBase, INotifyPropertyChanged
    {
        public ProgramSettings()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // For example, an 800x600 control gives a 600x450 grid.
            MainViewGrid.Width = .75 * sizeInfo.NewSize.Width;
            MainViewGrid.Height = .75 * sizeInfo.NewSize.Height;

            base.OnRenderSizeChanged(sizeInfo);
        }

        #region InotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideHandlerDialog();
        }

        private void GridBorder_LeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling on to outer handlers, which do not
            // ask for handled events.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }


    }
}
