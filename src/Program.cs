/*
 * Flashes a binary file onto a target through a J-Link probe from the command line. Main parses
 * the -d, -f and -o options, opens the probe, and selects the interface, device and speed. It then
 * halts the core, writes the file bytes at the target address inside a download bracket, resets
 * and runs the target, and closes the probe. The defaults are device STM32F103C8, file output.bin
 * and address 0x08000000.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace jalritro
{
    class Program
    {
        static void Main(string[] args)
        {
            var options = ArgParser(args);

            // Jlink 基础部分初始化
            try
            {
                // A missing or unloadable JLinkARM.dll throws on this first native call, which the
                // catch turns into a message and an exit.
                JlinkAPI.JLINKARM_Open();

                if (!JlinkAPI.JLINKARM_IsOpen())
                {
                    Console.WriteLine("Jlink未连接！");
                    return;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("未找到Jlink驱动，请检查程序是否完整。");
                return;
            }

            // Jlink API配置
            JlinkAPI.JLINKARM_TIF_Select(1);// SWD mode
            JlinkAPI.JLINKARM_ExecCommand("device = " + ((options.ContainsKey("-d") )? options["-d"] :"STM32F103C8"), 0, 4000, 0);
            JlinkAPI.JLINKARM_SetSpeed(4000);

            // 程序烧录部分
            var filePath = (options.ContainsKey("-f"))? options["-f"]: "output.bin";
            
            if (File.Exists(filePath))
            {
                var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                var reader = new BinaryReader(fs);

                if (!JlinkAPI.JLINKARM_IsHalted())
                {
                    JlinkAPI.JLINKARM_Halt();
                }

                JlinkAPI.JLINKARM_BeginDownload(0);
                // Base 16 accepts an optional 0x prefix, so -o 8004000 and -o 0x8004000 both give
                // 0x08004000. Text that is not hex throws FormatException here.
                var targetAddress = (options.ContainsKey("-o"))? Convert.ToInt32(options["-o"], 16): 0x08000000;
                JlinkAPI.JLINKARM_WriteMem((uint)targetAddress, (uint)fs.Length, reader.ReadBytes((int)fs.Length));
                JlinkAPI.JLINKARM_EndDownload();

                reader.Close();
                fs.Close();
                fs.Dispose();

                JlinkAPI.JLINKARM_Reset();
                JlinkAPI.JLINKARM_Go();
            }
            else
            {
                Console.WriteLine($"cannot file file {filePath}");
            }

            JlinkAPI.JLINKARM_Close();
        }

        /// <summary>
        /// command line args parser
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static Dictionary<string, string> ArgParser(string[] args)
        {
            var dic = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                // Only a dash token followed by another token forms a pair, so "-f a.bin" yields
                // {-f: a.bin}. A trailing flag and stray values are skipped, and a repeated flag
                // makes Add throw.
                if (args[i].StartsWith("-") && i + 1 < args.Length)
                {
                    dic.Add(args[i], args[i + 1]);
                    i++;
                }
            }
            return dic;
        }
    }
}
