/*
 * Wraps the winspool.drv spooler functions through P/Invoke and keeps no state between calls.
 * SendBytesToPrinter opens a printer handle and starts a document with the RAW data type, so the
 * spooler passes ESC/POS bytes to the device unchanged. It then writes the whole buffer, ends the
 * document, and closes the handle even when a step throws. GetInstalledPrinters calls EnumPrinters
 * twice: first to learn the buffer size, then to fill unmanaged memory with PRINTER_INFO_4 records
 * that it copies out as names.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace KitchenLabelPrinter.Services
{
    /// <summary>
    /// Sends raw bytes (ESC/POS) to a printer through the Windows spooler's raw-data API in
    /// winspool.drv, and lists the spooler's printers.
    /// </summary>
    public static class RawPrinterHelper
    {
        /// <summary>
        /// Combined at the start of GetInstalledPrinters so one enumeration returns both printers
        /// on this machine and connected network printers.
        /// </summary>
        private const int PRINTER_ENUM_LOCAL = 0x2;
        private const int PRINTER_ENUM_CONNECTIONS = 0x4;

        /// <summary>
        /// A class rather than a struct, so passing it [In] marshals a pointer to the record, which
        /// StartDocPrinter expects. Field order must match the native DOC_INFO_1. Leaving
        /// pOutputFile null sends the job to the printer's port rather than to a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOC_INFO_1
        {
            public string? pDocName;
            public string? pOutputFile;
            public string? pDataType;
        }

        /// <summary>
        /// The layout must match the native record, because PtrToStructure reads the fields by
        /// position and Marshal.SizeOf of this struct gives the stride between records in the
        /// enumeration buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_4
        {
            public string pPrinterName;
            public string? pServerName;
            public int Attributes;
        }

        /// <summary>
        /// SetLastError on each import lets Marshal.GetLastWin32Error return the spooler's code
        /// right after a failed call. IntPtr.Zero for pDefault opens the printer with default
        /// settings.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", EntryPoint = "EnumPrintersW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool EnumPrinters(int flags, string? name, int level, IntPtr pPrinterEnum, int cbBuf,
            out int pcbNeeded, out int pcReturned);

        /// <summary>
        /// Sends the bytes as one RAW document; any failure throws a Win32Exception with the
        /// spooler's last error.
        /// </summary>
        public static void SendBytesToPrinter(string printerName, byte[] bytes)
        {
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                var docInfo = new DOC_INFO_1 { pDocName = "KitchenLabelPrinter", pDataType = "RAW" };
                // Level 1 tells the spooler the record is a DOC_INFO_1. The call returns the job
                // id, and zero means failure.
                if (StartDocPrinter(hPrinter, 1, docInfo) == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // WritePrinter's error is read before EndDocPrinter runs, because the next
                // P/Invoke call would overwrite the last error. EndDocPrinter is called even when
                // writing failed, so the job is not left open.
                bool written = WritePrinter(hPrinter, bytes, bytes.Length, out int count);
                int error = Marshal.GetLastWin32Error();
                bool ended = EndDocPrinter(hPrinter);
                // A short write also counts as failure; for example, 100 bytes sent with 60
                // reported written throws.
                if (!written || count != bytes.Length || !ended)
                {
                    // If EndDocPrinter itself failed, its own error is reported instead of the one
                    // saved from WritePrinter.
                    throw new Win32Exception(ended ? error : Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Runs on every path after a successful open, including when StartDocPrinter
                // throws.
                ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// Names of the spooler's local printers and printer connections.
        /// </summary>
        public static List<string> GetInstalledPrinters()
        {
            var printers = new List<string>();
            const int flags = PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS;
            // With no buffer this first call fails but sets needed to the byte count required, so
            // its return value is ignored. A needed of zero means there is nothing to list.
            EnumPrinters(flags, null, 4, IntPtr.Zero, 0, out int needed, out _);
            if (needed == 0)
            {
                return printers;
            }

            // The buffer holds the records followed by the strings they point to, so it is freed
            // only after PtrToStructure has copied every name into a managed string.
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                // If this second call fails, the method returns an empty list rather than
                // throwing, unlike SendBytesToPrinter.
                if (EnumPrinters(flags, null, 4, buffer, needed, out _, out int returned))
                {
                    int size = Marshal.SizeOf(typeof(PRINTER_INFO_4));
                    for (int i = 0; i < returned; i++)
                    {
                        // Record i starts at buffer + i × size; with a size of 24, the third
                        // record is at offset 48.
                        printers.Add(Marshal.PtrToStructure<PRINTER_INFO_4>(buffer + i * size).pPrinterName);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return printers;
        }
    }
}
