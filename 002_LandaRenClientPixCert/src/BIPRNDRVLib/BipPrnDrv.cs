/*
 * Declares the handler signatures for three events of a COM printer-driver library. Two of them
 * receive a string marshalled from a BSTR group file name, and the third receives an integer page
 * number.
 */
namespace BIPRNDRVLib
{
    /// <summary>
    /// TypeIdentifier ties each delegate to the library GUID and full type name, so it is treated
    /// as type-equivalent with that COM delegate.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("6ada10ec-d372-4fe7-863c-ba84e3b89f76", "BIPRNDRVLib._DBiPrnDrvEvents_StarDocEventHandler")]
    public delegate void _DBiPrnDrvEvents_StarDocEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string GroupFileName);
    [System.Runtime.InteropServices.TypeIdentifier("6ada10ec-d372-4fe7-863c-ba84e3b89f76", "BIPRNDRVLib._DBiPrnDrvEvents_EndDocEventHandler")]
    public delegate void _DBiPrnDrvEvents_EndDocEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string GroupFileName);
    [System.Runtime.InteropServices.TypeIdentifier("6ada10ec-d372-4fe7-863c-ba84e3b89f76", "BIPRNDRVLib._DBiPrnDrvEvents_StartPageEventHandler")]
    public delegate void _DBiPrnDrvEvents_StartPageEventHandler(int PageNumber);
}
