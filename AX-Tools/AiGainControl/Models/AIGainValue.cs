/*
 * Holds the move wizard settings and derives the monitoring values from the move time. Setting
 * MoveTime also sets MonitorTime, which in turn sets MonitorCycle, so both derived values change
 * only through MoveTime.
 */
namespace AiGainControl.Models
{
    public class AIGainValue
    {
        /// <summary>
        ///  移動時間
        /// </summary>

        private double _moveTime;
        /// <summary>
        ///  監視時間
        /// </summary>
        private double _monitorTime;
        /// <summary>
        ///  監視周期
        /// </summary>
        private double _monitorCycle;

        public double MoveTime 
        { 
            get
            {
                return _moveTime;
            }
            // For example, a move time of 1.0 gives a monitor time of Math.Ceiling(1.5) = 2 and a
            // monitor cycle of 2 / 1000 = 0.002.
            set
            {
                _moveTime = value;
                MonitorTime = value;
            }
        }
        
        public double MoveAngle { get; set; }
        
        public int PrgNo { get; set; }
        
        public bool IsSpecifyArea { get; set; }
        
        public int GraphNo { get; set; }

        public double MonitorTime 
        { 
            get
            {
                return _monitorTime;
            }
            private set
            {
                _monitorTime = MathClass.GetMonitorTime(value);
                MonitorCycle = _monitorTime;
            }
        }

        public double MonitorCycle
        { 
            get
            {
                return _monitorCycle;
            }
            private set
            {
                _monitorCycle = (value / 1000);
            }
        }

        public long Resolution { get; set; }
    }
}
