// Stand-in for the client's Office detection (OfficeUtils; the client library is absent): Excel counts as
// installed when the workbook reader the Excel stand-in uses is deployed, and the Outlook version is the one the
// Outlook agent's mailbox file declares (none when no mailbox is configured).
using System;
using System.IO;
using PELDEBEX.Client.Outlook.Manager;

namespace PELDEBEX.Utils.Win32
{
    public class OfficeUtils
    {
        public bool IsExcelInstalled()
        {
            return Type.GetType("ExcelDataReader.ExcelReaderFactory, ExcelDataReader") != null;
        }

        public OutlookVersion GetOutlookVersion()
        {
            var address = new OutlookAgentAddressService().GetOutlookAgentUrlAddress();
            return new OutlookVersion
            {
                BitVersion = address != null && File.Exists(address) ? OutlookMailbox.Load(address).BitVersion : 0
            };
        }
    }

    public class OutlookVersion
    {
        public int BitVersion { get; set; }
    }
}
