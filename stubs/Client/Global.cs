// Stand-in for the client's global state (PELDEBEX.Client.Global, absent): the logged-in user, the main
// window and the licence check, which always refuses.
using System;
using System.IO;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.License;

namespace PELDEBEX.Client.Global
{
    public static class Global
    {
        // Both set by the host when it logs in.
        public static Guid LoginUserId { get; set; }

        public static LoginContactInfo LoginContact { get; set; } = new LoginContactInfo();

        public static Form FrmMain { get; set; }

        public static string TempPath => Path.GetTempPath();

        // The licence check: no licence exists here, so every feature is refused.
        public static bool IsEnabled(ClientFeatureType feature)
        {
            return false;
        }
    }

    public class LoginContactInfo
    {
        public string EmailAddress { get; set; }
    }

    public static class Constant
    {
        public const string NEWS_META_TAG = "#NEWS# ";
    }
}
