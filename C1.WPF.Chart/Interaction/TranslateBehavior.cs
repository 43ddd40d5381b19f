/*
 * Lets the user pan a FlexChart by dragging. Attaching creates a drag helper on the chart, and its
 * drag-start position and drag deltas drive changes to the X and Y axis Min and Max. The helper's
 * direction comes from TranslationMode at attach time, so changing the mode while attached
 * detaches and reattaches to rebuild it. Each delta is converted to data units, and both ends of
 * an axis shift by that amount, bounded by the axis InitMin and InitMax.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.WPF.Core;
using Point = System.Windows.Point;

namespace C1.WPF.Chart.Interaction
{
    /// <summary>
    /// Sets the way the <see cref="FlexChart"/> could move along the axes, when the user drag/move the chart content 
    /// at runtime with mouse or any other input device.
    /// </summary>
    public class TranslateBehavior : DependencyObject, IBehavior
    {
        /// <summary>
        /// Chart-relative point where the current drag began; deltas are applied against it.
        /// </summary>
        Point _ptStart;
        /// <summary>
        /// Created by OnAttach and released by OnDetach; the null check in OnAttach keeps handlers
        /// from being subscribed twice.
        /// </summary>
        C1DragHelper _dragHelper;

        /// <summary>
        /// Identifies the <see cref="TranslationMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TranslationModeProperty =
            DependencyProperty.Register("TranslationMode", typeof(GestureMode), typeof(TranslateBehavior),
                new PropertyMetadata(GestureMode.XY, OnTranslationModeChanged));

        /// <summary>
        /// Gets or Sets the scroll mode for the chart.
        /// </summary>
        public GestureMode TranslationMode
        {
            get { return (GestureMode)GetValue(TranslationModeProperty); }
            set { SetValue(TranslationModeProperty, value); }
        }

        /// <summary>
        /// Gets the Parent Chart of the TranslateBehavior
        /// </summary>
        FlexChart ParentChart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Chart of the TranslateBehavior
        /// </summary>
        C1.Chart.IChart IBehavior.Chart
        {
            get { return ParentChart; }
            // Charts that are not a FlexChart leave ParentChart null.
            set { ParentChart = value as FlexChart; }
        }

        /// <summary>
        /// Called when attaching the TranslateBehavior to FlexChart
        /// </summary>
        void IBehavior.OnAttach()
        {
            if (_dragHelper == null)
            {
                switch (TranslationMode)
                {
                    case GestureMode.X:
                        _dragHelper = new C1DragHelper(ParentChart, C1DragHelperMode.Horizontal);
                        break;
                    case GestureMode.Y:
                        _dragHelper = new C1DragHelper(ParentChart, C1DragHelperMode.Vertical);
                        break;
                    case GestureMode.XY:
                    // None still gets an XY helper; HandleDragDelta then drops every delta.
                    case GestureMode.None:
                        _dragHelper = new C1DragHelper(ParentChart, C1DragHelperMode.XY);
                        break;
                    default:
                        break;
                }
                _dragHelper.DragStarted += HandleDragStarted;
                _dragHelper.DragDelta += HandleDragDelta;
            }
        }

        /// <summary>
        /// Called when detaching the behavior to the FlexChart.
        /// </summary>
        void IBehavior.OnDetach()
        {
            if (_dragHelper != null)
            {
                _dragHelper.DragStarted -= HandleDragStarted;
                _dragHelper.DragDelta -= HandleDragDelta;
                // The field is cleared afterwards so the next OnAttach builds a fresh helper with
                // the current mode.
                _dragHelper.FinalizeHelper();
                _dragHelper = null;
            }
        }

        /// <summary>
        /// pt is the drag delta and ht the drag start, both in chart pixels; drags starting on the
        /// legend are ignored. Dragging right by 5 data units gives deltaX −5, turning an X range
        /// 10..20 into 5..15.
        /// </summary>
        void PerformTranslation(Point pt, Point ht)
        {
            var hitTest = ParentChart.HitTest(ht);
            if (hitTest.ChartElement == C1.Chart.ChartElement.Legend) return;
            Axis X = ParentChart.AxisX;
            Axis Y = ParentChart.AxisY;
            Point ptMove = new Point(_ptStart.X + pt.X, _ptStart.Y + pt.Y);
            Point dataStart = ParentChart.PointToData(ht);
            Point dataMove = ParentChart.PointToData(ptMove);
            double oldMinX = X.GetMin();
            double oldMaxX = X.GetMax();
            double oldMinY = Y.GetMin();
            double oldMaxY = Y.GetMax();
            double deltaX = dataStart.X - dataMove.X;
            double deltaY = dataStart.Y - dataMove.Y;
            double overallMinX = X.InitMin;
            double overallMaxX = X.InitMax;
            double overallMinY = Y.InitMin;
            double overallMaxY = Y.InitMax;
            // An axis moves only if its edge on the side of the drag stays within the initial
            // extent: with InitMin 0, range 3..13 and deltaX −5, 3 − 5 is −2, so X does not move
            // at all.
            if ((deltaX <= 0 && oldMinX + deltaX >= overallMinX ) ||
                (deltaX >= 0 && oldMaxX + deltaX <= overallMaxX))
            {
                X.InnerUpdating = true;
                X.Min = Math.Max(oldMinX + deltaX, overallMinX);
                X.Max = Math.Min(oldMaxX + deltaX, overallMaxX);
                X.InnerUpdating = false;
            }

            // Y is checked independently of X, so one drag can move one axis and leave the other
            // unchanged.
            if ((deltaY <= 0 && oldMinY + deltaY >= overallMinY) ||
                (deltaY >= 0 && oldMaxY + deltaY <= overallMaxY))
            {
                Y.InnerUpdating = true;
                Y.Min = Math.Max(oldMinY + deltaY, overallMinY);
                Y.Max = Math.Min(oldMaxY + deltaY, overallMaxY);
                Y.InnerUpdating = false;
            }
        }


        /// <summary>
        /// The rebuild is needed because the drag helper's direction is fixed when it is created;
        /// without a ParentChart the next OnAttach picks up the new mode anyway.
        /// </summary>
        void OnTranslationModeChanged(GestureMode oldValue)
        {
            // Detaches and again attaches to the flexChart to observe the changes
            if (ParentChart != null)
            {
                IBehavior b = this;
                b.OnDetach();
                b.OnAttach();
            }
        }

        void HandleDragStarted(object sender, C1DragStartedEventArgs e)
        {
            _ptStart = e.GetPosition(ParentChart);
        }

        void HandleDragDelta(object sender, C1DragDeltaEventArgs e)
        {
            if (TranslationMode == GestureMode.None)
                return;
           
            // Mouse drags always pan, while manipulation steps pan only when they carry no
            // scaling, so pinch zooming does not pan; other input is ignored.
            var me = e.OriginalEventArgs as ManipulationDeltaEventArgs;
            if (e.PointerDeviceType == C1PointerDeviceType.Mouse || (me != null 
                    && me.DeltaManipulation.Scale.X == 1 && me.DeltaManipulation.Scale.Y == 1))
            {
                PerformTranslation(e.DeltaTranslation, _ptStart);
            }
        }

        /// <summary>
        /// Static property callback forwarding to the instance method; it ignores objects that are
        /// not a TranslateBehavior.
        /// </summary>
        static void OnTranslationModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TranslateBehavior ti = obj as TranslateBehavior;
            GestureMode oldValue = (GestureMode)e.OldValue;
            if (ti != null)
            {
                ti.OnTranslationModeChanged(oldValue);
            }
        }
    }
}
