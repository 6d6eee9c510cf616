/*
 * Exposes functions of the native JLinkARM.dll to C# as stateless static P/Invoke declarations, so
 * any session state lives inside the native library. Program.Main calls them in this order: open,
 * select interface, set device and speed, transfer, reset, run, close. Every entry except the
 * first two names the Cdecl convention. A missing DLL shows up only on the first call, as an
 * exception.
 */
using System;
using System.Runtime.InteropServices;

namespace jalritro
{
    public static class JlinkAPI
    {
        #region JLinkOperateAPI
        //OpenJlink
        [DllImport("JLinkARM.dll")]
        public static extern int JLINKARM_Open();
        /// <summary>
        /// Neither this entry nor JLINKARM_Open names a CallingConvention, so both use the platform
        /// default. The bool result marshals as a 4-byte Win32 BOOL, where nonzero means true.
        /// </summary>
        [DllImport("JLinkARM.dll")]
        public static extern bool JLINKARM_IsOpen();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]//必须有，若无则JLINK_TIF_SWD会有问题
        public static extern int JLINKARM_TIF_Select(int interfaceType);
        /// <summary>
        /// Program passes 4000 here and ignores the returned int.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_SetSpeed(int speed);
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_Reset();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_Halt();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean JLINKARM_IsHalted();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_Go();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_Close();
        //end OpenJlink
        #endregion

        #region JLinkDefaultFunction
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_IsConnected();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_TIF_GetAvailable();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_ReadReg(int regIndex);
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINK_GetSN();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINK_GetDLLVersion();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINK_EMU_GetNumDevices();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_GetDeviceId();
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_GetId();

        /// <summary>
        /// The native side writes text into the memory at buffer. The caller allocates that memory,
        /// large enough for the text, and reads it back with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_GetFirmwareString(IntPtr buffer);

        /// <summary>
        /// LPArray with Out passes a pointer to the array's storage and copies the written bytes
        /// back. The signature carries no length, so the array must already be big enough.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JLINKARM_GetFeatureString([Out] [MarshalAs(UnmanagedType.LPArray)] byte[] oBuffer);
        /// <summary>
        /// The returned pointer is to the library's own native string; read it with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr JLINKARM_GetCompileDateTime();

        /// <summary>
        /// The delegate must stay referenced from managed code for as long as native code may call
        /// it, because the marshalled function pointer does not keep it alive.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_EnableLogCom(LogComDelegate callback);
        //end JLinkDefaultFunction
        #endregion

        #region JLinkWriteReadFunction
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_ReadMemU32(uint addr, uint leng, ref uint buf, ref byte status);
        /// <summary>
        /// Writes one 32-bit value at addr. The read functions take buf and status by ref, so each
        /// marshals as a pointer to a single caller variable.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_WriteU32(uint addr, uint dat);

        /// <summary>
        /// ushort and byte match the native 16- and 8-bit widths used by these reads and writes.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_ReadMemU16(uint addr, uint leng, ref ushort buf, ref byte status);
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_WriteU16(uint addr, ushort dat);

        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_ReadMemU8(uint addr, uint leng, ref byte buf, ref byte status);
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_WriteU8(uint addr, byte dat);

        /// <summary>
        /// buf is passed as a pointer to the array data, and size is a byte count that should not
        /// exceed buf.Length. Program writes the whole file in one call, between BeginDownload and
        /// EndDownload.
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_WriteMem(uint addr, uint size, byte[] buf);

        /// <summary>
        /// 设置缓存标志
        /// </summary>
        /// <param name="Flag"></param>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_BeginDownload(uint Flag);

        /// <summary>
        /// 停止缓存，写入Flash
        /// </summary>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_EndDownload();

        /// <summary>
        /// 执行Jlink操作命令
        /// </summary>
        /// <param name="cmd"></param>
        [DllImport("JLinkARM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JLINKARM_ExecCommand(string cmd, int v1, int v2, int v3);
        #endregion
    }
}
