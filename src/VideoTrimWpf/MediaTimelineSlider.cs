using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VideoTrimWpf
{
    /// <summary>
    /// A Slider over a clip's timeline that tells when the user is seeking with it.
    /// </summary>
    public class MediaTimelineSlider : Slider
    {
        #region IsSeeking
        /// <summary>
        /// Set by a left-button press on the slider and by the start of a drag of its main thumb;
        /// cleared by whoever has finished seeking.
        /// </summary>
        public static readonly DependencyProperty IsSeekingProperty = DependencyProperty.Register(
            "IsSeeking",
            typeof(bool),
            typeof(MediaTimelineSlider),
            new PropertyMetadata(false));

        public bool IsSeeking
        {
            get { return (bool)GetValue(IsSeekingProperty); }
            set { SetValue(IsSeekingProperty, value); }
        }
        #endregion IsSeeking

        /// <summary>
        /// The main thumb, taken from the template's PART_Track.
        /// </summary>
        public Thumb Thumb { get; private set; }

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Track track = GetTemplateChild("PART_Track") as Track;
            Thumb = (track != null) ? track.Thumb : null;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            IsSeeking = true;
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            if ((Thumb != null) && (e.OriginalSource == Thumb))
            {
                IsSeeking = true;
            }
        }

        #endregion Overrides
    }
}
