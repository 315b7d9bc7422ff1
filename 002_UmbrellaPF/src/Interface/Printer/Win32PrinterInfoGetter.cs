/*
 * Reads a printer's PRINTER_INFO_2 and DRIVER_INFO_6 records from winspool. Both readers open a
 * printer handle by name and call the API once with no buffer to learn the size. They then
 * allocate that many bytes of unmanaged memory, call again to fill it, and marshal the result into
 * the managed struct. The handle is closed and the memory freed whatever happens. Failures throw,
 * except through GetPrinterInfo2, which turns them into a flag.
 */
using System;
using System.Runtime.InteropServices;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.PF.Interface.Utility;

namespace Umbrella.PF.Interface.Printer
{
    public static class Win32PrinterInfoGetter
    {
        /// <summary>
        /// Spooler status flags as reported in PRINTER_INFO_2.Status; every member except Ready is
        /// a single bit, so one status word can carry several flags at once, and
        /// PrinterStatusGetterFromPrinterInfo splits them apart.
        /// </summary>
        public enum PrinterInfoStatus
        {
            /// <summary>
            /// Zero has no bit, so the splitter skips it and reports Ready only for an all-zero
            /// status.
            /// </summary>
            Ready            = 0,
            Busy             = 512,
            DoorOpen         = 4194304,
            Error            = 2,
            Inifializing     = 32768,
            IoActive         = 256,
            ManualFeed       = 32,
            NotAvailable     = 4096,
            NoToner          = 262144,
            Offline          = 128,
            OutputBinFull    = 2048,
            OutOfMemory      = 2097152,
            PagePunt         = 524288,
            PaperJam         = 8,
            PaperOut         = 16,
            PaperProblem     = 64,
            Paused           = 1,
            PendingDeletion  = 4,
            PowerSave        = 16777216,
            Printing         = 1024,
            Processing       = 16384,
            ServerOffline    = 33554432,
            ServerUnknown    = 8388608,
            TonerLow         = 131072,
            UserIntervention = 1048576,
            StatusWaiting    = 8192,
            WarmingUp        = 65536,
        }
        

        #region PRINTER_INFO_2（winspool.drv）https://msdn.microsoft.com/ja-jp/library/cc244951.aspx
        /// <summary>
        /// Field order and types mirror the native structure, because sequential layout maps each
        /// field by position; Unicode strings match the W functions, and string fields are copied
        /// into managed strings when marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_2
        {
            public string pServerName; //Null 終端の文字列へのポインタで、プリンタをホストするサーバーの名前を指定するもの。
            public string pPrinterName; //Null 終端の文字列へのポインタで、プリンタの名前を指定するもの。
            public string pShareName; //Null 終端の文字列へのポインタで、プリンタ名に関連付けられた共有名を指定するもの。
            public string pPortName; //Null 終端の文字列へのポインタで、プリンタのポート名を指定するもの。
            public string pDriverName; //Null 終端の文字列へのポインタで、使用する印刷ドライバーの名前を指定するもの。
            public string pComment; //プリンタの Null 終端のコメント (説明) を含む文字列へのポインタ。
            public string pLocation; //特定のプリンタの Null 終端の物理的な場所を含む文字列へのポインタ。
            /// <summary>
            /// A private pointer kept only to hold the positions of the fields after it; it is not
            /// exposed.
            /// </summary>
            readonly IntPtr pDevMode; //プリンタのデバイスモード (DEVMODE) 構造体へのポインタ。
            public string pSepFile; //プリンタに関連付けられたセパレータ ファイルの名前を含む Null 終端の文字列へのポインタ。
            public string pPrintProcessor; //プリンタに関連付けられた印刷プロセッサの名前を含む Null 終端の文字列へのポインタ。
            public string pDatatype; //プリンタが使用するデータ型の名前を含む Null 終端の文字列へのポインタ。
            public string pParameters; //印刷プロセッサが使用するデフォルトのパラメーターを含む Null 終端の文字列へのポインタ。
            readonly IntPtr pSecurityDescriptor;
            public uint Attributes; //具体的なプリンタの属性。この値は、Printer Attributes セクションで定義されている PRINTER_ATTRIBUTE_* 定数の組み合わせ (OR) からなる、ビットで表されたフィールドで構成され、記述されています。
            public uint Priority; //プリントキューの優先順位。指定できる値の範囲は、0 (最低の優先度) ~ 9 (最高の優先度) です。
            public uint DefaultPriority; //プリントジョブに指定されたプリンタの優先使用されます。この優先は、デフォルト設定を置き換えるために使用されます。
            public uint StartTime; //プリンタで印刷可能なプリントジョブの最も早い時間です。
            public uint UntilTime; //プリンタで印刷可能なプリントジョブの最も遅い時間です。
            public uint Status; //プリンタのステータス
            public uint cJobs;
            public uint AveragePPM; //プリンタに関する、1 分間あたりの平均ページ数。
        }
        #endregion

