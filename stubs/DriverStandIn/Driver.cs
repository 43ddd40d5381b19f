// スタンドイン: サーボドライバ本体（RS-232C でつながる装置）。
// Stands in for the servo driver that ValrivelCommLibrary.SerialCom talks to. It keeps the
// driver's state (parameters in RAM and in non-volatile memory, NC programs, mode, alarms,
// position, I/O signals, RAM bytes, the last move) and computes every reply from that state.
// The ROM version it is started with (L88) makes it pose as one driver family.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DriverStandIn
{
    public sealed class Driver
    {
        const int Samples = 1000;          // 波形の点数
        const double SampleSec = 0.001;    // 波形のサンプリング周期 [s]
        const double LagSec = 0.005;       // 実速度の追従遅れ（一次遅れ時定数）[s]
        const int InternalScale = 16;      // 内部値（L15/L20）は 1/16 パルス単位
        const int MaxAxdSamples = 200;
        const int MaxWaveLine = 960;       // 1 行の波形（L80 41～47）の長さ: 9600bps（1 文字 10bit）で 1 秒、プログラムの待ち 3 秒の内
        const int MonitorTimePrm = 1011;   // モニタ時間: 1000 番台で唯一プログラムが書く（AI ゲインが L7M で）
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        // アラーム発生中に "!" を付ける応答: プログラムがそれを受け付ける書込み（CopyProcessing）だけ
        static readonly string[] AlarmMarked = { "L7", "L11", "L17" };
        static readonly Dictionary<string, Dictionary<int, string>> Factory = new Dictionary<string, Dictionary<int, string>>();

        readonly object _lock = new object();
        readonly Dictionary<int, string> _memoryPrm = new Dictionary<int, string>();   // L7 で書く不揮発側
        readonly Dictionary<int, string> _ramPrm = new Dictionary<int, string>();      // L7M で書く RAM 側
        readonly Dictionary<int, string> _status = new Dictionary<int, string>();      // 1000 番台（読出し専用）
        readonly SortedDictionary<int, string> _programs = new SortedDictionary<int, string>();
        readonly List<string> _alarms = new List<string>();
        readonly List<string> _history = new List<string>();
        readonly Dictionary<uint, byte> _ram = new Dictionary<uint, byte>();
        readonly Queue<string> _axdSamples = new Queue<string>();
        readonly DateTime _powerOn = DateTime.UtcNow;

        string _mode = "M1", _modeBeforeServoOff = "M1";
        int _programNo, _nextBlock, _mute, _resolution = 540672;
        bool _brake, _monitor, _incremental, _timeUnit = true;
        double _feed = 1;
        long _pos, _g92;                    // 生位置とユーザ座標原点 [pulse]
        int _jogDir;
        long _jogFrom;
        DateTime _jogStart, _lastIo;
        Move _last;
        uint _in, _out;

        public Driver(string romVersion)
        {
            RomVersion = romVersion;
            _status[1006] = "AX4009";   // モデル
            _status[1019] = "1";        // ドライバー版数
        }

        public string RomVersion { get; }
        public string Serial { get; set; } = "0000001";
        public int IoIntervalMs { get; set; } = 100;
        bool IsAxd => RomVersion.Contains("AXD");
        bool Servo => _mode != "M5";

        // ---- 起動オプション・スタンドイン専用コマンドから状態を設定 ----
        public void SetParam(int no, string value)
        {
            lock (_lock)
            {
                if (no == 1014) _resolution = Int(value, out int r) && r > 0 ? r : _resolution;
                else if (no >= 1000) _status[no] = value;
                else _memoryPrm[no] = _ramPrm[no] = value;
            }
        }

        public void RaiseAlarm(string code)
        {
            lock (_lock)
            {
                if (code.Length == 0) return;
                if (!_alarms.Contains(code)) _alarms.Add(code);
                _history.Add(code);
                _jogDir = 0;
            }
        }

        public void SetRam(uint address, byte[] bytes)
        {
            lock (_lock)
            {
                for (int i = 0; i < bytes.Length; i++) _ram[address + (uint)i] = bytes[i];
            }
        }

        public void SetSignals(uint? inputs, uint? outputs)
        {
            lock (_lock)
            {
                _in = inputs ?? _in;
                _out = outputs ?? _out;
            }
        }

        /// <summary>1 コマンド（CR を除いた 1 行）に答える。返す行が無ければ応答しない。</summary>
        public IReadOnlyList<string> Handle(string command)
        {
            lock (_lock)
            {
                command = command.Trim();
                if (_mute > 0 && !command.StartsWith("#"))
                {
                    _mute--;
                    return Array.Empty<string>();
                }
                int sp = command.IndexOf(' ');
                string head = sp < 0 ? command : command.Substring(0, sp);
                string arg = sp < 0 ? "" : command.Substring(sp + 1).Trim();
                var lines = Dispatch(head, arg);

                // アラーム発生中は、書込み（L7, L11, L17）の応答の頭に "!" が付く
                if (_alarms.Count > 0 && AlarmMarked.Contains(head))
                {
                    lines = lines.Select(l => "!" + l).ToArray();
                }
                return lines;
            }
        }

        /// <summary>I/O モニタ中の周期処理。標準機はストリームする 1 行を返し、AXD は L80 40 用に溜める。</summary>
        public string Tick()
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                if (!_monitor || (now - _lastIo).TotalMilliseconds < IoIntervalMs) return null;
                _lastIo = now;
                if (!IsAxd) return MonitorLine();
                _axdSamples.Enqueue(AxdSample());
                while (_axdSamples.Count > MaxAxdSamples) _axdSamples.Dequeue();
                return null;
            }
        }

        string[] Dispatch(string head, string arg)
        {
            switch (head)
            {
                case "L1": return One(_alarms.Count == 0 ? "NO ALARM" : string.Concat(_alarms.Select(a => "ALM" + a[0] + " ").Distinct()));
                case "L2": return One(Word(arg));
                case "L3": return One(Wrap(Pos).ToString(Inv));
                case "L4": return One(Deg(Wrap(Pos)));
                case "L5": return One(Wrap(Pos - _g92).ToString(Inv));
                case "L6": return One(Deg(Wrap(Pos - _g92)));
                case "L7": case "L70": return One(WriteParam(arg, true));
                case "L7M": case "L70M": return One(WriteParam(arg, false));
                case "L9": return One(ReadParam(arg, false));
                case "L9M": return One(ReadParam(arg, true));
                case "L10": return One(_programNo.ToString(Inv));
                case "L11": return One(StoreProgram(arg));
                case "L12": return One(Int(arg, out int n12) && _programs.TryGetValue(n12, out var text) ? text : "*");
                // L13: 項目名に続けて登録済みの番号（呼出し側は先頭を除き、5 文字以下を空とみなす）
                case "L13": return One("PROG" + string.Concat(_programs.Keys.Select(k => " " + k)));
                case "L15": return Lines(Wave(false), InternalScale);
                case "L16": return One(SelectProgram(arg));
                // L17: 無い番号の削除も受け付ける（CopyProcessing は未登録番号も削除して成功を期待する）
                case "L17": return One(Int(arg, out int n17) ? Set(() => _programs.Remove(n17)) : "*");
                case "L18": return One(Renumber(arg));
                case "L19": return One(Blocks(_programNo) is { } b && b.Length > 0 ? b[_nextBlock % b.Length] : "*");
                case "L20": return Lines(Wave(true), InternalScale);
                case "L21": return One(_mode);
                case "L22": return One(_alarms.Count == 0 ? "NO ALARM" : string.Concat(_alarms.Select(a => a + " ")));
                // L23: トリガ位置 [pulse] と記録点数の 2 行
                case "L23": return new[] { Wrap(Pos).ToString(Inv), Samples.ToString(Inv) };
                case "L25": return One(SwitchResolution(arg));
                case "L80": return Monitor(arg);
                case "L81": return One(MonitorLine());
                case "L88": return One(RomVersion);
                case "L89": return One(Serial);
                case "L91": return One(string.Concat(_history.Select(a => a + " ")));
                case "L99": return Dump(arg);
                case "M1": case "M2": case "M3": case "M4": case "M5": case "M6": case "M7": case "M10":
                    return One(arg.Length == 0 ? SetMode(head) : "*");
                case "S1": return One(Start());
                case "S2": case "S20": return One(Set(StopJog));
                case "S3": return One(arg.Length > 0 && RunBlocks(arg.Split(';')) ? "0" : "*");
                case "S4": return One(Servo ? Set(() => Travel(-Wrap(Pos))) : "*");
                case "S5": case "S6": return One(StartJog(head == "S5" ? 1 : -1));
                case "S7": _alarms.Clear(); return One("0");
                case "S8": case "S10": return One("0");
                // スタンドイン専用（実機には無い）: 次の n コマンドに応答しない
                case "#MUTE": _mute = Int(arg, out int m) ? m : 1; return One("0");
                default: return One("*");
            }
        }

        static string[] One(string line) => new[] { line };
        static string[] Lines(int[] wave, int scale) => wave.Select(v => (v * scale).ToString(Inv)).ToArray();
        static string Set(Action action) { action(); return "0"; }
        static bool Int(string s, out int v) => int.TryParse(s, NumberStyles.Integer, Inv, out v);
        static bool Hex(string s, out uint v) => uint.TryParse(s, NumberStyles.HexNumber, Inv, out v);
        long Wrap(long p) => ((p % _resolution) + _resolution) % _resolution;
        string Deg(long p) => (p * 360.0 / _resolution).ToString("0.000", Inv);

        // ---- パラメータ ----
        string WriteParam(string arg, bool toMemory)
        {
            var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length != 2 || !Int(a[0], out int no) || no < 1 || (no > 999 && no != MonitorTimePrm)
                || !double.TryParse(a[1], NumberStyles.Float, Inv, out _))
            {
                return "*";
            }
            if (no == MonitorTimePrm)
            {
                _status[no] = a[1];
                return "0";
            }
            _ramPrm[no] = a[1];
            if (toMemory) _memoryPrm[no] = a[1];
            return "0";
        }

        string ReadParam(string arg, bool ram)
        {
            if (!Int(arg, out int no) || no < 1) return "*";
            if (no >= 1000) return Status(no) ?? "*";
            return (ram ? _ramPrm : _memoryPrm).TryGetValue(no, out var v) ? v : FactoryValue(no);
        }

        // 工場出荷値: プログラムのパラメータ定義（AX-Tools/Settings/Param/*.xml、ビルドが出力の Param/ に写す）の初期値。
        // ファイルは TypeFile.xml の種別ごとの割当て（TS/TH/MU: T、XS、AXD は分解能で AXD/AXD_E、ほかは S）
        string FactoryValue(int no)
        {
            string file = IsAxd ? (_resolution == 2097152 ? "Param_AXD_E" : "Param_AXD")
                : RomVersion.Contains("MU") || RomVersion.Contains("GS3") ? "Param_T"
                : RomVersion.Contains("X") ? "Param_XS" : "Param_S";
            if (!Factory.TryGetValue(file, out var values))
            {
                values = Factory[file] = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Param", file + ".xml")).Root.Elements("parameter")
                    .ToDictionary(p => (int)p.Attribute("parameter_no"), p => (string)(p.Attribute("init_value_int") ?? p.Attribute("init_value_double")));
            }
            return values.TryGetValue(no, out var v) ? v : "0";
        }

        string Status(int no)
        {
            if (_status.TryGetValue(no, out var preset)) return preset;                // --param で与えた値はそのまま答える
            switch (no)
            {
                case 1014: return _resolution.ToString(Inv);                           // 分解能
                case 1015: return "00";                                                 // ゲイン切換スイッチ G1・G2（各 1 桁、どちらも 0）
                case 1022: return (Servo ? 1 : 0).ToString("X4");                       // サーボ状態
                case 1024: return "00" + ((_brake ? 1 : 0) | (Servo ? 2 : 0)).ToString("X2") + new string('0', 14); // AXD ポート
                case 1025: return $"{_in:X8} 00000000";                                 // AXD 入力
                case 1026: return $"{_out:X8} 00000000";                                // AXD 出力
            }
            return no < 1100 ? "0" : null;
        }

        string SwitchResolution(string arg)
        {
            if (arg != "540672" && arg != "2097152") return "*";
            _resolution = int.Parse(arg, Inv);
            return "0";
        }

        // ---- NC プログラム ----
        string StoreProgram(string text)
        {
            var m = Regex.Match(text, @"^O(\d+);");
            if (!m.Success || !Int(m.Groups[1].Value, out int no) || _programs.ContainsKey(no)) return "*";
            _programs[no] = text;
            return "0";
        }

        string Renumber(string arg)
        {
            var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length != 2 || !Int(a[0], out int from) || !Int(a[1], out int to)
                || !_programs.TryGetValue(from, out var text) || _programs.ContainsKey(to))
            {
                return "*";
            }
            _programs.Remove(from);
            _programs[to] = "O" + to + text.Substring(text.IndexOf(';'));
            if (_programNo == from) _programNo = to;
            return "0";
        }

        string SelectProgram(string arg)
        {
            if (!Int(arg, out int no) || !_programs.ContainsKey(no)) return "*";
            _programNo = no;
            _nextBlock = 0;
            return "0";
        }

        string[] Blocks(int no) =>
            _programs.TryGetValue(no, out var text) ? text.Split(';').Skip(1).Where(b => b.Length > 0).ToArray() : null;

        string Start()
        {
            var blocks = Blocks(_programNo);
            if (blocks == null || blocks.Length == 0 || !Servo) return "*";
            do
            {
                string block = blocks[_nextBlock % blocks.Length];
                _nextBlock = (_nextBlock + 1) % blocks.Length;
                if (!RunBlocks(new[] { block })) return "*";
                if (Regex.IsMatch(block, @"M0*30(?!\d)")) _nextBlock = 0;
            } while (_mode != "M2" && _nextBlock != 0);
            return "0";
        }

        // G90/G91 絶対・相対、G10/G11 速度[min-1]・時間[s]指定、G92 座標系設定、A 角度、F 速度/時間、M68/M69 ブレーキ
        bool RunBlocks(IEnumerable<string> blocks)
        {
            foreach (var block in blocks.Where(b => b.Trim().Length > 0))
            {
                double? angle = null;
                bool setCoordinate = false;
                foreach (Match w in Regex.Matches(block.ToUpperInvariant(), @"([A-Z])\s*([-+]?[0-9]*\.?[0-9]*)"))
                {
                    double.TryParse(w.Groups[2].Value, NumberStyles.Float, Inv, out double value);
                    switch (w.Groups[1].Value)
                    {
                        case "G":
                            if (value == 90) _incremental = false;
                            else if (Math.Floor(value) == 91) _incremental = true;
                            else if (value == 10) _timeUnit = false;
                            else if (value == 11) _timeUnit = true;
                            else if (Math.Floor(value) == 92) setCoordinate = true;
                            break;
                        case "A": angle = value; break;
                        case "F": _feed = value; break;
                        case "M":
                            if (value == 68) _brake = true;
                            else if (value == 69) _brake = false;
                            break;
                        case "N": case "P": case "O": break;
                        default: return false;
                    }
                }
                if (angle == null) continue;
                long pulses = (long)Math.Round(angle.Value * _resolution / 360.0);
                if (setCoordinate) _g92 = Pos - pulses;
                else if (!Servo) return false;
                else Travel(_incremental ? pulses : pulses - (Pos - _g92));
            }
            return true;
        }

        // ---- 位置・移動 ----
        long Pos => _jogDir == 0 ? _pos
            : _jogFrom + _jogDir * (long)(JogSpeed * _resolution / 60.0 * (DateTime.UtcNow - _jogStart).TotalSeconds);

        // JOG 速度 [min-1] はパラメータ 14（速度）。0 なら 10
        double JogSpeed => double.TryParse(ReadParam("14", true), NumberStyles.Float, Inv, out double v) && v > 0 ? v : 10;

        string StartJog(int dir)
        {
            if (!Servo || _brake) return "*";
            _jogFrom = Pos;
            _jogStart = DateTime.UtcNow;
            _jogDir = dir;
            return "0";
        }

        void StopJog()
        {
            _pos = Pos;
            _jogDir = 0;
        }

        void Travel(long distance)
        {
            StopJog();
            double rpm = _feed > 0 ? _feed : 1;
            double time = _timeUnit ? _feed : Math.Abs(distance) / (rpm * _resolution / 60.0);
            time = Math.Max(time, SampleSec);
            double acc = double.TryParse(ReadParam("15", true), NumberStyles.Float, Inv, out double a) && a > 0 ? Math.Min(a, time / 2) : time / 2;
            _last = new Move(distance, time, acc);
            _pos += distance;
        }

        string SetMode(string mode)
        {
            StopJog();
            if (mode == "M10") mode = _modeBeforeServoOff;       // サーボオン（サーボオフ前のモードへ）
            else if (mode == "M5" && _mode != "M5") _modeBeforeServoOff = _mode;
            _mode = mode;
            return "0";
        }

        // ---- 波形: 最後の移動の指令速度・実速度 [pulse/sample] ----
        int[] Wave(bool command)
        {
            var wave = new int[Samples];
            if (_last == null) return wave;
            double actual = 0;
            long prevCmd = 0, prevAct = 0;
            for (int i = 0; i < Samples; i++)
            {
                double p = _last.At((i + 1) * SampleSec);
                actual += (p - actual) * SampleSec / (LagSec + SampleSec);
                long cmd = (long)Math.Round(p), act = (long)Math.Round(actual);
                wave[i] = (int)(command ? cmd - prevCmd : act - prevAct);
                prevCmd = cmd;
                prevAct = act;
            }
            return wave;
        }

        // 物理単位 [min-1]（分解能から計算）を「個数 値 値 …」の 1 行で。1 行は MaxWaveLine 文字までなので、収まる点まで
        string Physical(bool command)
        {
            var values = new List<string>();
            int length = 6;     // 個数（4 桁まで）と CR LF
            foreach (int v in Wave(command))
            {
                string value = " " + Math.Round(v * 60.0 / (_resolution * SampleSec)).ToString(Inv);
                if ((length += value.Length) > MaxWaveLine) break;
                values.Add(value);
            }
            return values.Count + string.Concat(values);
        }

        // ---- I/O モニタ ----
        string[] Monitor(string arg)
        {
            switch (arg)
            {
                case "0": _monitor = false; _axdSamples.Clear(); return One("0");
                case "2": _monitor = true; _lastIo = DateTime.MinValue; return One("0");
                case "40":
                    if (!IsAxd) return One("*");
                    var samples = _axdSamples.ToArray();
                    _axdSamples.Clear();
                    return One(samples.Length + string.Concat(samples.Select(s => " " + s)));
                case "41": case "42": case "43": case "44": case "45": case "46": return One(Physical(false));
                case "47": return One(Physical(true));
                case "66": return Lines(Wave(true), 1);
                case "67": return Lines(Wave(false), 1);
                default: return One("*");
            }
        }

        uint Millis => (uint)(DateTime.UtcNow - _powerOn).TotalMilliseconds;

        // 標準機: "時刻 入力 出力 パルス"（出力 bit16-17 は bit29-30 に載る）
        string MonitorLine() =>
            $"{Millis} {_in & 0x3FFF:X8} {(_out & 0xFFFF) | ((_out >> 16 & 3) << 29):X8} {Wrap(Pos)}";

        // AXD: "時刻,入力,出力,パルス"（入力 bit14-16 は bit29-31、出力 bit18 は bit31 に載る）
        string AxdSample() =>
            $"{Millis},{(_in & 0x3FFF) | ((_in >> 14 & 7) << 29):X8},{(_out & 0x3FFFF) | ((_out >> 18 & 1) << 31):X8},{Wrap(Pos)}";

        // ---- L2 ワード読出し / L99 RAM ダンプ ----
        string Word(string arg)
        {
            switch (arg)
            {
                case "5FFFFC0": return ((_brake ? 0x8000 : 0) | (int)((_out >> 16 & 3) << 13)).ToString("X4"); // ブレーキ・出力 16-17
                case "E200": return (_brake ? 0x8000 : 0).ToString("X4");                                       // ブレーキ（旧機種）
                case "E080008": return (_in & 0x3FFF).ToString("X4");                                             // 入力信号
                case "E080004": return (_out & 0xFFFF).ToString("X4");                                            // 出力信号
            }
            return Hex(arg, out uint address) ? ((RamByte(address) << 8) | RamByte(address + 1)).ToString("X4") : "*";
        }

        int RamByte(uint address) => _ram.TryGetValue(address, out byte b) ? b : 0;

        string[] Dump(string arg)
        {
            var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length != 2 || !Hex(a[0], out uint from) || !Hex(a[1], out uint to) || to < from || to - from > 15)
            {
                return One("*");
            }
            var bytes = Enumerable.Range(0, (int)(to - from) + 1).Select(i => RamByte(from + (uint)i).ToString("X2"));
            return new[] { "ADDRESS  : DATA", "---------+-----", $"{from:X8} : {string.Join(" ", bytes)}" };
        }

        /// <summary>台形速度の移動（距離 [pulse]、時間 [s]、加減速時間 [s]）</summary>
        sealed class Move
        {
            readonly double _distance, _time, _acc, _speed;

            public Move(long distance, double time, double acc)
            {
                _distance = distance;
                _time = time;
                _acc = acc;
                _speed = distance / (time - acc);
            }

            public double At(double t)
            {
                if (t >= _time) return _distance;
                if (t < _acc) return 0.5 * _speed / _acc * t * t;
                if (t <= _time - _acc) return 0.5 * _speed * _acc + _speed * (t - _acc);
                double rest = _time - t;
                return _distance - 0.5 * _speed / _acc * rest * rest;
            }
        }
    }
}
