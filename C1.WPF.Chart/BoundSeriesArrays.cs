using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections;

namespace C1.WPF.Chart
{
    /// <summary>
    /// utility class for storing a cache of arrays (double[]) that represents the boundary values of a given Series
    /// </summary>
    internal class BoundSeriesArrays : IDisposable
    {
        private Action _processCollectionChanged;
        private bool _collectionChanged;

        public BoundSeriesArrays(string[] mp, object itemsSource, Action processCollectionChanged)
        {
            _memberPaths = mp;
            _itemsSource = itemsSource;
            if (_collectionHelper == null)
            {
                _collectionHelper = new CollectionHelper(_itemsSource);
                _collectionHelper.CollectionChanged += new EventHandler(OnCollectionChanged);
            }
            _processCollectionChanged = processCollectionChanged;
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            // The flag is set before the callback runs, so the callback already sees
            // IsCollectionChanged as true.
            _collectionChanged = true;
            if (_processCollectionChanged != null)
            {
                _processCollectionChanged();
            }
        }

        private string[] _memberPaths = null;
        /// <summary>
        /// property that sets/gets the MemberPaths to bind to these arrays.
        /// </summary>
        public string[] MemberPaths
        {
            get { return _memberPaths; }
            set { _memberPaths = value; }
        }

        private object _itemsSource = null;
        /// <summary>
        /// Sets/gets the collection that is used to construct this object
        /// </summary>
        public object ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                // A new source clears the changed flag and retargets the helper, but cached values
                // stay until ResetAll or ClearCache(dim).
                if (_itemsSource != value)
                {
                    _itemsSource = value;
                    _collectionChanged = false;
                    _collectionHelper.ItemsSource = _itemsSource;
                }
            }
        }

        /// <summary>
        /// gets whether the ItemsSource is changed from code
        /// </summary>
        public bool IsCollectionChanged
        {
            get { return _collectionChanged; }
        }

        private double[][] _values = null;
        private Type[] _dataTypes = null;
        private CollectionHelper _collectionHelper = null;

        /// <summary>
        /// this method gets the bound values of the series at the given dimension.
        /// </summary>
        /// <param name="dim">0-based index of dimension.</param>
        /// <returns>the bound values of the series at the given dimension.</returns>
        public double[] GetValus(int dim)
        {
            return BuildCache(dim) ? _values[dim] : null;
        }

        /// <summary>
        /// this method gets the data type of series at the given dimension.
        /// </summary>
        /// <param name="dim">0-based index of dimension.</param>
        /// <returns>the data type of the series at the given dimension.</returns>
        public Type GetDataType(int dim)
        {
            return BuildCache(dim) ? _dataTypes[dim] : null;
        }

        /// <summary>
        /// This method resets the object.
        /// </summary>
        public void ResetAll()
        {
            ClearCache();
        }

        /// <summary>
        /// This method initializes the bound series
        /// </summary>
        /// <returns>whether the object is initialized</returns>
        private bool InitBoundSeries()
        {
            if (_itemsSource == null)
                return false;
            _values = new double[_memberPaths.Length][];
            _dataTypes = new Type[_memberPaths.Length];
            return true;
        }

        /// <summary>
        /// This method clears the cached bound values of the series.
        /// </summary>
        private void ClearCache()
        {
            // After this, MemberPaths must be set again before values are requested, because
            // InitBoundSeries sizes the arrays from it.
            _memberPaths = null;
            _values = null;
            _dataTypes = null;
        }

        /// <summary>
        /// The cache must already be built and dim must be in range, or the array access throws.
        /// </summary>
        public void ClearCache(int dim)
        {
            _values[dim] = null;
            _dataTypes[dim] = null;
        }
        /// <summary>
        /// This method makes sure the bound series values cache is correct.
        /// </summary>
        /// <returns>whether the operation is successful.</returns>
        private bool BuildCache(int dim)
        {
            // Arrays are created on the first request. With no ItemsSource nothing is built and
            // the getters return null.
            if (_values == null && !InitBoundSeries())
                return false;
            // A dimension outside MemberPaths gives null from the getters instead of throwing.
            if (dim < 0 || dim >= MemberPaths.Length)
                return false;
            // Only a null slot is rebound, so a dimension that bound to null is enumerated again
            // on every request.
            if (_values[dim] == null)
            {
                BindValues(dim);
            }
            return true;
        }

        /// <summary>
        /// This method does the bind work of bound series values.
        /// </summary>
        /// <param name="dim">0-based index of dimension.</param>
        /// <returns>whether the operation is successful.</returns>
        private bool BindValues(int dim)
        {
            _values[dim] = GetDoubleValues(_itemsSource, dim);
            // Text members give no numeric values. The slot stays null but the data type is kept.
            if (_dataTypes[dim] == typeof(string))
                _values[dim] = null;
            return _values[dim] != null;
        }
        /// <summary>
        /// Gets all the double values from a bound collection.
        /// </summary>
        /// <param name="itemsSource">items source.</param>
        /// <param name="dim">0-based index of dimension.</param>
        /// <returns>the double values.</returns>
        private double[] GetDoubleValues(object itemsSource, int dim)
        {
            List<double> doubleValues = new List<double>();
            IEnumerable ienumerable = itemsSource as IEnumerable;
            Type t = null;
            // A source that is not enumerable gives an empty array and leaves the data type unset.
            if (ienumerable != null)
            {
                string memberPath = _memberPaths[dim].Trim();
                if (string.IsNullOrEmpty(memberPath))
                    return null;
                foreach (object obj in ienumerable)
                {
                    INotifyPropertyChanged oSrc = obj as INotifyPropertyChanged;
                    if (oSrc != null && _collectionHelper != null)
                    {
                        _collectionHelper.AttachPropertyChangedEvent(oSrc);
                    }
                    object value = C1.Chart.DataUtils.GetValue(obj, memberPath);
                    // The recorded type is that of the last non-null value.
                    if (value != null)
                        t = value.GetType();
                    // Every item adds one entry, so position i matches item i in every dimension.
                    doubleValues.Add(C1.Chart.DataUtils.ToDouble(value));
                }
                _dataTypes[dim] = t;
                // If dimension 1 has no non-null value, it is emptied: three null items give
                // length 0, not 3.
                if (t == null && dim == 1)
                {
                    doubleValues.Clear();
                }
            }
            return doubleValues != null ? doubleValues.ToArray() : null;
        }

        public void Dispose()
        {
            if (_collectionHelper != null)
            {
                // A new delegate over the same instance and method compares equal, so this removes
                // the constructor's handler. Setting ItemsSource after this fails.
                _collectionHelper.CollectionChanged -= new EventHandler(OnCollectionChanged);
                _collectionHelper.Dispose();
                _collectionHelper = null;
            }
        }
    }
}
