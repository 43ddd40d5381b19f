using System;
using System.Windows;

namespace C1.WPF.Chart.Interaction
{
    /// <summary>
    /// Provides data for the mouse move event.
    /// </summary>
    public class PositionChangedArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor and exposed through a getter alone, so every handler
        /// receiving these args reads the same point.
        /// </summary>
        Point _pt;

        /// <summary>
        /// Initializes a new instance of the <see cref="PositionChangedArgs"/> with a specified point.
        /// </summary>
        /// <param name="pt">A <see cref="Point"/> that specifies the item to be tracked along an axis.</param>
        public PositionChangedArgs(Point pt)
        {
            _pt = pt;
        }

        /// <summary>
        /// Gets the <see cref="Point"/> of the mouse position.
        /// </summary>
        public Point Position
        {
            get
            {
                return _pt;
            }
        }
    }
}
