using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AiGainControl;
using AiGainControl.Models;
using ResourceManager.XML;
using ValrivelCommLibrary;
using Xunit;
using RM = ResourceManager.ResourceManager;

namespace AX_Tools.Tests
{
    // AIゲイン（AiGainControl）: 探索が使うモデル（AIGainExecData, ScoreTableCellData, ConditionScore, MathClass, SpecifiedParam）
    // と、波形の採点（AIGain.CalcAIGainScore）。AIGain は WPF の画面とスコープを持つので、未初期化で採点の欄だけ持たせる
    public class AiGainTests
    {
        public AiGainTests()
        {
            // Fixes the culture so that decimal strings such as "1.0" and "0.3" use a dot whatever
            // the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static AIGainExecData ExecData(string driverType, string modelName = "")
        {
            var data = new AIGainExecData { DriverType = driverType, ModelName = modelName };
            data.CreateParamData();
            data.InitScoreData();
            return data;
        }

        [Fact]
        public void ExecData_Prm67AndPrm72StepsPerDriverFamily()
        {
            Assert.Equal("0", new AIGainExecData().GetNextParam67("100000"));   // 表を作る前は探索しない

            var ts = ExecData(RM.TS_TYPE);
            Assert.Equal(("100000", "1.0"), (ts.Prm67, ts.Prm72));
            // Prm67 は上限から 1 段ずつ下げ、最小の次は無し
            Assert.Equal(new[] { "50000", "10000", "5000", "1000", "0" },
                new[] { "100000", "50000", "10000", "5000", "1000" }.Select(ts.GetNextParam67));
            // Prm72 は 1.0 → 0.5 → 2.0 → 0.3 → 3.0 と仕様値の近くから外へ
            var walk = new List<string>();
            // Follows GetNextParam72 from the specified value until it returns "0", the end of the
            // sequence, so the start value "1.0" itself is not in the list.
            for (var p = ts.GetNextParam72(ts.Prm72); p != "0"; p = ts.GetNextParam72(p)) walk.Add(p);
            Assert.Equal(new[] { "0.5", "2.0", "0.3", "3.0" }, walk);

            var xs = ExecData(RM.XS_TYPE);
            Assert.Equal(("770000", "400000"), (xs.Prm67, xs.GetNextParam67(xs.Prm67)));
            // TH の小容量機は Prm72 の仕様値 0.3 で、TH 用の並び
            var th = ExecData(RM.TH_TYPE, "AX4150T");
            Assert.Equal(("0.3", "0.2"), (th.Prm72, th.GetNextParam72(th.Prm72)));
        }

        [Fact]
        public void ExecData_LowerLeftMoveAndItsRefusalAtTheEdge()
        {
            var data = ExecData(RM.TS_TYPE);
            int g1 = 0, g2 = 0;
            // Moving lower-left by 2 from (3,5) adds 2 to G1 and takes 2 from G2, giving (5,3),
            // which GetSearchDestG1G2 hands back through its ref arguments.
            data.SetSearchG1G2(3, 5);
            Assert.True(data.SetMoveLowerLeftSearchDestG1G2(2));
            Assert.True(data.GetSearchDestG1G2(ref g1, ref g2));
            Assert.Equal((5, 3), (g1, g2));

            // 表の外（G2 < 0）と (0,0) へは動かず、移動先は無効値になる
            data.SetSearchG1G2(14, 1);
            // From (14,1) the same move would give G2 = -1; the refusal also clears the
            // destination, so the getter returns false and both fields read -1.
            Assert.False(data.SetMoveLowerLeftSearchDestG1G2(2));
            Assert.False(data.GetSearchDestG1G2(ref g1, ref g2));
            Assert.Equal((-1, -1), (data.SearchDestG1, data.SearchDestG2));
            data.SetSearchG1G2(0, 1);
            // From (0,1) a left move by 1 would land on (0,0), which is refused.
            Assert.False(data.SetMoveLeftSearchDestG2(1));
        }

        // 評価開始（指令の終わり）を 100 点目、位置決め 1 秒（モニタ時間 2 → 2ms 周期、評価 250 点）、分解能 540672
        private static int Score(string alarmCode, params (int at, int speed)[] excursion)
        {
            // Each cell has 1000 points: order and speed are 10 for the first 100 and 0 after, and
            // each excursion adds its offset at one index, so (160, -40) makes point 160 read -40.
            var cell = new ScoreTableCellData { AlarmCode = alarmCode };
            cell.ScopeData.OrderValueInt = new int[1000];
            cell.ScopeData.SpeedValueInt = new int[1000];
            for (int i = 0; i < 100; i++)
            {
                cell.ScopeData.OrderValueInt[i] = 10;
                cell.ScopeData.SpeedValueInt[i] = 10;
            }
            foreach (var (at, speed) in excursion) cell.ScopeData.SpeedValueInt[at] += speed;

            // 設定ダイアログの初期値: 安定性 30″×0.1, 5″×0.02、条件 30″ 3 回 -10, 100″ 3 回 -100, 1″ 100 回 -10
            var settings = new XmlAIGainSettings
            {
                Stab1Amplitude = 30, Stab1Weight = 0.1, Stab2Amplitude = 5, Stab2Weight = 0.02,
                Condition1Amplitude = 30, Condition1Times = 3, Condition1Minus = 10,
                Condition2Amplitude = 100, Condition2Times = 3, Condition2Minus = 100,
                Condition3Amplitude = 1, Condition3Times = 100, Condition3Minus = 10,
            };
            // GetUninitializedObject skips AIGain's constructor, so no window or scope is built;
            // only the three private fields set below are filled, and the result is read back from
            // cell.Score.
            var aiGain = (AIGain)RuntimeHelpers.GetUninitializedObject(typeof(AIGain));
            void Set(string name, object value) =>
                typeof(AIGain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(aiGain, value);
            Set("_scoreData", cell);
            Set("_settingValues", settings);
            Set("_aiGainValues", new AIGainValue { MoveTime = 1, Resolution = 540672 });
            typeof(AIGain).GetMethod("CalcAIGainScore", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aiGain, null);
            return cell.Score;
        }

        [Fact]
        public void Score_SettledAlarmAndRinging()
        {
            // With no excursion the waveform is settled and the score is the full 100; the alarm
            // "A5" gives -1 for the same waveform.
            Assert.Equal(100, Score("NO ALARM"));
            Assert.Equal(-1, Score("A5"));
            // ±20 パルスの揺れ（30″ = 13 パルスを 3 回越える）: 条件 1 の -10、
            // 最後に 13 / 2 パルスを越えた 179 点目までの安定時間 79 点 × 2ms × 0.1 = 16 と × 0.02 = 3
            Assert.Equal(71, Score("NO ALARM", (150, 20), (160, -40), (170, 40), (180, -20)));
        }

        [Fact]
        public void MathClass_Rounding()
        {
            Assert.Equal(1.2346, MathClass.GetRoundPoint(1.23456, 4));
            // GetRoundDecimal rounds halves away from zero, so 2.5 and -2.5 go to 3 and -3, and
            // -0.4 gives 0.
            Assert.Equal((3L, -3L, 0L), (MathClass.GetRoundDecimal(2.5), MathClass.GetRoundDecimal(-2.5), MathClass.GetRoundDecimal(-0.4)));
            // 30 arcseconds is 30/1,296,000 of a turn, so at 540672 pulses per turn it is about
            // 12.52 pulses, which becomes 13.
            Assert.Equal(13L, MathClass.ConvertCondAngleSecToPulse(30, 540672));   // 12.52 パルス
            Assert.Equal((2, 4), (MathClass.GetMonitorTime(1.0), MathClass.GetWaitTime(1.6)));
        }

        [Theory]
        [InlineData("TS type", "", "100000", "1.0")]
        [InlineData("XS type", "", "770000", "1.0")]
        [InlineData("TH type", "AX4300T", "100000", "0.3")]
        [InlineData("TH type", "AX4009T", "100000", "1.0")]
        [InlineData("S type", "", "0", "0.0")]
        public void SpecifiedParam_LimitsPerDriverType(string driverType, string model, string prm67, string prm72)
        {
            // For TH the model decides the Prm72 value (AX4300T 0.3, AX4009T 1.0); "S type" gives
            // "0" and "0.0".
            Assert.Equal((prm67, prm72),
                (SpecifiedParam.GetIGainLimitValue(driverType), SpecifiedParam.GetIGainMagSpecifiedValue(driverType, model)));
        }

        [Fact]
        public void RestoreParam_CancelRestoresAllAndReflectKeepsTheGains()
        {
            using var driver = DriverStandInFixture.Start("Ver4.20.GS3", "--param", "1=3", "--param", "19=500", "--param", "81=2.5");
            // The ResourceManager is built without its constructor and given only the
            // communication object, through which RestoreParamManager reaches the driver.
            var resource = (RM)RuntimeHelpers.GetUninitializedObject(typeof(RM));
            typeof(RM).GetField("_valrivelComm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(resource, driver.Comm);
            var restore = new RestoreParamManager(resource);
            Assert.True(restore.BackUpParam());

            // 探索が書き換えた値（L7M）を、反映（通常終了）は 1,16,17,19,89 だけ戻し、取消はゲインも戻す
            foreach (var no in restore.ParamNo) driver.Comm.L7_ParamDataIn(no, "7", true);
            string Read(int no) => driver.Comm.L9_ParamDataOut(no, true).Value;
            Assert.True(restore.RestoreParamNormalEnd());
            Assert.Equal(("3", "500", "7"), (Read(1), Read(19), Read(81)));
            // The full restore returns 81 to 2.5 and 67, which had been written "7", to "0", its
            // value at backup time.
            Assert.True(restore.RestoreParam());
            Assert.Equal(("2.5", "0"), (Read(81), Read(67)));
        }
    }
}
