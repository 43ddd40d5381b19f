using System.ComponentModel;

namespace C1.Chart
{
    /// <summary>
    /// Observable settings for the force layout. Every property except CollideRadius raises
    /// PropertyChanged with its own name, but only when the value actually changes.
    /// </summary>
    internal class ForceOptions : INotifyPropertyChanged
    {
        #region ** fields
        private double _manyBodyStrength = 0.0;
        private bool _bounds = false;
        private double _xForce = 0.0;
        private double _yForce = 0.0;
        private double _collideStrength = 0.5;
        private double _linkDistance = 8.0;
        private double _linkStrength = 2.0;
        private int _collideIterations = 2;
        private int _maxLabels = 100;
        #endregion

        #region ** initializing

        public ForceOptions()
        {
            // The default radius is 5. It is assigned here because this property has no backing
            // field with an initializer.
            CollideRadius = 5;
        }

        #endregion

        #region ** object model
        /// <summary>
        /// Sets or gets the strength of the many-body force that 
        /// is centered at the midpoint of its associated nodes. 
        /// If <b>manyBodyStrength</b> is negative, the force is repulsive; 
        /// if it is positive, the force is attractive.
        /// </summary>
        public double ManyBodyStrength
        {
            get { return _manyBodyStrength; }
            set
            {
                // The event is raised only on a real change. Because NaN != NaN is always true,
                // assigning NaN raises the event on every set.
                if (value != _manyBodyStrength)
                {
                    _manyBodyStrength = value;
                    // The name passed must match the property name exactly, or WPF bindings to
                    // that property will not update.
                    OnPropertyChanged("ManyBodyStrength");
                }
            }
        }

        /// <summary>
        /// Sets or gets the collision strength, defaults to 0.5. 
        /// The collision strength is relative to the collide radius, 
        /// and represents the degree of overlap allowed before collision force is applied.
        /// </summary>
        public double CollideStrength
        {
            get { return _collideStrength; }
            set
            {
                if (value != _collideStrength)
                {
                    _collideStrength = value;
                    OnPropertyChanged("CollideStrength");
                }
            }
        }

        /// <summary>
        /// Sets or gets the number of iterations used to resolve collisions. 
        /// Higher iterations are more accurate, but slower; 
        /// use only one if performance is critical.
        /// </summary>
        public int CollideIterations
        {
            get { return _collideIterations; }
            set
            {
                if (value != _collideIterations)
                {
                    _collideIterations = value;
                    OnPropertyChanged("CollideIterations");
                }
            }
        }

        /// <summary>
        /// Sets or gets the initially assigned radius for each node.
        /// </summary>
        public double CollideRadius
        {
            // This is an auto-property, so unlike the others a change here raises no
            // PropertyChanged and bindings to it will not refresh.
            get;
            set;
        }

        /// <summary>
        /// Sets or gets the distance (length) of links.
        /// </summary>
        public double LinkDistance
        {
            get { return _linkDistance; }
            set
            {
                if (value != _linkDistance)
                {
                    _linkDistance = value;
                    OnPropertyChanged("LinkDistance");
                }
            }
        }

        /// <summary>
        ///  Sets or gets the strength of links.
        /// </summary>
        public double LinkStrength
        {
            get { return _linkStrength; }
            set
            {
                if (value != _linkStrength)
                {
                    _linkStrength = value;
                    OnPropertyChanged("LinkStrength");
                }
            }
        }

        /// <summary>
        /// Sets or gets whether the position of nodes tends to stay in the layout area.
        /// </summary>
        public bool Bounds
        {
            get { return _bounds; }
            set
            {
                if (value != _bounds)
                {
                    _bounds = value;
                    OnPropertyChanged("Bounds");
                }
            }
        }

        /// <summary>
        /// Sets or gets the x force to the left (-value) or right (+value).
        /// </summary>
        public double XForce
        {
            get { return _xForce; }
            set
            {
                if (value != _xForce)
                {
                    _xForce = value;
                    OnPropertyChanged("XForce");
                }
            }
        }

        /// <summary>
        /// Sets or gets y force up (-value) or down (+value).
        /// </summary>
        public double YForce
        {
            get { return _yForce; }
            set
            {
                if (value != _yForce)
                {
                    _yForce = value;
                    OnPropertyChanged("YForce");
                }
            }
        }

        /// <summary>
        /// Sets or gets the maximum number of group labels that will be visible,
        /// larger number will lead to more cluttered chart.
        /// </summary>
        public int MaxLabels
        {
            get { return _maxLabels; }
            set
            {
                if (value != _maxLabels)
                {
                    _maxLabels = value;
                    OnPropertyChanged("MaxLabels");
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised. The handler is read once, so an unsubscribe
            // between the check and the call cannot cause a null invocation.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region ** implementing INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
