// Stand-in for ComponentOne C1.WPF.C1NumericBox (C1.WPF.4.5.2), which no package registry serves.
// A TextBox that edits a double: Value (two-way bindable) kept between Minimum and Maximum, shown with
// Format (a .NET number format) or with Decimals places, stepped by Step with the arrow keys and the
// mouse wheel, ValueChanged raised with the old and new value. Only the members the project uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.WPF
{
    public class C1NumericBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(C1NumericBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(C1NumericBox), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(C1NumericBox), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            nameof(Format), typeof(string), typeof(C1NumericBox), new PropertyMetadata(string.Empty, OnFormatChanged));

        public static readonly DependencyProperty DecimalsProperty = DependencyProperty.Register(
            nameof(Decimals), typeof(int), typeof(C1NumericBox), new PropertyMetadata(-1, OnFormatChanged));

        public static readonly DependencyProperty StepProperty = DependencyProperty.Register(
            nameof(Step), typeof(double), typeof(C1NumericBox), new PropertyMetadata(1.0));

        private bool _valueFromText;

        public C1NumericBox()
        {
            Text = FormatValue(Value);
        }

        public event EventHandler<PropertyChangedEventArgs<double>> ValueChanged;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>.NET number format of the shown value ("F2", "N0" …); empty: Decimals places, or as is.</summary>
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>Decimal places the value is rounded to; -1: not rounded.</summary>
        public int Decimals
        {
            get { return (int)GetValue(DecimalsProperty); }
            set { SetValue(DecimalsProperty, value); }
        }

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (C1NumericBox)d;
            double value = (double)baseValue;
            if (box.Decimals >= 0 && box.Decimals <= 15)
            {
                value = Math.Round(value, box.Decimals, MidpointRounding.AwayFromZero);
            }
            if (value < box.Minimum) value = box.Minimum;
            if (value > box.Maximum) value = box.Maximum;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (C1NumericBox)d;
            if (!box._valueFromText)
            {
                box.Text = box.FormatValue((double)e.NewValue);
            }
            box.ValueChanged?.Invoke(box, new PropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (C1NumericBox)d;
            box.CoerceValue(ValueProperty);
            box.Text = box.FormatValue(box.Value);
        }

        private string FormatValue(double value)
        {
            if (!string.IsNullOrEmpty(Format))
            {
                return value.ToString(Format, CultureInfo.CurrentCulture);
            }
            if (Decimals >= 0)
            {
                return value.ToString("F" + Decimals, CultureInfo.CurrentCulture);
            }
            return value.ToString(CultureInfo.CurrentCulture);
        }

        private bool TryParseText(out double value)
        {
            return double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }

        /// <summary>Takes the typed text as the value (kept in range) and shows it formatted.</summary>
        private void Commit()
        {
            if (TryParseText(out double value))
            {
                Value = value;
            }
            Text = FormatValue(Value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // 入力中の値が範囲内なら Value に反映する(表示の整形は確定時)
            if (IsKeyboardFocusWithin && TryParseText(out double value) && value >= Minimum && value <= Maximum)
            {
                _valueFromText = true;
                try
                {
                    Value = value;
                }
                finally
                {
                    _valueFromText = false;
                }
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
            foreach (char ch in e.Text)
            {
                string s = ch.ToString();
                if (!char.IsDigit(ch) && s != nfi.NegativeSign && s != nfi.PositiveSign && s != nfi.NumberDecimalSeparator
                    && s != nfi.NumberGroupSeparator)
                {
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    Commit();
                    Value += Step;
                    e.Handled = true;
                    break;
                case Key.Down:
                    Commit();
                    Value -= Step;
                    e.Handled = true;
                    break;
                case Key.Enter:
                    Commit();
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsKeyboardFocusWithin && !e.Handled)
            {
                Commit();
                Value += e.Delta > 0 ? Step : -Step;
                e.Handled = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }
    }
}
