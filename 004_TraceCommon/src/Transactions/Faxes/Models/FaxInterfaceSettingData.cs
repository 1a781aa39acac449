/*
 * Holds one named setting value for a fax interface, keyed by GUID and interface ID.
 */
using System;

namespace Trace.Common.Transactions.Faxes.Models
{
    public class FaxInterfaceSettingData
    {
        public Guid SettingID { get; set; }

        public int InterfaceID { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }
    }
}
