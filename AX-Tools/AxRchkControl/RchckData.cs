/*
 * Mutable state shared by Control and whoever starts a run: angle settings and MoveWaitValue as
 * inputs, display strings that Control refreshes each step, per-step arrays indexed by DataCnt,
 * and histograms filled by RDUpdate1 and RDUpdate2. All fields are public, with no locking, and
 * are written from Control's background task.
 */
using SRC = ResourceManager;

namespace AxRchkControl
{
    public class RchckData
    {
        public double StartAngleValue = 0;
        public double StopAngleValue = 0;
        public double StepAngleValue = 0;
        /// <summary>
        /// MovingChk parses this as an integer delay in milliseconds; null or non-numeric text
        /// means no delay.
        /// </summary>
        public string? MoveWaitValue;

        public string? ModelType;
        public string? StartTime;
        public string? StopTime;
        public string? NowAngle;
        public string? MoveAngle;
        public string? AlarmStr;
        public int AlarmCnt = 0;
        public int DataCnt = 0;
        public float CogMax = 0;
        public double NextMoveAngle = 0;
        public int GearInt = 0;
        public int GetResType = 0;
        public string? Diff = "0";
        public string? MaxDiff = "0";
        public string? X1 = "0";
        public string? X132 = "0";
        public string? Judge = "";
        public string? Dosu = "";

        public bool RchckResult = false;

        public int[] TwoRData = new int[8];
        public int[] Three1RData = new int[16];
        public int[] Three2RData = new int[16];
        /// <summary>
        /// 1000 entries, matching the cap Control places on DataCnt.
        /// </summary>
        public double[] Ang0 = new double[1000];
        public double[] AngNow = new double[1000];
        public int[] X1Data = new int[1000];
        public int[] X132Data = new int[1000];
        public string[] Alm = new string[1000];
        public string[] Cog = new string[1000];
        public string[] Avg = new string[2];
        public string[] Sigma = new string[2];


        public enum RES_TYPE
        {
            Res2Way = 2,
            Res3Way = 3
        }

        public RES_TYPE ResType = RES_TYPE.Res2Way;


        public enum STATUS_TYPE
        {
            Start,
            Stop,
            Err,
            Cancel
        }


        public STATUS_TYPE RchckStatus = STATUS_TYPE.Stop;
        public STATUS_TYPE MoveStartAngResult = STATUS_TYPE.Stop;
    }
}
