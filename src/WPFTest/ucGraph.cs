/*
 * Plots one float per video frame as a polyline over a dashed grid; the engine supplies the values
 * through a registered callback. InitGraph registers RealTimeGraphCallback, which stores each
 * sample at the index of its frame. SetFrame then draws from the given frame backwards, with the
 * newest sample at the left edge and one point every 4 units until the right edge of GraphBounds.
 * UpdateGraphLayout sizes the grid from Height and Width on load and resize and redraws the stored
 * frame. OnRender paints the background, the border and the grid behind the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VideoTrimWpf;

namespace WPFTest
{
    /// <summary>
    /// Interaction logic for ucGraph.xaml
    /// </summary>
    public partial class ucGraph : UserControl
    {
        /// <summary>
        /// The delegate is kept in a field so that the one handed to native code stays reachable
        /// after InitGraph returns.
        /// </summary>
        private VSEngine.RealTimeGraphCallback _graphCallback;
        private List<float> _dataPoints;
        private int _Frame;

        public double VerticalSpacing { get; set; }
        public double HorizontalSpacing { get; set; }
        public string GraphName { set { _lblName.Content = value; } }

        public int Rows { get; set; }
        public int Columns { get; set; }
        public Rect GraphBounds { get; set; }
        public Color LineColor { set { polyline.Stroke = new SolidColorBrush(value); } }
        public double Scale { get; set; }
        public ucGraph()
        {
            this.InitializeComponent();
            _dataPoints = new List<float>();
            VerticalSpacing = HorizontalSpacing = 8;
            this.Background = Brushes.Transparent;
            // A sample equal to Scale reaches the bottom edge of the graph, and one equal to
            // -Scale reaches the top.
            this.Scale = 40;

            this.Loaded += new RoutedEventHandler(ucGraph_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(ucGraph_SizeChanged);
        }

        #region Event Handlers

        private void ucGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateGraphLayout();
        }

        private void ucGraph_Loaded(object sender, RoutedEventArgs e)
        {            
            UpdateGraphLayout();
        }
        
        private void UpdateGraphLayout()
        {
            Rect nameBounds = GetBoundsInParentCoordinateSpace(_lblName);
            // The grid fills the space below the name label, less a 10-unit margin. For example, a
            // Height of 100 with the label ending at 20 leaves 70, so Rows is 8 at spacing 8 and 6
            // units are spare.
            double nGridHeight = this.Height - nameBounds.Bottom - 10;
            double nGridWidth = this.Width - 10;
            // Rows and Columns are whole cells, so leftover space is split evenly above and below
            // the grid by the centring term in nTop.
            this.Rows = (int)(nGridHeight / VerticalSpacing);
            this.Columns = (int)(nGridWidth / HorizontalSpacing);
            double nHeight = this.Rows * VerticalSpacing;
            double nWidth = this.Columns * HorizontalSpacing;
            double nTop = nameBounds.Height + 5 + (nGridHeight - nHeight) / 2;
            double nLeft = 5;
            // The graph begins 5 units from the left and just below the name label.
            this.GraphBounds = new Rect(nLeft, nTop, nWidth, nHeight);
            // Redrawing at the stored frame fits the line to the new bounds.
            SetFrame(_Frame);
            this.InvalidateVisual();
        }

        private void _canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A clicked point lasts only until the next SetFrame, which clears the line.
            polyline.Points.Add(e.GetPosition(_canvas));
        }

        #endregion

        #region Public Methods

        public void InitGraph(VSEngine engine, VSEngine.VSE_RealtimeCallbackType type)
        {
            _graphCallback = new VSEngine.RealTimeGraphCallback(RealTimeGraphCallback);
            engine.RegisterForGraphCallback(_graphCallback, type);
        }

        public void SetFrame(int nFrame)
        {
            _Frame = nFrame;
            polyline.Points.Clear();
            double nStart = this.GraphBounds.Left;
            double nBase = this.GraphBounds.Top + this.GraphBounds.Height / 2;
            Vector offset = VisualTreeHelper.GetOffset(_canvas);
            // With no samples, i is -1 and nothing is drawn; a frame past the last stored sample
            // starts from the newest one.
            int i = Math.Min(nFrame, _dataPoints.Count - 1);
            while (_dataPoints.Count > i && i >= 0)
            {
                // The midline is zero, and positive samples go down because y grows downward. With
                // Scale 40 and a half-height of 32, a sample of 20 sits 16 units below the
                // midline.
                Point p = new Point(nStart, nBase + _dataPoints[i--] / Scale * (nBase - this.GraphBounds.Top));
                // GraphBounds is in the control's coordinates, so the canvas offset is removed to
                // place each point in the canvas.
                p.Offset(-offset.X, -offset.Y);
                polyline.Points.Add(p);
                nStart += 4;
                if (nStart > this.GraphBounds.Right)
                    return;
            }
        }

        #endregion

        #region Callback Methods

        /// <summary>
        /// For example, with three samples stored and nFrame 5, zeros fill indexes 3 and 4 and
        /// fData goes to index 5.
        /// </summary>
        public int RealTimeGraphCallback(int nFrame, float fData)
        {
            // The engine may resend a frame it already reported, and that overwrites the stored
            // sample. Frames skipped before nFrame are stored as 0, so each sample sits at its
            // frame number, as SetFrame reads it.
            while (nFrame > _dataPoints.Count)
                _dataPoints.Add(0);
            if (nFrame >= _dataPoints.Count)
                _dataPoints.Add(fData);
            else
                _dataPoints[nFrame] = fData;
            return 0;
        }
        #endregion

        #region Private Methods

        private static Rect GetBoundsInParentCoordinateSpace(Control control)
        {
            Vector offset = VisualTreeHelper.GetOffset(control);
            Rect rectangle = new Rect(offset.X, offset.Y, control.ActualWidth, control.ActualHeight);
            return rectangle;
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(44, 46, 52)), 1);
            pen.DashStyle = DashStyles.Dash;
            Pen border = new Pen(new SolidColorBrush(Colors.Black), 2);

            Brush b = new SolidColorBrush(Color.FromRgb(18, 19, 21));
            // The background stops 5 units short of the bottom.
            drawingContext.DrawRectangle(b, null, new Rect(0, 0, this.Width, this.Height - 5));

            drawingContext.DrawRectangle(b, border, this.GraphBounds);

            // The loops start at 1 so that only inner lines are drawn; the bordered rectangle
            // supplies the outer edges.
            for (int i = 1; i < Rows; i++)
                drawingContext.DrawLine(pen, 
                    new Point(this.GraphBounds.Left, this.GraphBounds.Top + i * VerticalSpacing), 
                    new Point(this.GraphBounds.Left + this.GraphBounds.Width, this.GraphBounds.Top + i * VerticalSpacing));

            for (int i = 1; i < Columns; i++)
                drawingContext.DrawLine(pen, 
                    new Point(this.GraphBounds.Left + i * HorizontalSpacing, this.GraphBounds.Top),
                    new Point(this.GraphBounds.Left + i * HorizontalSpacing, this.GraphBounds.Top + this.GraphBounds.Height));
        }

        #endregion

        public void ResetGraph()
        {
            // Nothing here undoes InitGraph, so later callbacks rebuild the list from empty,
            // padding it with zeros up to their frame number.
            _Frame = 0;
            _dataPoints.Clear();
            polyline.Points.Clear();
        }
    }
}
