/*
 * Starts socat to make a linked pair of pseudo-terminals in a fresh temp directory. It then
 * launches the DriverStandIn process on one end, waits for READY, and connects a ValrivelComm to
 * the other end when asked. The steps must run in that order: the links must exist before the
 * process opens its end, and the process must be ready before the comm connects. Dispose
 * disconnects, ends the process and then socat, and removes the directory. A constructor failure
 * runs the same cleanup before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ValrivelCommLibrary;

namespace AX_Tools.Tests
{
    /// <summary>
    /// ドライバのスタンドイン（stubs/DriverStandIn）を、socat の擬似端末ペアの片側（axB）で起動し、
    /// もう片側（axA = Port）に接続済みの ValrivelComm を用意する。Dispose で両方を終わらせる。
    /// 使い方: using var driver = DriverStandInFixture.Start("Ver4.20.GS3", "--param", "1019=8");
    /// options はスタンドインの起動オプション（--param n=v, --alarm code, --ram addr=hex, --in hex, --out hex,
    /// --serial S, --io-interval ms）。
    /// 注意: Linux の擬似端末は一度閉じると SerialPort で開き直せない（奇数パリティの設定が半端に残り
    /// Open が ArgumentException になる）。接続そのものを試すテストは StartUnconnected で始めること。
    /// </summary>
    public sealed class DriverStandInFixture : IDisposable
    {
        /// <summary>
        /// Both fields stay null until their process is launched. End relies on that when cleanup
        /// runs after a partial start.
        /// </summary>
        private Process _socat;
        private Process _standIn;

        public string Dir { get; }

        /// <summary>プログラム側の端（ValrivelComm.Connection に渡すパス）</summary>
        public string Port => Path.Combine(Dir, "axA");

        /// <summary>通信ライブラリ（Start では Port に接続済み、StartUnconnected では未接続）</summary>
        public ValrivelComm Comm { get; } = new ValrivelComm();

        public static DriverStandInFixture Start(string romVersion, params string[] options)
        {
            return new DriverStandInFixture(romVersion, options, true);
        }

        public static DriverStandInFixture StartUnconnected(string romVersion, params string[] options)
        {
            return new DriverStandInFixture(romVersion, options, false);
        }

        private DriverStandInFixture(string romVersion, string[] options, bool connect)
        {
            // Each fixture gets its own directory, so the axA and axB links of tests running in
            // parallel never collide.
            Dir = Directory.CreateTempSubdirectory("axdriver").FullName;
            try
            {
                string standInEnd = Path.Combine(Dir, "axB");
                // raw,echo=0 stops the terminals from echoing or translating bytes, so commands
                // and replies pass through unchanged.
                _socat = Launch("socat", false, $"pty,raw,echo=0,link={Port}", $"pty,raw,echo=0,link={standInEnd}");
                var watch = Stopwatch.StartNew();
                // socat creates the links asynchronously. This waits up to 10 seconds in 20 ms
                // steps, and fails at once if socat exits.
                while (!(File.Exists(Port) && File.Exists(standInEnd)))
                {
                    if (watch.ElapsedMilliseconds > 10000 || _socat.HasExited)
                    {
                        throw new InvalidOperationException("socat did not make the pseudo-terminal pair");
                    }
                    Thread.Sleep(20);
                }

                var args = new List<string> { Path.Combine(AppContext.BaseDirectory, "DriverStandIn.dll"), standInEnd, romVersion };
                args.AddRange(options);
                // When DOTNET_HOST_PATH is set, it names the dotnet host that is running the
                // tests; otherwise dotnet is looked up on the PATH.
                _standIn = Launch(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", true, args.ToArray());
                // The first output line must be READY. Any other line, or no line within 60
                // seconds, fails the start.
                var ready = _standIn.StandardOutput.ReadLineAsync();
                if (!ready.Wait(TimeSpan.FromSeconds(60)) || ready.Result != "READY")
                {
                    throw new InvalidOperationException("the driver stand-in did not start");
                }

                if (connect && Comm.Connection(Port) != CONNECT_RESULT.SUCCESS)
                {
                    throw new InvalidOperationException("cannot open " + Port);
                }
            }
            catch
            {
                // A constructor that throws leaves no object for the caller's using statement to
                // dispose. Whatever was already started is therefore ended here.
                Dispose();
                throw;
            }
        }

        /// <summary>次の count 個のコマンドに応答させない（TIMEOUT_ERR を起こす）</summary>
        public void MuteNext(int count = 1) => Comm.commandSendForSingle("#MUTE " + count);

        private static Process Launch(string file, bool readOutput, params string[] args)
        {
            // UseShellExecute must be false for output redirection. ArgumentList passes each
            // argument separately, without shell quoting.
            var info = new ProcessStartInfo(file) { UseShellExecute = false, RedirectStandardOutput = readOutput };
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            return Process.Start(info);
        }

        private static void End(Process process)
        {
            if (process == null)
            {
                return;
            }
            try
            {
                // The InvalidOperationException catch covers a process that ends between the
                // HasExited check and Kill.
                if (!process.HasExited)
                {
                    // Kill(true) also ends the process's child processes, and the wait is capped
                    // at 5 seconds.
                    process.Kill(true);
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }

        public void Dispose()
        {
            // Discconnect comes first, so the comm closes its port before socat, which holds the
            // pseudo-terminal pair, is ended.
            Comm.Discconnect();
            End(_standIn);
            End(_socat);
            // Nulling both fields makes a second Dispose skip the processes.
            _standIn = _socat = null;
            try
            {
                // A failed directory delete is ignored, so cleanup never fails a test.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
