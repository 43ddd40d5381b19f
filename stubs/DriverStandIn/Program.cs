// スタンドイン: サーボドライバ（装置）。シリアルポート（Windows の COM ポート、Linux の擬似端末）を開き、
// CR で終わるコマンドに CR LF で終わる行で答える。答えはすべて Driver が状態から計算する。
// Stands in for the servo driver at the other end of the program's serial cable.
//
// 使い方: DriverStandIn <port> <ROM version> [options]
//   --serial S          L89 のシリアル番号
//   --param n=v         パラメータ（1000 番台のステータスも）の初期値。例 --param 1019=8
//                       （与えないパラメータはプログラムのパラメータ定義 Settings/Param/*.xml の初期値）
//   --alarm code        起動時から発生中のアラーム（S7 で解除）
//   --ram addr=hex      RAM の内容（L99 / L2）。例 --ram FFFF83B0=1E04
//   --in hex / --out hex  入力・出力信号
//   --io-interval ms    I/O モニタの周期（既定 100）
// 起動してポートを開くと標準出力に READY と書く。
// スタンドイン専用コマンド（実機には無い）: "#MUTE n"（次の n コマンドに応答しない）。"0" と答える。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace DriverStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DriverStandIn <port> <ROM version> [--serial S] [--param n=v] [--alarm code] [--ram addr=hex] [--in hex] [--out hex] [--io-interval ms]");
                return 2;
            }
            var driver = new Driver(args[1]);
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                string[] kv = value.Split('=', 2);
                switch (args[i])
                {
                    case "--serial": driver.Serial = value; break;
                    case "--param": driver.SetParam(int.Parse(kv[0], CultureInfo.InvariantCulture), kv[1]); break;
                    case "--alarm": driver.RaiseAlarm(value); break;
                    case "--ram": driver.SetRam(uint.Parse(kv[0], NumberStyles.HexNumber), Convert.FromHexString(kv[1])); break;
                    case "--in": driver.SetSignals(uint.Parse(value, NumberStyles.HexNumber), null); break;
                    case "--out": driver.SetSignals(null, uint.Parse(value, NumberStyles.HexNumber)); break;
                    case "--io-interval": driver.IoIntervalMs = int.Parse(value, CultureInfo.InvariantCulture); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            // 通信仕様はプログラム側（SerialCom）と同じ: 9600bps, 7bit, 奇数パリティ, 1 ストップ, XON/XOFF
            using var port = new SerialPort(args[0], 9600, Parity.Odd, 7, StopBits.One)
            {
                Handshake = Handshake.XOnXOff,
                Encoding = Encoding.ASCII,
                ReadTimeout = SerialPort.InfiniteTimeout,
            };
            port.Open();
            var writeLock = new object();
            void Write(IEnumerable<string> lines)
            {
                lock (writeLock)
                {
                    port.Write(string.Concat(lines.Select(l => l + "\r\n")));
                }
            }

            using var monitor = new Timer(_ =>
            {
                try
                {
                    lock (writeLock)
                    {
                        string line = driver.Tick();
                        if (line != null) Write(new[] { line });
                    }
                }
                catch (Exception)
                {
                    // ポートが閉じられた: 受信側のループが終わる
                }
            }, null, 10, 10);

            Console.WriteLine("READY");
            Console.Out.Flush();

            var command = new StringBuilder();
            while (true)
            {
                int b;
                try
                {
                    b = port.ReadByte();
                }
                catch (Exception)
                {
                    return 0;   // 相手側（ケーブル・疑似端末）が無くなった
                }
                if (b < 0) return 0;
                if (b == '\r')
                {
                    lock (writeLock)
                    {
                        // 応答とモニタ行が前後しないよう、処理と書込みをまとめて行う
                        Write(driver.Handle(command.ToString()));
                    }
                    command.Clear();
                }
                else if (b != '\n')
                {
                    command.Append((char)b);
                }
            }
        }
    }
}
