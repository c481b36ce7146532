/*
 * Exposes the native rs232.dll serial-port functions to managed code, all with stdcall; the open
 * calls fill a UInt32 handle through a ref parameter, and every other call takes that handle by
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace RgbOneUp
{
    public static class Rs232_Dll
    {
        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 OpenPort(ref UInt32 handle, int portNumber);

        /// <summary>
        /// LPStr passes the port name as a null-terminated ANSI string.
        /// </summary>
        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 OpenPortByName(ref UInt32 handle,
            [MarshalAs(UnmanagedType.LPStr)]string portName);

        /// <summary>
        /// Under the default ANSI character set, the parity char is marshaled as a single byte.
        /// </summary>
        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 ConfigPort(UInt32 handle, int baudRate,
            int dataBits, int stopBits, char parity, int timeOut);

        /// <summary>
        /// SizeParamIndex is zero-based, so it names size as the array length; size should not
        /// exceed data.Length, since the native side gets only a pointer to the array.
        /// </summary>
        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 WritePort(UInt32 handle,
            [MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)]byte[] data, int size);

        /// <summary>
        /// A byte array is blittable and pinned for the call, so bytes the native code writes into
        /// data are visible afterwards.
        /// </summary>
        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 ReadPort(UInt32 handle,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]byte[] data, int size, int timeOut);

        /// <summary>
        /// Taking the handle by ref lets the native side change the caller's copy when the port
        /// closes.
        /// </summary>
        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 ClosePort(ref UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 FlushPort(UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PurgePort(UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 GetPortCTS(UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 GetPortDSR(UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 GetPortRI(UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 GetPortRLSD(UInt32 handle);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetPortDTR(UInt32 handle, int status);

        [DllImport("rs232.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetPortRTS(UInt32 handle, int status);
    }
}
