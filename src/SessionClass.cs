/*
 * Keeps two integer ids in the per-user ASP.NET session, each reading as 0 until it has been set.
 */
using System.Web;

namespace ca.PriveRen.BraleRix.Website
{
    public static class SessionClass
    {
        public static int EditRecordLatestId
        {
            // The stored value is unboxed with an int cast, so any other type under this key
            // throws here.
            get { return HttpContext.Current.Session["EditRecordLatestId"] != null ? (int)HttpContext.Current.Session["EditRecordLatestId"] : 0; }
            set { HttpContext.Current.Session["EditRecordLatestId"] = value; }
        }

        public static int HistorySettingsLatestId
        {
            get { return HttpContext.Current.Session["HistorySettingsLatestId"] != null ? (int)HttpContext.Current.Session["HistorySettingsLatestId"] : 0; }
            set { HttpContext.Current.Session["HistorySettingsLatestId"] = value; }
        }
    }
}
