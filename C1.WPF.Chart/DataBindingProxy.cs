/*
 * Evaluates a WPF binding once by attaching it to this element's Object property, reading the
 * resulting value, then removing the binding.
 */
using System;
using System.Windows;

namespace C1.WPF.Chart
{
    internal class DataBindingProxy : FrameworkElement
    {
        public static readonly DependencyProperty ObjectProperty =
            DependencyProperty.Register("Object", typeof(object), typeof(DataBindingProxy), null);

        public object Object
        {
            get { return GetValue(ObjectProperty); }
            set { SetValue(ObjectProperty, value); }
        }

        public object GetValue(System.Windows.Data.BindingBase bnd)
        {
            SetBinding(ObjectProperty, bnd);
            object val = Object;
            // Clearing detaches the binding, so later calls start unbound and the proxy keeps no
            // link to the source.
            ClearValue(ObjectProperty);
            return val;
        }
    }
}
