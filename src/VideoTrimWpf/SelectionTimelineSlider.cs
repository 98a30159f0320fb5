/*
 * A media timeline slider that adds two draggable thumbs marking a selection range, kept in order
 * by coercion: SelectionStart stays at most SelectionEnd minus MinSelectionRange, both stay within
 * Minimum..Maximum, and Value is held inside the selection while IsSelectionRangeEnabled is true.
 * OnApplyTemplate finds the thumbs by template part name and wires their drag handlers. The
 * handlers turn pixel moves into value units through PART_Track, snap a thumb onto the playhead
 * Value when it comes within SnapRange, then ignore the next few drag deltas. During a drag they
 * show one shared tooltip and raise bubbling routed events. A private seeking flag records whether
 * a press or a drag of the main thumb moved Value, and left-button up reads and clears it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VideoTrimWpf
{
    /// <summary>
    /// SelectionTimelineSlider extends MediaTimelineSlider to add support for selecting a range.  SelectionTimelineSlider
    /// can be used as a normal MediaTimelineSlider if functions for specifying and using a selection range aren't required.
    /// </summary>
    public class SelectionTimelineSlider : MediaTimelineSlider
    {
        #region Selection Thumb Fields

        /// <summary>
        /// Number of DragDelta events swallowed after a selection thumb snaps to the playhead.
        /// </summary>
        private const int _SNAPCOUNT = 10;
        /// <summary>
        /// Both selection thumbs are assigned in OnApplyTemplate and stay null if the template
        /// lacks the named parts, so every use checks for null first.
        /// </summary>
        private Thumb _startThumb;
        private Thumb _endThumb;
        /// <summary>
        /// Countdown of drag deltas still to ignore after a snap. It is shared by both thumbs and
        /// reset to 0 when any selection drag starts or completes.
        /// </summary>
        private int _snapping;
        /// <summary>
        /// A single tooltip, created on first use and reused for both selection thumbs.
        /// </summary>
        private ToolTip _selectionThumbToolTip;
        /// <summary>
        /// Set when a left press or a drag of the main value thumb changes Value, and cleared on
        /// the next left-button up.
        /// </summary>
        private bool seeking = false;
        #endregion

        #region Events

        /// <summary>
        /// Routed event raised when the user has started to drag the selection start thumb.
        /// </summary>
        public static readonly RoutedEvent StartThumbDragStartedEvent = EventManager.RegisterRoutedEvent(
            "StartThumbDragStarted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SelectionTimelineSlider));

        /// <summary>
        /// Routed event raised when the user is dragging the selection start thumb.
        /// </summary>
        public static readonly RoutedEvent StartThumbDragDeltaEvent = EventManager.RegisterRoutedEvent(
            "StartThumbDragDelta",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SelectionTimelineSlider));

        /// <summary>
        /// Routed event raised when the user has completed dragging the selection start thumb.
        /// </summary>
        public static readonly RoutedEvent StartThumbDragCompletedEvent = EventManager.RegisterRoutedEvent(
            "StartThumbDragCompleted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SelectionTimelineSlider));

        /// <summary>
        /// Routed event raised when the user has started to drag the selection end thumb.
        /// </summary>
        public static readonly RoutedEvent EndThumbDragStartedEvent = EventManager.RegisterRoutedEvent(
            "EndThumbDragStarted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SelectionTimelineSlider));

        /// <summary>
        /// Routed event raised when the user is dragging the selection end thumb.
        /// </summary>
        public static readonly RoutedEvent EndThumbDragDeltaEvent = EventManager.RegisterRoutedEvent(
            "EndThumbDragDelta",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SelectionTimelineSlider));

        /// <summary>
        /// Routed event raised when the user has completed dragging the selection end thumb.
        /// </summary>
        public static readonly RoutedEvent EndThumbDragCompletedEvent = EventManager.RegisterRoutedEvent(
            "EndThumbDragCompleted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SelectionTimelineSlider));

        /// <summary>
        /// Occurs when the user has started to drag the selection start thumb.
        /// </summary>
        public event RoutedEventHandler StartThumbDragStarted
        {
            // Handlers go into the element's routed-event store. The slider raises each of these
            // events with the dragged thumb as the source, so listeners on ancestors also receive
            // them as they bubble.
            add { AddHandler(StartThumbDragStartedEvent, value); }
            remove { RemoveHandler(StartThumbDragStartedEvent, value); }
        }

        /// <summary>
        /// Occurs when the user is dragging the selection start thumb.
        /// </summary>
        public event RoutedEventHandler StartThumbDragDelta
        {
            add { AddHandler(StartThumbDragDeltaEvent, value); }
            remove { RemoveHandler(StartThumbDragDeltaEvent, value); }
        }

        /// <summary>
        /// Occurs when the user has completed dragging the selection start thumb.
        /// </summary>
        public event RoutedEventHandler StartThumbDragCompleted
        {
            add { AddHandler(StartThumbDragCompletedEvent, value); }
            remove { RemoveHandler(StartThumbDragCompletedEvent, value); }
        }

        /// <summary>
        /// Occurs when the user has started to drag the selection end thumb.
        /// </summary>
        public event RoutedEventHandler EndThumbDragStarted
        {
            add { AddHandler(EndThumbDragStartedEvent, value); }
            remove { RemoveHandler(EndThumbDragStartedEvent, value); }
        }

        /// <summary>
        /// Occurs when the user is dragging the selection end thumb.
        /// </summary>
        public event RoutedEventHandler EndThumbDragDelta
        {
            add { AddHandler(EndThumbDragDeltaEvent, value); }
            remove { RemoveHandler(EndThumbDragDeltaEvent, value); }
        }

        /// <summary>
        /// Occurs when the user has completed dragging the selection end thumb.
        /// </summary>
        public event RoutedEventHandler EndThumbDragCompleted
        {
            add { AddHandler(EndThumbDragCompletedEvent, value); }
            remove { RemoveHandler(EndThumbDragCompletedEvent, value); }
        }

        #endregion Events

        #region Constructor

        static SelectionTimelineSlider()
        {
            // Makes the control look up a default style keyed by this type instead of by the base
            // slider's type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionTimelineSlider),
                new FrameworkPropertyMetadata(typeof(SelectionTimelineSlider)));
            // Attaches coercion to the inherited SelectionStart, SelectionEnd and Value
            // properties, so every value set on them passes through the callbacks below.
            SelectionStartProperty.OverrideMetadata(typeof(SelectionTimelineSlider),
                new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceSelectionStart)));
            SelectionEndProperty.OverrideMetadata(typeof(SelectionTimelineSlider),
                new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceSelectionEnd)));
            ValueProperty.OverrideMetadata(typeof(SelectionTimelineSlider),
                new FrameworkPropertyMetadata(null, new CoerceValueCallback(ConstrainToSelectionRange)));
        }

        #endregion Constructor

        #region Dependency Properties

        #region MinSelectionRange
        /// <summary>
        /// Minimum gap between SelectionStart and SelectionEnd, in value units. It defaults to 0
        /// and is coerced by ConstrainRange.
        /// </summary>
        public static DependencyProperty MinSelectionRangeProperty = DependencyProperty.Register(
            "MinSelectionRange",
            typeof(double),
            typeof(SelectionTimelineSlider),
            new PropertyMetadata(
                (double)0,
                new PropertyChangedCallback(OnMinSelectionRangeChanged),
                new CoerceValueCallback(ConstrainRange)));

        /// <summary>
        /// Only SelectionEnd is recoerced, so a larger gap pushes the end outward instead of moving
        /// the start. For example, with start 10, end 12 and a new gap of 5, the end becomes 15,
        /// provided Maximum is at least 15.
        /// </summary>
        private static void OnMinSelectionRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectionTimelineSlider slider = (SelectionTimelineSlider)d;
            slider.CoerceValue(Slider.SelectionEndProperty);
        }

        /// <summary>
        /// Shared coercion for MinSelectionRange and SnapRange. A value below 0 or wider than
        /// Maximum minus Minimum is reset to 0 rather than clamped, so with Minimum 0 and Maximum
        /// 100, a value of 150 becomes 0, not 100.
        /// </summary>
        private static object ConstrainRange(DependencyObject d, object value)
        {
            SelectionTimelineSlider slider = (SelectionTimelineSlider)d;
            double range = (double)value;

            double sliderRange = slider.Maximum - slider.Minimum;
            if ((range < 0) || (range > sliderRange))
            {
                range = 0;
            }

            return range;
        }

        public double MinSelectionRange
        {
            get { return (double)GetValue(MinSelectionRangeProperty); }
            set { SetValue(MinSelectionRangeProperty, value); }
        }
        #endregion MinSelectionRange

        #region SnapRange
        /// <summary>
        /// Distance in value units within which a dragged selection thumb jumps onto Value. The
        /// value 0 turns snapping off.
        /// </summary>
        public static DependencyProperty SnapRangeProperty = DependencyProperty.Register(
            "SnapRange",
            typeof(double),
            typeof(SelectionTimelineSlider),
            new PropertyMetadata(
                (double)0,
                null,
                new CoerceValueCallback(ConstrainRange)));

        public double SnapRange
        {
            get { return (double)GetValue(SnapRangeProperty); }
            set { SetValue(SnapRangeProperty, value); }
        }
        #endregion SnapRange

        #region StartThumbToolTip
        public static DependencyProperty StartThumbToolTipProperty =
            DependencyProperty.Register("StartThumbToolTip", typeof(object), typeof(SelectionTimelineSlider));

        public object StartThumbToolTip
        {
            get { return GetValue(StartThumbToolTipProperty); }
            set { SetValue(StartThumbToolTipProperty, value); }
        }
        #endregion StartThumbToolTip

        #region EndThumbToolTip
        public static DependencyProperty EndThumbToolTipProperty =
            DependencyProperty.Register("EndThumbToolTip", typeof(object), typeof(SelectionTimelineSlider));

        public object EndThumbToolTip
        {
            get { return GetValue(EndThumbToolTipProperty); }
            set { SetValue(EndThumbToolTipProperty, value); }
        }
        #endregion EndThumbToolTip

        #region StartThumbAutoToolTipStyle
        /// <summary>
        /// Style given to the shared tooltip when the start thumb is dragged;
        /// DisplaySelectionThumbToolTip chooses between this and the end style.
        /// </summary>
        public static DependencyProperty StartThumbAutoToolTipStyleProperty =
            DependencyProperty.Register("StartThumbAutoToolTipStyle", typeof(Style), typeof(SelectionTimelineSlider));

        public Style StartThumbAutoToolTipStyle
        {
            get { return (Style)GetValue(StartThumbAutoToolTipStyleProperty); }
            set { SetValue(StartThumbAutoToolTipStyleProperty, value); }
        }
        #endregion StartThumbAutoToolTipStyle

        #region EndThumbAutoToolTipStyle
        public static DependencyProperty EndThumbAutoToolTipStyleProperty =
            DependencyProperty.Register("EndThumbAutoToolTipStyle", typeof(Style), typeof(SelectionTimelineSlider));

        public Style EndThumbAutoToolTipStyle
        {
            get { return (Style)GetValue(EndThumbAutoToolTipStyleProperty); }
            set { SetValue(EndThumbAutoToolTipStyleProperty, value); }
        }
        #endregion EndThumbAutoToolTipStyle

        #region StartThumbAutoToolTipContentDelegate
        /// <summary>
        /// By default the start thumb's tooltip text comes from GetStartThumbAutoToolTipContent.
        /// </summary>
        public static DependencyProperty StartThumbAutoToolTipContentDelegateProperty =
            DependencyProperty.Register("StartThumbToolTipContentDelegate", typeof(AutoToolTipContentDelegate), typeof(SelectionTimelineSlider),
                new PropertyMetadata(new AutoToolTipContentDelegate(GetStartThumbAutoToolTipContent)));

        public AutoToolTipContentDelegate StartThumbAutoToolTipContentDelegate
        {
            get { return (AutoToolTipContentDelegate)GetValue(StartThumbAutoToolTipContentDelegateProperty); }
            set { SetValue(StartThumbAutoToolTipContentDelegateProperty, value); }
        }

        /// <summary>
        /// Formats SelectionStart with two decimals in the current culture, for example 12.3456
        /// becomes "12.35". A null slider gives an empty string.
        /// </summary>
        private static object GetStartThumbAutoToolTipContent(SelectionTimelineSlider slider)
        {
            string text = string.Empty;

            if (slider != null)
            {
                text = slider.SelectionStart.ToString("F2");
            }

            return text;
        }
        #endregion StartThumbAutoToolTipContent

        #region EndThumbAutoToolTipContentDelegate
        public static DependencyProperty EndThumbAutoToolTipContentDelegateProperty =
            DependencyProperty.Register("EndThumbToolTipContentDelegate", typeof(AutoToolTipContentDelegate), typeof(SelectionTimelineSlider),
                new PropertyMetadata(new AutoToolTipContentDelegate(GetEndThumbAutoToolTipContent)));

        public AutoToolTipContentDelegate EndThumbAutoToolTipContentDelegate
        {
            get { return (AutoToolTipContentDelegate)GetValue(EndThumbAutoToolTipContentDelegateProperty); }
            set { SetValue(EndThumbAutoToolTipContentDelegateProperty, value); }
        }

        /// <summary>
        /// Same as the start version, but reads SelectionEnd.
        /// </summary>
        private static object GetEndThumbAutoToolTipContent(SelectionTimelineSlider slider)
        {
            string text = string.Empty;

            if (slider != null)
            {
                text = slider.SelectionEnd.ToString("F2");
            }

            return text;
        }
        #endregion EndThumbAutoToolTipContent

        #endregion Dependency Properties

        #region Delegates

        /// <summary>
        /// The AutoToolTipContentDelegate defines a callback function for
        /// auto-tooltip content generation.
        /// </summary>
        /// <param name="slider">Current slider.</param>
        /// <returns>Auto-tooltip text.</returns>
        public delegate object AutoToolTipContentDelegate(SelectionTimelineSlider slider);

        #endregion Delegates

        #region Property Coercion Callbacks

        /// <summary>
        /// Clamps the proposed start to Minimum..Maximum. When the range is enabled, the upper
        /// bound also drops to SelectionEnd minus MinSelectionRange. For example, with Minimum 0,
        /// Maximum 100, end 40 and gap 5, a proposed 38 becomes 35. The lower bound is tested
        /// first, so when that upper bound falls below Minimum, a value under Minimum is still
        /// returned as Minimum.
        /// </summary>
        private static object CoerceSelectionStart(DependencyObject d, object value)
        {
            SelectionTimelineSlider slider = (SelectionTimelineSlider)d;
            double selectionStart = (double)value;

            double rangeMin = slider.Minimum;
            double rangeMax = slider.Maximum;
            if (slider.IsSelectionRangeEnabled)
            {
                rangeMax = Math.Min(rangeMax, slider.SelectionEnd - slider.MinSelectionRange);
            }

            if (selectionStart < rangeMin)
            {
                selectionStart = rangeMin;
            }
            else if (selectionStart > rangeMax)
            {
                selectionStart = rangeMax;
            }

            return selectionStart;
        }

        /// <summary>
        /// Mirror of CoerceSelectionStart. When the range is enabled, the lower bound rises to
        /// SelectionStart plus MinSelectionRange, so with start 20 and gap 5, a proposed end of 22
        /// becomes 25.
        /// </summary>
        private static object CoerceSelectionEnd(DependencyObject d, object value)
        {
            SelectionTimelineSlider slider = (SelectionTimelineSlider)d;
            double selectionEnd = (double)value;

            double rangeMin = slider.Minimum;
            double rangeMax = slider.Maximum;
            if (slider.IsSelectionRangeEnabled)
            {
                rangeMin = Math.Max(rangeMin, slider.SelectionStart + slider.MinSelectionRange);
            }

            if (selectionEnd < rangeMin)
            {
                selectionEnd = rangeMin;
            }
            else if (selectionEnd > rangeMax)
            {
                selectionEnd = rangeMax;
            }

            return selectionEnd;
        }

        #endregion Property Coercion Callbacks

        #region Overrides

        /// <summary>
        /// Keeps Value inside SelectionStart..SelectionEnd when the selection range is enabled,
        /// otherwise inside Minimum..Maximum. A value already inside is returned as the original
        /// object.
        /// </summary>
        private static object ConstrainToSelectionRange(DependencyObject d, object value)
        {
            Slider slider = (Slider)d;
            double proposed = (double)value;

            double minimum;
            double maximum;

            if (slider.IsSelectionRangeEnabled)
            {
                minimum = slider.SelectionStart;
                maximum = slider.SelectionEnd;
            }
            else
            {
                minimum = slider.Minimum;
                maximum = slider.Maximum;
            }

            if (proposed < minimum)
            {
                return minimum;
            }
            if (proposed > maximum)
            {
                return maximum;
            }

            return value;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The thumbs are found by part name. If a part is missing, its field stays null and
            // dragging for that end is simply unavailable.
            base.OnApplyTemplate();

            _startThumb = GetTemplateChild("PART_SelectionStartThumb") as Thumb;
            if (_startThumb != null)
            {
                _startThumb.DragStarted += StartThumb_DragStarted;
                _startThumb.DragDelta += StartThumb_DragDelta;
                _startThumb.DragCompleted += StartThumb_DragCompleted;
            }

            _endThumb = GetTemplateChild("PART_SelectionEndThumb") as Thumb;
            if (_endThumb != null)
            {
                _endThumb.DragStarted += EndThumb_DragStarted;
                _endThumb.DragDelta += EndThumb_DragDelta;
                _endThumb.DragCompleted += EndThumb_DragCompleted;
            }
        }

        /// <summary>
        /// The allowed span for MinSelectionRange and SnapRange is Maximum minus Minimum, so both
        /// are recoerced from their set values. For example, a gap of 20 reads as 0 while the span
        /// is 10, and as 20 again once the span is wide enough.
        /// </summary>
        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);

            CoerceValue(MinSelectionRangeProperty);
            CoerceValue(SnapRangeProperty);
        }

        /// <summary>
        /// Same recoercion as in OnMinimumChanged, because the span also depends on Maximum.
        /// </summary>
        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);

            CoerceValue(MinSelectionRangeProperty);
            CoerceValue(SnapRangeProperty);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A press over a selection thumb returns without calling the base, so the slider's own
            // press handling, including any move of Value, is skipped for that press.
            if ((_startThumb != null && _startThumb.IsMouseOver)
                || (_endThumb != null && _endThumb.IsMouseOver))
            {
                // don't move value on mouse down if mouse press was for a selection thumb
                return;
            }

            // Value is compared before and after the base call to detect whether this press moved
            // the playhead.
            double oldVal = this.Value;
            base.OnPreviewMouseLeftButtonDown(e);
            if (oldVal != this.Value)
            {
                seeking = true;
            }
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            // Drag events from the selection thumbs bubble here as well, so only the slider's own
            // value thumb marks a seek.
            Thumb thumb = e.OriginalSource as Thumb;
            if ((thumb != null) && (thumb == Thumb))
            {
                seeking = true;
            }
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // IsSeeking is cleared only when neither the press nor a main-thumb drag recorded a
            // seek since the last button-up.
            if (seeking == false)
                IsSeeking = false;

            seeking = false;
        }
        #endregion Overrides

        #region Selection Thumb Event Handlers

        void StartThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            Thumb source = e.OriginalSource as Thumb;
            if (source != null)
            {
                // Clears any countdown left over from an earlier drag so the first deltas of this
                // drag are applied.
                _snapping = 0;
                // The start tooltip opens to the left of the thumb, and the end tooltip opens to
                // the right.
                DisplaySelectionThumbToolTip(source, PlacementMode.Left, StartThumbAutoToolTipContentDelegate);
                RaiseEvent(new RoutedEventArgs(StartThumbDragStartedEvent, source));
            }
        }

        void StartThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // While the countdown runs, deltas are marked handled and dropped, so the start thumb
            // stays on the playhead for up to _SNAPCOUNT events.
            if (_snapping > 0)
            {
                _snapping--;
                e.Handled = true;
                return;
            }

            Track track = GetTemplateChild("PART_Track") as Track;
            if (track != null)
            {
                // ValueFromDistance converts the pixel offsets into value units. Adding the result
                // to SelectionStart sends it through CoerceSelectionStart.
                double proposed = track.ValueFromDistance(e.HorizontalChange, e.VerticalChange);

                SelectionStart += proposed;
                // The snap test reads back the coerced start. For example, with Value 30 and
                // SnapRange 2, a start of 31.5 snaps to 30, and the next 10 deltas are ignored.
                if (SnapRange > 0 && Math.Abs(SelectionStart - Value) <= SnapRange)
                {
                    SelectionStart = Value;
                    _snapping = _SNAPCOUNT;
                }

                Thumb source = e.OriginalSource as Thumb;
                if (source != null)
                {
                    UpdateSelectionThumbToolTip(source, StartThumbAutoToolTipContentDelegate);
                    RaiseEvent(new RoutedEventArgs(StartThumbDragDeltaEvent, source));
                }
            }
        }

        void StartThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Thumb source = e.OriginalSource as Thumb;
            if (source != null)
            {
                // Resetting the countdown stops a snap from one drag from swallowing deltas in the
                // next.
                _snapping = 0;
                CloseSelectionThumbToolTip();
                RaiseEvent(new RoutedEventArgs(StartThumbDragCompletedEvent, source));
            }
        }

        void EndThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            Thumb source = e.OriginalSource as Thumb;
            if (source != null)
            {
                _snapping = 0;
                DisplaySelectionThumbToolTip(source, PlacementMode.Right, EndThumbAutoToolTipContentDelegate);
                RaiseEvent(new RoutedEventArgs(EndThumbDragStartedEvent, source));
            }
        }

        void EndThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // During the countdown this handler still refreshes the tooltip, which the start
            // handler does not do.
            if (_snapping > 0)
            {
                _snapping--;

                Thumb source = e.OriginalSource as Thumb;
                if (source != null)
                {
                    UpdateSelectionThumbToolTip(source, EndThumbAutoToolTipContentDelegate);
                }

                e.Handled = true;
                return;
            }

            Track track = GetTemplateChild("PART_Track") as Track;
            if (track != null)
            {
                // Same conversion as the start handler, but the result goes through
                // CoerceSelectionEnd.
                double proposed = track.ValueFromDistance(e.HorizontalChange, e.VerticalChange);

                SelectionEnd += proposed;
                // The snap is the same as for the start thumb, but it is measured from the coerced
                // SelectionEnd.
                if (SnapRange > 0 && Math.Abs(SelectionEnd - Value) <= SnapRange)
                {
                    SelectionEnd = Value;
                    _snapping = _SNAPCOUNT;
                }

                Thumb source = e.OriginalSource as Thumb;
                if (source != null)
                {
                    UpdateSelectionThumbToolTip(source, EndThumbAutoToolTipContentDelegate);
                    RaiseEvent(new RoutedEventArgs(EndThumbDragDeltaEvent, source));
                }
            }
        }

        void EndThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Thumb source = e.OriginalSource as Thumb;
            if (source != null)
            {
                _snapping = 0;
                CloseSelectionThumbToolTip();
                RaiseEvent(new RoutedEventArgs(EndThumbDragCompletedEvent, source));
            }
        }

        #endregion Selection Thumb Event Handlers

        #region Auto-ToolTip Functions

        /// <summary>
        /// Any thumb other than _startThumb gets the end style. If the thumb sits in a Canvas, the
        /// tooltip targets the Canvas with a rectangle at the thumb's Canvas position and margin.
        /// Otherwise it targets the thumb itself with an empty rectangle.
        /// </summary>
        private void DisplaySelectionThumbToolTip(Thumb thumb, PlacementMode mode, AutoToolTipContentDelegate contentDelegate)
        {
            if (_selectionThumbToolTip == null)
            {
                _selectionThumbToolTip = new ToolTip();
            }

            if (thumb == _startThumb)
            {
                _selectionThumbToolTip.Style = StartThumbAutoToolTipStyle;
            }
            else
            {
                _selectionThumbToolTip.Style = EndThumbAutoToolTipStyle;
            }

            _selectionThumbToolTip.Placement = mode;

            if (thumb.Parent is Canvas)
            {
                double xOffset = Canvas.GetLeft(thumb) + thumb.Margin.Left;
                double yOffset = Canvas.GetTop(thumb);

                _selectionThumbToolTip.PlacementRectangle = new Rect(xOffset, yOffset, thumb.Width, thumb.Height);
                _selectionThumbToolTip.PlacementTarget = (UIElement)thumb.Parent;
            }
            else
            {
                _selectionThumbToolTip.PlacementRectangle = Rect.Empty;
                _selectionThumbToolTip.PlacementTarget = thumb;
            }

            // The content is taken from the delegate once, when the tooltip opens, and is
            // refreshed on each delta by UpdateSelectionThumbToolTip.
            _selectionThumbToolTip.Content = contentDelegate(this);
            _selectionThumbToolTip.IsOpen = true;
        }

        private void UpdateSelectionThumbToolTip(Thumb thumb, AutoToolTipContentDelegate contentDelegate)
        {
            // Recomputes the target the same way DisplaySelectionThumbToolTip does, so updates
            // apply only to a tooltip that was opened for this thumb's layout.
            UIElement placementTarget = thumb;

            if (thumb.Parent is Canvas)
            {
                placementTarget = (UIElement)thumb.Parent;
            }

            if (_selectionThumbToolTip != null && _selectionThumbToolTip.PlacementTarget == placementTarget)
            {
                // A non-empty rectangle means the Canvas layout is in use, so the rectangle is
                // moved to the thumb's new Canvas position.
                if (_selectionThumbToolTip.PlacementRectangle != Rect.Empty)
                {
                    double xOffset = Canvas.GetLeft(thumb) + thumb.Margin.Left;
                    double yOffset = Canvas.GetTop(thumb);

                    _selectionThumbToolTip.PlacementRectangle = new Rect(xOffset, yOffset, thumb.Width, thumb.Height);
                }

                _selectionThumbToolTip.Content = contentDelegate(this);

                // Reopens the tooltip if something closed it during the drag.
                if (!_selectionThumbToolTip.IsOpen)
                {
                    _selectionThumbToolTip.IsOpen = true;
                }
            }
        }

        private void CloseSelectionThumbToolTip()
        {
            // Only hides the tooltip; the instance is kept for the next drag.
            if (_selectionThumbToolTip != null)
            {
                _selectionThumbToolTip.IsOpen = false;
            }
        }

        #endregion Auto-ToolTip Functions
    }
}
