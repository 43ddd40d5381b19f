// Stand-in for the ComponentOne input helpers that C1.WPF.Chart builds on: C1.WPF.Input.C1RangeSlider
// (base of C1AxisScrollbar and C1RangeSelector: a lower and an upper value between Minimum and Maximum)
// and C1.WPF.Core.C1DragHelper (mouse drag of an element, reported as started / delta / completed).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace C1.WPF.Input
{
    public class C1RangeSlider : Control
    {
        public static readonly DependencyProperty MinimumProperty = Register("Minimum", 0d);
        public static readonly DependencyProperty MaximumProperty = Register("Maximum", 1d);
        public static readonly DependencyProperty LowerValueProperty = Register("LowerValue", 0d);
        public static readonly DependencyProperty UpperValueProperty = Register("UpperValue", 1d);
        public static readonly DependencyProperty ValueChangeProperty = Register("ValueChange", 0d);
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(C1RangeSlider), new PropertyMetadata(Orientation.Horizontal));

        internal Thumb _elementLowerThumb = new Thumb();
        internal Thumb _elementUpperThumb = new Thumb();

        private static DependencyProperty Register(string name, double value)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(C1RangeSlider), new PropertyMetadata(value, OnValuePropertyChanged));
        }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double LowerValue { get => (double)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public double UpperValue { get => (double)GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }
        public double ValueChange { get => (double)GetValue(ValueChangeProperty); set => SetValue(ValueChangeProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public event EventHandler ValueChanged;

        protected virtual void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == LowerValueProperty || e.Property == UpperValueProperty)
                ((C1RangeSlider)d).OnValueChanged(EventArgs.Empty);
        }
    }
}

namespace C1.WPF.Core
{
    internal enum C1DragHelperMode { XY, Both = XY, Horizontal, Vertical }

    internal enum C1PointerDeviceType { Mouse }

    internal class C1DragEventArgs : EventArgs
    {
        private readonly MouseEventArgs _args;

        internal C1DragEventArgs(MouseEventArgs args)
        {
            _args = args;
        }

        public RoutedEventArgs OriginalEventArgs => _args;
        /// <summary>
        /// This stub always reports Mouse, because it listens only to mouse events; ComponentOne's
        /// drag helper also reports touch and pen input.
        /// </summary>
        public C1PointerDeviceType PointerDeviceType => C1PointerDeviceType.Mouse;

        public Point GetPosition(IInputElement relativeTo)
        {
            return _args.GetPosition(relativeTo);
        }
    }

    internal class C1DragPreviewEventArgs : C1DragEventArgs
    {
        internal C1DragPreviewEventArgs(MouseEventArgs args) : base(args) { }
    }

    internal class C1DragStartedEventArgs : C1DragEventArgs
    {
        internal C1DragStartedEventArgs(MouseEventArgs args) : base(args) { }
    }

    internal class C1DragDeltaEventArgs : C1DragEventArgs
    {
        internal C1DragDeltaEventArgs(MouseEventArgs args, Point delta) : base(args)
        {
            DeltaTranslation = delta;
        }

        // 前回の通知からの移動量
        public Point DeltaTranslation { get; }
    }

    internal class C1DragCompletedEventArgs : C1DragEventArgs
    {
        internal C1DragCompletedEventArgs(MouseEventArgs args) : base(args) { }
    }

    // 左ボタンで押さえて動かすと DragStarted → DragDelta… → DragCompleted
    internal class C1DragHelper
    {
        private readonly UIElement _element;
        private readonly C1DragHelperMode _mode;
        private Point? _last;
        private bool _dragging;

        public C1DragHelper(UIElement element, C1DragHelperMode mode)
        {
            _element = element;
            _mode = mode;
            _element.MouseLeftButtonDown += OnDown;
            _element.MouseMove += OnMove;
            _element.MouseLeftButtonUp += OnUp;
        }

        public event EventHandler<C1DragPreviewEventArgs> DragPreview;
        public event EventHandler<C1DragStartedEventArgs> DragStarted;
        public event EventHandler<C1DragDeltaEventArgs> DragDelta;
        public event EventHandler<C1DragCompletedEventArgs> DragCompleted;

        public void FinalizeHelper()
        {
            _element.MouseLeftButtonDown -= OnDown;
            _element.MouseMove -= OnMove;
            _element.MouseLeftButtonUp -= OnUp;
            if (_dragging)
                _element.ReleaseMouseCapture();
        }

        private void OnDown(object sender, MouseButtonEventArgs e)
        {
            _last = e.GetPosition(_element);
            DragPreview?.Invoke(this, new C1DragPreviewEventArgs(e));
        }

        private void OnMove(object sender, MouseEventArgs e)
        {
            if (_last == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var pt = e.GetPosition(_element);
            if (!_dragging)
            {
                _dragging = true;
                _element.CaptureMouse();
                DragStarted?.Invoke(this, new C1DragStartedEventArgs(e));
            }
            double dx = _mode == C1DragHelperMode.Vertical ? 0 : pt.X - _last.Value.X;
            double dy = _mode == C1DragHelperMode.Horizontal ? 0 : pt.Y - _last.Value.Y;
            _last = pt;
            DragDelta?.Invoke(this, new C1DragDeltaEventArgs(e, new Point(dx, dy)));
        }

        private void OnUp(object sender, MouseButtonEventArgs e)
        {
            _last = null;
            if (_dragging)
            {
                _dragging = false;
                _element.ReleaseMouseCapture();
                DragCompleted?.Invoke(this, new C1DragCompletedEventArgs(e));
            }
        }
    }
}
