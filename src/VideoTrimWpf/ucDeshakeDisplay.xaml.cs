/*
 * Shows the playback position and the start and end of the deshake range as hours:minutes:seconds
 * labels, each computed as a fraction of the clip length. The host assigns Data, whose play_time
 * scales every fraction, and then calls FileLoaded to fill the labels with the full range and a
 * zero position. While Data is unset, play_time is 0, so every label reads 00:00:00.
 * EnableTrimControls shows or hides the range markers and their labels, and clears all three
 * labels when it disables them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VideoTrimWpf
{
    /// <summary>
    /// Interaction logic for ucDeshakeDisplay.xaml
    /// </summary>
    public partial class ucDeshakeDisplay : UserControl
    {
        #region Properties

        public VSEngine.VideoData Data { get; set; }

        #endregion

        #region Constructors

        public ucDeshakeDisplay()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(ucDeshakeDisplay_Loaded);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The labels start blank and the trim markers start hidden, so nothing shows before a file
        /// is loaded.
        /// </summary>
        private void ucDeshakeDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            _lblStartDeshake.Content = "";
            _lblCurrentTime.Content = "";
            _lblStopDeshake.Content = "";
            EnableTrimControls(false);
        }

        #endregion

        #region Public Methods

        public void FileLoaded()
        {
            // The deshake range starts as the whole clip: the end at fraction 1.0 and the start at
            // 0.0.
            UpdateEndDeshakeTime(1.0);
            UpdateStartDeshakeTime(0.0);
            UpdateTime(0.0);
        }

        public void EnableTrimControls(bool bEnable)
        {
            // The current-time label stays visible; only the range markers and their labels
            // collapse.
            _pathStartDeshake.Visibility =
           _pathStopDeshake.Visibility =
           _lblStartDeshake.Visibility =
           _lblStopDeshake.Visibility = bEnable ? Visibility.Visible : Visibility.Collapsed;
            if (!bEnable)
            {
                _lblStartDeshake.Content = "";
                _lblCurrentTime.Content = "";
                _lblStopDeshake.Content = "";
            }
        }

        public void UpdateTime(double dPercentComplete)
        {
            UpdateTime(dPercentComplete, _lblCurrentTime);
        }
        public void UpdateStartDeshakeTime(double dPercentComplete)
        {
            UpdateTime(dPercentComplete, _lblStartDeshake);
        }
        public void UpdateEndDeshakeTime(double dPercentComplete)
        {
            UpdateTime(dPercentComplete, _lblStopDeshake);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// dPercentComplete is a fraction of play_time, not a percentage, and each part is
        /// truncated. For example, with play_time 3725.9 and a fraction of 1.0, hours is 1 and
        /// leaves 125.9, minutes is 2 and leaves 5.9, and seconds is 5, giving 01:02:05.
        /// </summary>
        private void UpdateTime(double dPercentComplete, Label l)
        {
            double nPlayTime = Data.play_time * dPercentComplete;
            int nHours = (int)(nPlayTime / 3600);
            nPlayTime -= (nHours * 3600);
            int nMinutes = (int)(nPlayTime / 60);
            nPlayTime -= (nMinutes * 60);
            int nSeconds = (int)(nPlayTime);
            l.Content = String.Format("{0}:{1}:{2}", nHours.ToString("00"), nMinutes.ToString("00"), nSeconds.ToString("00"));
        }

        #endregion
    }
}
