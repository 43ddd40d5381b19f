// Stand-in for ComponentOne C1.WPF.PropertyChangedEventArgs<T> (C1.WPF.4.5.2): the old and new value of a
// changed property, as C1NumericBox.ValueChanged hands them on.
using System;

namespace C1.WPF
{
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
