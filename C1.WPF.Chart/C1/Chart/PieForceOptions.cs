/*
 * Holds one shared set of tuning values for the pie label force layout: radial distance beyond the
 * pie edge, radial strength, collision strength and collision iterations. Instance creates the
 * object on first access and then keeps returning it. Each setter goes through SetField, which
 * raises PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace C1.Chart
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class PieForceOptions : INotifyPropertyChanged
    {
        #region Singleton
        private static PieForceOptions _instance = null;
        /// <summary>
        /// Defaults: 5 units beyond the pie radius, radial strength 5, collide strength 0.25 and 2
        /// iterations.
        /// </summary>
        private double radialDelta = 5;
        private double radialStrength = 5;
        private double collideStrength = .25;
        private Int32 iterations = 2;
        public static PieForceOptions Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PieForceOptions();
                }
                return _instance;
            }
        }

        #endregion
        /// <summary>
        /// The constructor is public, so instances other than the one Instance returns can still be
        /// created.
        /// </summary>
        public PieForceOptions()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with the type's default equality comparer; an equal value leaves the field
        /// alone, raises nothing and returns false.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public double RadialDelta
        {
            get
            {
                return radialDelta;
            }
            set
            {
                SetField(ref radialDelta, value, nameof(RadialDelta));
            }
        }

        public double CollideStrength
        {
            get
            {
                return collideStrength;
            }
            set
            {
                SetField(ref collideStrength, value, nameof(CollideStrength));
            }
        }

        public double RadialStrength
        {
            get
            {
                return radialStrength;
            }
            set
            {
                SetField(ref radialStrength, value, nameof(RadialStrength));
            }
        }

        public Int32 Iterations
        {
            get
            {
                return iterations;
            }
            set
            {
                SetField(ref iterations, value, nameof(Iterations));
            }
        }
    }
}
