/*
 * Joins a file picker, a play button, a timeline slider, a deshake display and a graph to one
 * VSEngine. A loaded clip's data feeds both displays and sets the slider's range in seconds. The
 * engine's playback and analysis callbacks come back through the Dispatcher to move the slider,
 * displays and graph. _previewState is shared by the play button, seeking and the playback
 * callback, and it decides whether Play calls Start, Resume or Stop.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using VideoTrimWpf;

namespace WPFTest
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: hosts the parts and joins them to one VSEngine.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        private VSEngine _engine;
        // The engine keeps these delegates, so they live in fields as long as it does.
        private VSEngine.ProgressCallback _playCallback;
        private VSEngine.ProgressCallback _analysisCallback;
        /// <summary>
        /// Set to STOPPED by a load and by playback ending on its own, to PAUSED by the pause
        /// button or by a seek while stopped, and to PLAYING once Start or Resume succeeds.
        /// </summary>
        private MV_PREVIEW_STATE _previewState;

        #endregion

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
            _playCallback = new VSEngine.ProgressCallback(PlayCallback);
            _analysisCallback = new VSEngine.ProgressCallback(AnalysisCallback);
            _engine = new VSEngine(_playCallback);
        }

        #endregion

        #region Event Handlers

        private void Window_Closed(object sender, EventArgs e)
        {
            _engine.DestroyVSEngine();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = VideoTrimWpf.Properties.Resources.CaptionLoadVideoFileDialog;
            dialog.Filter = VideoTrimWpf.Properties.Resources.FilterLoadVideoFileDialog;
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            // Success sets the window up for the clip. Either codec error shows the
            // unsupported-format message, and any other result shows the load-failed message,
            // leaving the previous clip's setup as it was.
            VSEngine.VSE_Errors result = _engine.LoadFile(dialog.FileName);
            if (result == VSEngine.VSE_Errors.Success)
            {
                // STOPPED makes the next Play call Start, so a new clip plays from its beginning.
                _previewState = MV_PREVIEW_STATE.STOPPED;
                btnPlay.Content = "Play";
                _topDisplay.Data = _deshakeDisplay.Data = _engine.Data;
                _topDisplay.UpdateUI(dialog.FileName);
                _deshakeDisplay.EnableTrimControls(true);
                _deshakeDisplay.FileLoaded();
                // The slider runs in seconds from 0 to play_time, with the selection covering the
                // whole clip: a five-frame clip at 25 frames a second gives a range of 0 to 0.2.
                _slider.Maximum = _engine.Data.play_time;
                _slider.SelectionStart = 0;
                _slider.SelectionEnd = _slider.Maximum;
                _slider.Value = 0;
                _graph.ResetGraph();
                _graph.InitGraph(_engine, VSEngine.VSE_RealtimeCallbackType.Roll);
            }
            else if (result == VSEngine.VSE_Errors.VideoCodecNotSupported
                || result == VSEngine.VSE_Errors.AudioCodecNotSupported)
            {
                MessageBox.Show(this, VideoTrimWpf.Properties.Resources.MessageFormatUnsupported,
                    VideoTrimWpf.Properties.Resources.MVAppTitle);
            }
            else
            {
                MessageBox.Show(this, VideoTrimWpf.Properties.Resources.MessageLoadVideoFailed,
                    VideoTrimWpf.Properties.Resources.MVAppTitle);
            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // Pausing calls Stop but records PAUSED, so the next click calls Resume, which plays
            // on from where playback stopped.
            if (_previewState == MV_PREVIEW_STATE.PLAYING)
            {
                _previewState = MV_PREVIEW_STATE.PAUSED;
                btnPlay.Content = "Play";
                _engine.Stop();
                return;
            }

            // If the engine answers anything but Success, the state and the button label stay as
            // they were.
            VSEngine.VSE_Errors result = (_previewState == MV_PREVIEW_STATE.PAUSED) ? _engine.Resume() : _engine.Start();
            if (result == VSEngine.VSE_Errors.Success)
            {
                _previewState = MV_PREVIEW_STATE.PLAYING;
                btnPlay.Content = "Pause";
            }
        }

        private void btnStabilise_Click(object sender, RoutedEventArgs e)
        {
            // The deshake range is the slider's selection in seconds, and analysis progress goes
            // to AnalysisCallback.
            _engine.SetDeshakeRange(_slider.SelectionStart, _slider.SelectionEnd);
            _engine.StartAnalysis(_analysisCallback);
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            MVAbout about = new MVAbout();
            about.Owner = this;
            about.ShowDialog();
        }

        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            SignInWin signIn = new SignInWin();
            signIn.Owner = this;
            signIn.ShowDialog();
            if (signIn.GetExitState() == 1)
            {
                MessageBox.Show(this, signIn.GetFileUrl(), VideoTrimWpf.Properties.Resources.MVAppTitle);
            }
        }

        private void btnTrimWindow_Click(object sender, RoutedEventArgs e)
        {
            new mTVS_UIElements.Window1().Show();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider spans the clip in seconds, as Seek takes them.
            if (_slider.IsSeeking)
            {
                _engine.Seek(e.NewValue);
                // Play then resumes from the sought position rather than starting over.
                if (_previewState == MV_PREVIEW_STATE.STOPPED)
                {
                    _previewState = MV_PREVIEW_STATE.PAUSED;
                }
            }
        }

        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _slider.IsSeeking = false;
        }

        private void Slider_StartThumbDragCompleted(object sender, RoutedEventArgs e)
        {
            // The deshake display takes the selection start as a fraction of the clip: 0.05
            // seconds of a 0.2-second clip gives 0.25.
            _deshakeDisplay.UpdateStartDeshakeTime(_slider.SelectionStart / _engine.Data.play_time);
        }

        private void Slider_EndThumbDragCompleted(object sender, RoutedEventArgs e)
        {
            _deshakeDisplay.UpdateEndDeshakeTime(_slider.SelectionEnd / _engine.Data.play_time);
        }

        #endregion

        #region Callback Methods

        private int PlayCallback(double dProgress, int nState)
        {
            // The engine may call from its own thread, so the window is updated on its Dispatcher.
            Dispatcher.BeginInvoke(new Action(() => ShowProgress(dProgress, (VSEngine.VSE_CallbackStates)nState)));
            return 0;
        }

        private int AnalysisCallback(double dProgress, int nState)
        {
            // The graph has been filled through its own callback; it is drawn again once complete.
            if (nState == (int)VSEngine.VSE_CallbackStates.Completed)
            {
                Dispatcher.BeginInvoke(new Action(() => _graph.SetFrame(FrameAt(_slider.Value / _engine.Data.play_time))));
            }
            return 0;
        }

        #endregion

        #region Private Methods

        private void ShowProgress(double dProgress, VSEngine.VSE_CallbackStates state)
        {
            if (!_slider.IsSeeking)
            {
                // Progress is a fraction of the clip; for a 0.2-second clip, 0.4 puts the slider
                // at 0.08 seconds.
                _slider.Value = dProgress * _engine.Data.play_time;
            }
            _deshakeDisplay.UpdateTime(dProgress);
            _graph.SetFrame(FrameAt(dProgress));

            // Playback that ends by itself starts again from the beginning.
            if (state == VSEngine.VSE_CallbackStates.Stopped && _previewState == MV_PREVIEW_STATE.PLAYING)
            {
                // A stop while PAUSED, as after the pause button, leaves the state PAUSED so that
                // Play resumes rather than restarting.
                _previewState = MV_PREVIEW_STATE.STOPPED;
                btnPlay.Content = "Play";
            }
        }

        private int FrameAt(double dProgress)
        {
            // Truncates toward zero: progress 0.5 of a five-frame clip gives 2.5, so frame 2.
            return (int)(dProgress * _engine.Data.frame_count);
        }

        #endregion
    }
}
