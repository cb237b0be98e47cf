/*
 * Declares SpreadDXNet's COM-visible contract and the Win32 printer structures it passes through
 * platform invoke. COM clients get grid, cell, keyboard, menu, sheet and range notifications
 * through a late-bound dispatch event interface. A separate warmup interface reports readiness,
 * elapsed milliseconds and an error string. The printer structures carry pointers and a
 * fixed-layout DEVMODE across the native boundary, so their field order and sizes must match the
 * Win32 definitions exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace WELROFEN.SpreadDXNet
{
    // ---------------------------------------------------------------------------
    // COM interface declarations
    // ---------------------------------------------------------------------------

    /// <summary>
    /// COM event interface for SpreadDXNet.
    /// </summary>
    [Guid("de533a42-d309-4704-bb25-22321b6ea2f7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ISpreadDXNetEvents
    {
        /// <summary>
        /// Late-bound clients bind their event handlers by these dispatch IDs, 90 through 103, so
        /// renumbering or reusing one breaks existing sinks.
        /// </summary>
        [DispId(90)] void Click(int row, int col);
        [DispId(91)] void DoubleClick(int row, int col);
        [DispId(92)] void RightClick(int clicks, int delta, int x, int y, int row, int col);
        [DispId(93)] void CellBeginEdit(bool cancel, string entry, string reason);
        [DispId(94)] void CellCancelEdit(bool cancel, int row, int col, string entry, string range);
        /// <summary>
        /// This is the only event that declares a return value, so the handler's result comes back
        /// to the raiser as an object.
        /// </summary>
        [DispId(95)] object CellEndEdit(bool cancel, int row, int col, string entry, string range);
        [DispId(96)] void CellKeyUp(bool handled, bool alt, bool control, bool shift, int keycode);
        [DispId(97)] void ShapeAction(string title, double selectedIndex);
        [DispId(98)] void ContextMenuItemClick(string menuOption);
        [DispId(99)] void SheetChanged(string sheetName, int sheetNo);
        [DispId(100)] void MouseClick(string modifierKeys, string button, int clicks, int delta, int x, int y, int row, int col);
        [DispId(101)] void RangeChanged(string rangeAddress);
        [DispId(102)] void RangeSelectionChanged(string newRangeSelectionAddress);
        [DispId(103)] void RangeSelectionChanging(string newRangeSelectionAddress, bool Cancel);
    }

    /// <summary>
    /// COM interface for the SpreadDXNet warmup mechanism.
    /// </summary>
    [Guid("32bb44e8-6522-48bc-8028-d58e60fa8d41")]
    [ComVisible(true)]
    public interface IWarmUp
    {
        /// <summary>
        /// The interface has no InterfaceType attribute, so COM exposes it as a dual interface by
        /// default.
        /// </summary>
        void Start();
        bool IsReady();
        int Milliseconds();
        string Error();
    }

    // ---------------------------------------------------------------------------
    // P/Invoke helper structs for printer settings
    // ---------------------------------------------------------------------------

    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct PRINTER_DEFAULTS
    {
        /// <summary>
        /// These are unmanaged pointers, so whatever they reference must stay allocated for as long
        /// as the native call uses it.
        /// </summary>
        public IntPtr pDatatype;
        public IntPtr pDevMode;
        /// <summary>
        /// This is the Win32 access-rights mask requested when the printer handle is opened.
        /// </summary>
        public int DesiredAccess;
    }

    /// <summary>
    /// The layout matches Win32 PRINTER_INFO_9, whose single member points to a per-user default
    /// DEVMODE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct PRINTER_INFO_9
    {
        public IntPtr pDevMode;
    }

    /// <summary>
    /// The ANSI DEVMODEA (156 bytes), as DocumentPropertiesA reads and writes it; the driver's
    /// private bytes follow it in the same buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    [ComVisible(false)]
    public struct DEVMODE
    {
        /// <summary>
        /// With the ANSI charset, ByValTStr marshals this as 32 inline bytes that include the
        /// terminating null, so at most 31 characters survive.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        /// <summary>
        /// dmSize gives the public part's length and dmDriverExtra gives the count of private bytes
        /// after it. For example, dmDriverExtra 200 means a 356-byte buffer.
        /// </summary>
        public short dmSize;
        public short dmDriverExtra;
        /// <summary>
        /// This bitmask tells the driver which of the following members hold meaningful values.
        /// </summary>
        public int dmFields;
        /// <summary>
        /// In Win32 these members share a union with display-position fields. This flat layout
        /// keeps only the printer view: 13 shorts totalling 26 bytes.
        /// </summary>
        public short dmOrientation;
        public short dmPaperSize;
        public short dmPaperLength;
        public short dmPaperWidth;
        public short dmScale;
        public short dmCopies;
        public short dmDefaultSource;
        public short dmPrintQuality;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        /// <summary>
        /// dmLogPixels ends at offset 104. Thirteen 4-byte ints follow, which brings the total to
        /// 156 with no padding.
        /// </summary>
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmNup;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }
}
