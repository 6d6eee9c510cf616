/*
 * Tests run the built program as a separate `dotnet` process and check both the bytes it writes to
 * memory and the order of the calls it makes. Each run gets a fresh temporary directory holding
 * the test's input files. Two environment variables point the program at the library directory
 * under `stubs` and at a `target.bin` file in that directory, which receives the written memory.
 * `Target` reads bytes back from that file, and the call sequence is checked in standard error.
 * Error cases are checked by the text printed on standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace jalritro.Tests
{
    public class FlashTests
    {
        /// <summary>
        /// `CallerFilePath` fills in this source file's path at build time, so `stubs` is found
        /// next to `tests` whatever directory the tests run from.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(SourceDir(), "..", "stubs"));

        static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

        /// <summary>
        /// Runs the built program in a new working directory holding the given files, with the
        /// stand-in on the library path and target.bin as the chip's memory unless told otherwise.
        /// </summary>
        static (string Out, string Err, string Dir) Run(string[] args, (string Name, byte[] Bytes)[] files,
            bool driver = true, bool probe = true)
        {
            // A new directory per call keeps runs from sharing a `target.bin`; it is returned, not
            // deleted, so the caller can inspect it.
            var dir = Directory.CreateTempSubdirectory("jalritro").FullName;
            foreach (var (name, bytes) in files)
            {
                File.WriteAllBytes(Path.Combine(dir, name), bytes);
            }
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "jalritro.dll"));
            foreach (var arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            // Clearing inherited values first means passing `false` really leaves the variable
            // unset instead of picking up the runner's own environment.
            psi.Environment.Remove("LD_LIBRARY_PATH");
            psi.Environment.Remove("JLINK_STUB_TARGET");
            if (driver)
            {
                psi.Environment["LD_LIBRARY_PATH"] = Stubs;
            }
            if (probe)
            {
                psi.Environment["JLINK_STUB_TARGET"] = Path.Combine(dir, "target.bin");
            }
            using var process = Process.Start(psi)!;
            // Standard error is drained asynchronously while standard output is read, so neither
            // pipe can fill and block the child.
            var err = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Every run, error cases included, must exit with code 0; failures are told apart only
            // by their message text.
            Assert.Equal(0, process.ExitCode);
            return (output, err.Result, dir);
        }

        static byte[] Target(string dir, long offset, int length)
        {
            using var fs = File.OpenRead(Path.Combine(dir, "target.bin"));
            fs.Seek(offset, SeekOrigin.Begin);
            var buffer = new byte[length];
            // `ReadExactly` throws if the file is shorter than `offset + length`, so an unwritten
            // region fails the test.
            fs.ReadExactly(buffer);
            return buffer;
        }

        /// <summary>
        /// Byte `i` is `(i*7+3) mod 256`: 0→3, 1→10, 37→262→6. Because 7 and 256 share no factor,
        /// the first 256 bytes are all distinct, so a shifted write shows up.
        /// </summary>
        static byte[] Image(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();

        [Fact]
        public void FlashesTheImageAtTheGivenAddress()
        {
            var image = Image(300);
            var (_, err, dir) = Run(new[] { "-d", "STM32F407VG", "-f", "app.bin", "-o", "0x08004000" }, new[] { ("app.bin", image) });

            Assert.Equal(image, Target(dir, 0x08004000, image.Length));
            var steps = new[] { "JLINKARM_TIF_Select 1", "device = STM32F407VG", "JLINKARM_SetSpeed 4000", "JLINKARM_Halt",
                "JLINKARM_WriteMem 0x08004000 300", "JLINKARM_EndDownload", "JLINKARM_Reset", "JLINKARM_Go" };
            // `IndexOf` returns -1 for a missing step; matching the sorted list proves the first
            // occurrences appear in the listed order.
            var positions = steps.Select(step => err.IndexOf(step, StringComparison.Ordinal)).ToArray();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(p => p), positions);

            // An image that another program holds and no one may open for writing (the file this
            // test process runs from) is still read and flashed.
            var busy = Environment.ProcessPath!;
            var busyImage = File.ReadAllBytes(busy);
            (_, _, dir) = Run(new[] { "-f", busy }, Array.Empty<(string, byte[])>());
            Assert.Equal(busyImage, Target(dir, 0x08000000, busyImage.Length));
        }

        [Fact]
        public void DefaultsApplyAndATrailingOptionWithoutValueIsIgnored()
        {
            var image = Image(64);
            // `-d` has no value after it, and no `-f` is given, so the image must come from
            // `output.bin`.
            var (_, err, dir) = Run(new[] { "-d" }, new[] { ("output.bin", image) });

            Assert.Equal(image, Target(dir, 0x08000000, image.Length));
            Assert.Contains("device = STM32F103C8", err);
        }

        [Fact]
        public void ReportsAMissingImageProbeOrDriver()
        {
            var (output, _, dir) = Run(new[] { "-f", "missing.bin" }, Array.Empty<(string, byte[])>());
            Assert.Contains("cannot file file missing.bin", output);
            // A missing image leaves the memory file empty.
            Assert.Equal(0, new FileInfo(Path.Combine(dir, "target.bin")).Length);

            Assert.Contains("Jlink未连接！", Run(Array.Empty<string>(), Array.Empty<(string, byte[])>(), probe: false).Out);
            Assert.Contains("未找到Jlink驱动，请检查程序是否完整。", Run(Array.Empty<string>(), Array.Empty<(string, byte[])>(), driver: false).Out);
        }
    }
}
