using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace WELROFEN.SpreadDXNet
{
    /// <summary>
    /// Kept out of COM so the DEVMODE and handle fields are used only from .NET callers.
    /// </summary>
    [ComVisible(false)]
    public class PrinterSettings
    {
        /// <summary>
        /// These fields carry state from GetPrinterSettings into ChangePrinterSettings, so both
        /// must run on the same instance in that order. GetPrinterSettings leaves the handle and
        /// buffers open only while gKeepPrinter is set; ReleasePrinter closes and frees them.
        /// </summary>
        private IntPtr gPrinter;
        private PRINTER_DEFAULTS gPrinterValues;
        private PRINTER_INFO_9 gPInfo;
        private DEVMODE gDevMode;
        private IntPtr gPtrDevMode;
        private IntPtr gPtrPrinterInfo;
        private int gSizeOfDevMode;
        private int gLastError;
        private int gNBytesNeeded;
        private long gNRet;
        private int gIntError;
        private int gNTemporary;
        private IntPtr gDevModeData;
        private bool gKeepPrinter;

        private const int DM_DUPLEX = 0x1000;
        /// <summary>
        /// DM_IN_BUFFER and DM_OUT_BUFFER are DocumentProperties mode bits; they are combined with
        /// DM_IN_PROMPT (4) as 14 to show the dialog.
        /// </summary>
        private const int DM_IN_BUFFER = 8;
        private const int DM_OUT_BUFFER = 2;
        private const int STANDARD_RIGHTS_REQUIRED = 0xF0000;
        private const int PRINTER_ACCESS_ADMINISTER = 0x4;
        private const int PRINTER_ACCESS_USE = 0x8;
        private const int PRINTER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE);
        private const int SERVER_ACCESS_ADMINISTER = 0x1;
        private const int SERVER_ACCESS_ENUMERATE = 0x2;
        private const int SERVER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVER_ACCESS_ADMINISTER | SERVER_ACCESS_ENUMERATE);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// The ANSI export is bound by exact name, so the device name is marshalled as LPStr to
        /// match.
        /// </summary>
        [DllImport("winspool.Drv",
                    EntryPoint = "DocumentPropertiesA",
                    SetLastError = true,
                    ExactSpelling = true,
                    CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd,
                                                     IntPtr hPrinter,
                                                     [MarshalAs(UnmanagedType.LPStr)] string pDeviceName,
                                                     IntPtr pDevModeOutput,
                                                     IntPtr pDevModeInput,
                                                     int fMode);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel,
                                            IntPtr pPrinter, Int32 dwBuf, out Int32 dwNeeded);

        [DllImport("winspool.Drv",
                    EntryPoint = "OpenPrinterA",
                    SetLastError = true,
                    CharSet = CharSet.Ansi,
                    ExactSpelling = true,
                    CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter,
                                               out IntPtr hPrinter,
                                               ref PRINTER_DEFAULTS pd);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool SetPrinter(IntPtr hPrinter, Int32 Level,
                                    IntPtr pPrinter, Int32 Command);

        public bool ChangePrinterSettings(string iPrinterName, DEVMODE devMode, bool showPrinterPrefDialog)
        {
            // GetPrinterSettings must run first: it opens gPrinter and fills gPInfo, gDevModeData
            // and gPtrPrinterInfo, which every later step here uses, and keeps them open for it.
            gKeepPrinter = true;
            gDevMode = this.GetPrinterSettings(iPrinterName);

            //Apply our settings to the printer
            gDevMode.dmOrientation = Convert.ToInt16(devMode.dmOrientation);
            // Only these members come from the caller; all others, including dmFields and the
            // driver's private bytes, keep the values just read from the printer.
            gDevMode.dmPaperSize = Convert.ToInt16(devMode.dmPaperSize);
            gDevMode.dmPaperLength = Convert.ToInt16(devMode.dmPaperLength);
            gDevMode.dmPaperWidth = Convert.ToInt16(devMode.dmPaperWidth);
            gDevMode.dmScale = Convert.ToInt16(devMode.dmScale);
            gDevMode.dmCopies = Convert.ToInt16(devMode.dmCopies);
            gDevMode.dmDefaultSource = Convert.ToInt16(devMode.dmDefaultSource);
            gDevMode.dmPrintQuality = Convert.ToInt16(devMode.dmPrintQuality);
            gDevMode.dmColor = Convert.ToInt16(devMode.dmColor);
            gDevMode.dmDuplex = Convert.ToInt16(devMode.dmDuplex);
            gDevMode.dmYResolution = Convert.ToInt16(devMode.dmYResolution);
            gDevMode.dmTTOption = Convert.ToInt16(devMode.dmTTOption);
            gDevMode.dmCollate = Convert.ToInt16(devMode.dmCollate);
            gDevMode.dmNup = Convert.ToInt32(devMode.dmNup);

            //Copy the gDevMode var into the DEVMODE buffer
            Marshal.StructureToPtr(gDevMode, gDevModeData, true);

            // PRINTER_INFO_9 carries only this pointer, so SetPrinter reads the very buffer the
            // dialog may edit next.
            gPInfo.pDevMode = gDevModeData;

            // Show the printer preferences dialog.  This dialog allows user to set page options
            if (showPrinterPrefDialog)
            {
                // 14 is DM_IN_BUFFER (8) | DM_IN_PROMPT (4) | DM_OUT_BUFFER (2); input and output
                // are the same buffer, so the user's choices overwrite it in place. Only IDOK (1)
                // confirms them: on cancel or a driver failure nothing is written.
                if (DocumentProperties(System.IntPtr.Zero, gPrinter, iPrinterName, gDevModeData, gPInfo.pDevMode, 14) != 1)
                {
                    ReleasePrinter();
                    return false;
                }
            }

            //Now only the driver knows the private content of the driver.
            Marshal.StructureToPtr(gPInfo, gPtrPrinterInfo, false);

            //This will set the values that we have choosen
            gLastError = Marshal.GetLastWin32Error();
            // Level 9 writes the per-user default DEVMODE; the bool result becomes 1 or 0 in
            // gNRet.
            gNRet = Convert.ToInt16(SetPrinter(this.gPrinter, 9, gPtrPrinterInfo, 0));

            //Every thing is o.k. ?
            if (gNRet == 0)
            {
                // if not..
                gLastError = Marshal.GetLastWin32Error();
                ReleasePrinter();
                throw new System.ComponentModel.Win32Exception(gLastError);
            }

            // The handle and buffers kept by GetPrinterSettings are released here, so each call
            // opens and closes its own.
            ReleasePrinter();

            //Finished..
            return Convert.ToBoolean(gNRet);
        }

        /// <summary>
        /// Same steps as the overload above, except the preferences dialog is owned by parentHwnd.
        /// </summary>
        public bool ChangePrinterSettings(string iPrinterName, DEVMODE devMode, bool showPrinterPrefDialog, int parentHwnd)
        {
            gKeepPrinter = true;
            gDevMode = this.GetPrinterSettings(iPrinterName);

            //Apply our settings to the printer
            gDevMode.dmOrientation = Convert.ToInt16(devMode.dmOrientation);
            gDevMode.dmPaperSize = Convert.ToInt16(devMode.dmPaperSize);
            gDevMode.dmPaperLength = Convert.ToInt16(devMode.dmPaperLength);
            gDevMode.dmPaperWidth = Convert.ToInt16(devMode.dmPaperWidth);
            gDevMode.dmScale = Convert.ToInt16(devMode.dmScale);
            gDevMode.dmCopies = Convert.ToInt16(devMode.dmCopies);
            gDevMode.dmDefaultSource = Convert.ToInt16(devMode.dmDefaultSource);
            gDevMode.dmPrintQuality = Convert.ToInt16(devMode.dmPrintQuality);
            gDevMode.dmColor = Convert.ToInt16(devMode.dmColor);
            gDevMode.dmDuplex = Convert.ToInt16(devMode.dmDuplex);
            gDevMode.dmYResolution = Convert.ToInt16(devMode.dmYResolution);
            gDevMode.dmTTOption = Convert.ToInt16(devMode.dmTTOption);
            gDevMode.dmCollate = Convert.ToInt16(devMode.dmCollate);
            gDevMode.dmNup = Convert.ToInt32(devMode.dmNup);

            //Copy the gDevMode var into the DEVMODE buffer
            Marshal.StructureToPtr(gDevMode, gDevModeData, true);

            gPInfo.pDevMode = gDevModeData;

            // Show the printer preferences dialog.  This dialog allows user to set page options
            if (showPrinterPrefDialog)
            {
                // 14 is DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER, reading and writing the same
                // buffer; anything but IDOK (1) writes nothing.
                if (DocumentProperties((IntPtr)parentHwnd, gPrinter, iPrinterName, gDevModeData, gPInfo.pDevMode, 14) != 1)
                {
                    ReleasePrinter();
                    return false;
                }
            }

            //Now only the driver knows the private content of the driver.
            Marshal.StructureToPtr(gPInfo, gPtrPrinterInfo, false);

            //This will set the values that we have choosen
            gLastError = Marshal.GetLastWin32Error();
            gNRet = Convert.ToInt16(SetPrinter(this.gPrinter, 9, gPtrPrinterInfo, 0));

            //Every thing is o.k. ?
            if (gNRet == 0)
            {
                // if not..
                gLastError = Marshal.GetLastWin32Error();
                ReleasePrinter();
                throw new System.ComponentModel.Win32Exception(gLastError);
            }

            //Close the printer handle and free the buffers
            ReleasePrinter();

            //Finished..
            return Convert.ToBoolean(gNRet);
        }

        /// <summary>
        /// Opens the printer and returns a copy of the current DEVMODE. The handle and buffers
        /// stay in the fields for ChangePrinterSettings, which sets gKeepPrinter; otherwise they
        /// are released before returning, as on every failure.
        /// </summary>
        public DEVMODE GetPrinterSettings(string PrinterName)
        {

            //Initialize the PRINTER_DEFAULTS structure
            this.gPrinterValues.pDatatype = IntPtr.Zero;
            this.gPrinterValues.pDevMode = IntPtr.Zero;
            // Only use access is requested, not administer.
            this.gPrinterValues.DesiredAccess = PRINTER_ACCESS_USE;

            /* Open Printer connection, Get a handle to the printer */
            gNRet = Convert.ToInt32(OpenPrinter(PrinterName, out gPrinter, ref gPrinterValues));

            /* Failed to open Printer. */
            if (gNRet == 0)
            {
                /* Failed, get last error for this */

                gLastError = Marshal.GetLastWin32Error();
                ReleasePrinter();
                throw new System.ComponentModel.Win32Exception(gLastError);
            }

            /* Printer handle is successful. Get the Printer configuration using GetPrinter() */

            /* Determine size, in bytes, of a buffer large enough to receive the information*/
            GetPrinter(gPrinter, 9, System.IntPtr.Zero, 0, out gNBytesNeeded);
            /* If GetPrinter failed to report the size, */
            if (gNBytesNeeded <= 0)
            {
                // The size query fails by design and reports the needed size; a size of zero or
                // less leaves nothing to allocate.
                ReleasePrinter();
                throw new System.Exception("Unable to allocate memory");
            }

            /* Now allocate Printer Info structure that is returned by GetPrinter Function */
            /* Allocated the memory for PRINTER_INFO_9 structure */

            /* Get Printer Information */
            gPtrPrinterInfo = Marshal.AllocHGlobal(gNBytesNeeded);

            // Second call with a buffer of exactly the reported size fills in the PRINTER_INFO_9
            // data.
            gNRet = Convert.ToInt32(GetPrinter(gPrinter, 9, gPtrPrinterInfo, gNBytesNeeded, out gNTemporary));
            /* failed to get configuration details */
            if (gNRet == 0)
            {
                /* Get last Error */
                gLastError = Marshal.GetLastWin32Error();
                ReleasePrinter();
                throw new System.ComponentModel.Win32Exception(gLastError);

            }

            /* Successfully  got the Printer configuration. */
            /* Copy the buffer into the PRINTER_INFO_9 structure */
            gPInfo = (PRINTER_INFO_9)Marshal.PtrToStructure(gPtrPrinterInfo, typeof(PRINTER_INFO_9));

            // Level 9 can return no DEVMODE pointer; the driver's own DEVMODE is fetched instead.
            if (gPInfo.pDevMode == System.IntPtr.Zero)
            {
                // With null buffers and mode 0 DocumentProperties returns the size in bytes a full
                // DEVMODE needs, private data included.
                //* get the the SIZE we need to create gPtrDevMode variable*/
                gSizeOfDevMode = DocumentProperties(System.IntPtr.Zero, this.gPrinter, PrinterName, System.IntPtr.Zero, System.IntPtr.Zero, 0);

                /* Allocate memory for DEVMODE structure, allocating is the only thing it is doing*/
                gPtrDevMode = Marshal.AllocCoTaskMem(gSizeOfDevMode);

                /* Fill the DEVMODE structure */
                // A negative result means the driver could not fill the buffer.
                if ((DocumentProperties(System.IntPtr.Zero, this.gPrinter, PrinterName, gPtrDevMode, System.IntPtr.Zero, DM_OUT_BUFFER) < 0) || (gPtrDevMode == System.IntPtr.Zero))
                {
                    /* failed to get the information. */
                    ReleasePrinter();
                    throw new System.Exception("Cannot get DEVMODE data");
                }
                gPInfo.pDevMode = gPtrDevMode;
            }
            //Prepeare to read back settings from the buffer
            gIntError = DocumentProperties(System.IntPtr.Zero, this.gPrinter, PrinterName, System.IntPtr.Zero, System.IntPtr.Zero, 0);
            //allocate the buffer
            this.gDevModeData = Marshal.AllocHGlobal(gIntError);
            //set gDevModeData to the buffer contents
            gIntError = DocumentProperties(System.IntPtr.Zero, this.gPrinter, PrinterName, gDevModeData, System.IntPtr.Zero, DM_OUT_BUFFER);
            //set the contents to the DEVMODE type
            DEVMODE CurrentDevMode = (DEVMODE)Marshal.PtrToStructure(gDevModeData, typeof(DEVMODE));

            if (gNRet == 0 || gPrinter == System.IntPtr.Zero)
            {
                gLastError = Marshal.GetLastWin32Error();
                ReleasePrinter();
                throw new System.ComponentModel.Win32Exception(gLastError);
            }

            if (!gKeepPrinter)
            {
                ReleasePrinter();
            }

            // The returned value is a copy; changes to it reach the printer only through
            // ChangePrinterSettings, which writes back into gDevModeData.
            return CurrentDevMode;
        }

        /// <summary>
        /// Closes the printer handle and frees the buffers GetPrinterSettings allocated, including
        /// the DEVMODE fetched when level 9 returned none; clears gKeepPrinter.
        /// </summary>
        private void ReleasePrinter()
        {
            if (gPrinter != IntPtr.Zero)
            {
                ClosePrinter(gPrinter);
            }
            Marshal.FreeHGlobal(gPtrPrinterInfo);
            Marshal.FreeHGlobal(gDevModeData);
            Marshal.FreeCoTaskMem(gPtrDevMode);
            gPrinter = gPtrPrinterInfo = gDevModeData = gPtrDevMode = IntPtr.Zero;
            gKeepPrinter = false;
        }
    }
}
