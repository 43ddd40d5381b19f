// Stand-in for ComponentOne C1.WPF.FlexGrid.ColumnValueConverter (C1.WPF.4.5.2): built from a dictionary of
// stored values to shown texts. The grid shows a stored key as its text and edits the column with a combo box
// of the texts; the text picked is what the cell then holds (the screens store and read the texts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace C1.WPF.FlexGrid
{
    public class ColumnValueConverter : IValueConverter
    {
        private readonly IDictionary _values;

        public ColumnValueConverter(IDictionary values)
        {
            _values = values ?? throw new ArgumentNullException(nameof(values));
        }

        /// <summary>The texts offered by the editor, in the dictionary's order.</summary>
        internal IList<object> DisplayValues
        {
            get
            {
                var list = new List<object>();
                foreach (DictionaryEntry entry in _values)
                {
                    list.Add(entry.Value);
                }
                return list;
            }
        }

        /// <summary>Stored key to shown text; a value that is no key is shown as it is.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && _values.Contains(value))
            {
                return _values[value];
            }
            return value;
        }

        /// <summary>Shown text to its key; a text that is in no entry is given back as it is.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (DictionaryEntry entry in _values)
            {
                if (Equals(entry.Value, value))
                {
                    return entry.Key;
                }
            }
            return value;
        }
    }
}
