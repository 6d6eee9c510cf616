/*
 * Declares the callback signature native code uses to pass back log text.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace jalritro
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogComDelegate(StringBuilder str);//char pointer
}