        #region DRIVER_INFO_6（winspool.drv）https://msdn.microsoft.com/ja-jp/library/cc244944.aspx
        /// <summary>
        /// Mirrors the native level-6 driver record in order; Provider is the field the enumerator
        /// uses as the vendor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVER_INFO_6
        {
            public UInt32 Version;
            public string Name;
            public string Environment;
            public string DriverPath;
            public string DataFile;
            public string ConfigFile;
            public string HelpFile;
            public string DependentFiles;
            public string MonitorName;
            public string DefaultDataType;
            public string szzPreviousNames;
            public System.Runtime.InteropServices.FILETIME DriverDate;
            public UInt64 lDriverVersion;
            public string MfgName;
            public string OEMUrl;
            public string HardwareID;
            public string Provider;
        }
        #endregion


        /// <summary>
        /// プリンタ情報を取得します。
        /// </summary>
        /// <param name="printerName">プリンタ名。</param>
        /// <returns>プリンタ情報。</returns>
        /// <remarks>
        /// 戻り値
        /// 関数が成功すると、ゼロ以外の値が返ります。
        /// 関数が失敗すると、ゼロが返ります。拡張エラー情報を取得するには、GetLastError を呼び出します。
        /// </remarks>
        public static PRINTER_INFO_2 GetPrinterInfo(string printerName)
        {
            // If the open fails, the exception is thrown before the try block, so there is no
            // handle to close.
            IntPtr hPrinter;
            if (!NativeMethods.WinspoolCaller.OpenPrinterW(printerName, out hPrinter, IntPtr.Zero))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            var pPrinterInfo = IntPtr.Zero;
            try
            {
                int dwBytesNeeded;
                // Sizing call: with a null buffer and size zero it only reports the needed byte
                // count in dwBytesNeeded, and its return value is not checked.
                NativeMethods.WinspoolCaller.GetPrinterW(hPrinter, 2, IntPtr.Zero, 0, out dwBytesNeeded);
                // A count of zero or less means the size could not be learned; the finally block
                // still closes the handle.
                if (dwBytesNeeded <= 0)
                {
                    throw new Exception("Can not get bytes. NativeMethods.WinspoolCaller.GetPrinterW()");
                }

                // The buffer holds the structure and the strings it points to, so it must be the
                // full reported size, not the size of the struct.
                pPrinterInfo = Marshal.AllocHGlobal(dwBytesNeeded);

                int value;
                if (!NativeMethods.WinspoolCaller.GetPrinterW(hPrinter, 2, pPrinterInfo, dwBytesNeeded, out value))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // Marshaling copies the strings into managed memory here, so the returned struct
                // stays valid after the finally block frees the buffer.
                return (PRINTER_INFO_2)Marshal.PtrToStructure(pPrinterInfo, typeof(PRINTER_INFO_2));
            }
            finally
            {
                // Runs on success and on every throw inside the try; FreeHGlobal does nothing when
                // the buffer was never allocated and is still IntPtr.Zero.
                NativeMethods.WinspoolCaller.ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(pPrinterInfo);
            }
        }

        /// <summary>
        /// Non-throwing variant: any failure is logged at debug level and returned as exists false
        /// with a default struct whose strings are null and whose Status is zero, so callers must
        /// check the flag before reading the record.
        /// </summary>
        public static (bool exists, PRINTER_INFO_2 printerInfo) GetPrinterInfo2(string printerName)
        {
            try
            {
                var info = GetPrinterInfo(printerName);
                return (true, info);
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.Printer, $@"Error [{printerName}]:{e}");
                return (false, default);
            }
        }

        /// <summary>
        /// プリンタドライバー情報を取得します。
        /// </summary>
        /// <param name="printerName">プリンタ名。</param>
        /// <returns>プリンタドライバー情報。</returns>
        /// <remarks>
        /// 戻り値
        /// 関数が成功すると、ゼロ以外の値が返ります。
        /// 関数が失敗すると、ゼロが返ります。拡張エラー情報を取得するには、GetLastError を呼び出します。
        /// </remarks>
        public static DRIVER_INFO_6 GetDriverInfo(string printerName)
        {
            // Follows the same open, size, allocate, fill and free sequence as GetPrinterInfo, for
            // driver level 6.
            IntPtr hPrinter;
            if (!NativeMethods.WinspoolCaller.OpenPrinterW(printerName, out hPrinter, IntPtr.Zero))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            var pDriverInfo = IntPtr.Zero;
            try
            {
                int dwBytesNeeded;
                NativeMethods.WinspoolCaller.GetPrinterDriverW(hPrinter, string.Empty, 6, IntPtr.Zero, 0,
                                                               out dwBytesNeeded);
                if (dwBytesNeeded <= 0)
                {
                    throw new Exception("失敗しました。");
                }

                pDriverInfo = Marshal.AllocHGlobal(dwBytesNeeded);

                int value;
                // This import returns an int, so failure is tested as zero rather than false.
                if (NativeMethods.WinspoolCaller.GetPrinterDriverW(hPrinter, string.Empty, 6, pDriverInfo,
                                                                   dwBytesNeeded, out value) == 0)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                return (DRIVER_INFO_6)Marshal.PtrToStructure(pDriverInfo, typeof(DRIVER_INFO_6));
            }
            finally
            {
                NativeMethods.WinspoolCaller.ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(pDriverInfo);
            }
        }
    }
}
