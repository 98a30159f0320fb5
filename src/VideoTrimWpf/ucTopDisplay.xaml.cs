/*
 * Fills the header labels for a loaded video: the file name without its folder, the frame rate,
 * the resolution and the length. The host assigns Data before calling UpdateUI, which reads it.
 * UpdateTime shows a fraction of play_time, so UpdateUI passes 1.0 to show the full length.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace VideoTrimWpf
{
    /// <summary>
    /// Interaction logic for ucTopDisplay.xaml
    /// </summary>
    public partial class ucTopDisplay : UserControl
    {
        #region Properties

        public VSEngine.VideoData Data { get; set; }
        
        #endregion

        #region Constructors

        public ucTopDisplay()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(ucTopDisplay_Loaded);
        }

        #endregion

        #region Event Handlers

        private void ucTopDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            _lblFileName.Content = "";
            _lblFrameRate.Content = "";
            _lblResolution.Content = "";
            _lblTime.Content = "";
        }

        #endregion

        #region Public Methods

        public void UpdateUI(string strFileName)
        {
            _lblFileName.Content = System.IO.Path.GetFileName(strFileName);
            // The "F" format with the invariant culture gives two decimals and a point separator
            // in any locale, so 29.97 becomes "29.97fps" and 30 becomes "30.00fps".
            _lblFrameRate.Content = Data.frame_rate.ToString("F", 
                System.Globalization.CultureInfo.InvariantCulture) + "fps";
            _lblResolution.Content = String.Format("{0} x {1}", Data.width, Data.height);
            UpdateTime(1.0);
        }

        public void UpdateTime(double dPercentComplete)
        {
            // Each part is truncated, not rounded: a play_time of 59.9 at 1.0 shows 00:00:59.
            double nPlayTime = Data.play_time * dPercentComplete;
            int nHours = (int)(nPlayTime / 3600);
            nPlayTime -= (nHours * 3600);
            int nMinutes = (int)(nPlayTime / 60);
            nPlayTime -= (nMinutes * 60);
            int nSeconds = (int)(nPlayTime);
            _lblTime.Content = String.Format("{0}:{1}:{2}", nHours.ToString("00"), nMinutes.ToString("00"), nSeconds.ToString("00"));
        }

        #endregion
    }
}
