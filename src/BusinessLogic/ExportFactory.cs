/*
 * Builds CSV text for reports, record histories, accounts, clients and scouts. Csv formats one
 * line, and ToCsv puts the history header in front of the history rows. The report paths filter
 * record ids through MaySee and then hand them to RecordFactory.GetSectionRows, passing whether
 * the user is a Client so that rows hidden from clients are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using ca.PriveRen.BraleRix.Common;

namespace ca.PriveRen.BraleRix.BusinessLogic
{
    /// <summary>The CSV exports and reports.</summary>
    public static class ExportFactory
    {
        private static string Csv(params object[] fields)
        {
            // A field containing a comma, quote or line break is quoted, with its quotes doubled.
            // For example, a,"b" becomes "a,""b""". Every line ends with CRLF.
            return string.Join(",", fields.Select(f =>
            {
                // The invariant culture keeps numbers and dates the same whatever the server's
                // culture; null becomes an empty field.
                string text = Convert.ToString(f, CultureInfo.InvariantCulture) ?? "";
                return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
            })) + "\r\n";
        }

        /// <summary>The rows with a header; the header alone when there are none.</summary>
        private static string ToCsv(List<HistoryRowModel> rows)
        {
            // Dates are written as yyyy-MM-dd HH:mm.
            return Csv("Seed Lot", "Section", "Date", "Details")
                + string.Concat(rows.Select(r => Csv(r.SeedLot, r.Section, r.Date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), r.Details)));
        }

        private static List<ColumnModel> AllColumns()
        {
            List<ColumnModel> columns = ColumnHelper.buildCustomerColumns();
            // Every section is checked, so exports without a column choice cover all sections.
            columns.ForEach(c => c.Checked = true);
            return columns;
        }

        private static bool MaySee(IPrincipal user, int recordId)
        {
            // Admin and User roles may see any record; anyone else only records whose client key
            // matches their user name.
            return user.IsInRole("Admin") || user.IsInRole("User") || RecordFactory.UserOwnsReport(recordId, user.Identity.Name);
        }

        /// <summary>The chosen sections (all when columns is null) of the records between the dates.</summary>
        public static string GetReport(IPrincipal user, List<int> recIdList, string repName, DateTime startDate, DateTime endDate, List<ColumnModel> columns)
        {
            // The Where is lazy, so MaySee runs while GetSectionRows walks the ids.
            var ids = recIdList.Where(id => MaySee(user, id));
            var rows = RecordFactory.GetSectionRows(ids, columns ?? AllColumns(), startDate, endDate, user.IsInRole("Client"));
            // No rows gives an empty string, not a lone header, unlike the other exports.
            return rows.Count == 0 ? "" : ToCsv(rows);
        }

        public static string ExportSingleSeedLot(IPrincipal user, int id)
        {
            var ids = new[] { id }.Where(i => MaySee(user, i));
            // GetSectionRows adds a day to the end date's midnight, and doing that to
            // DateTime.MaxValue would overflow, so one day is taken off first. The span still
            // covers every date.
            return ToCsv(RecordFactory.GetSectionRows(ids, AllColumns(), DateTime.MinValue, DateTime.MaxValue.AddDays(-1), user.IsInRole("Client")));
        }

        public static string ExportHistory(HistorySettingsModel settings)
        {
            // The date span and columns come from the settings; the client flag there is false.
            return ToCsv(RecordFactory.GetHistoryFromSettings(settings).Rows);
        }

        public static string ExportAccounts()
        {
            // Only clients not marked deleted are listed.
            return Csv("User Name", "Email", "Role")
                + string.Concat(AccountFactory.GetClientListModel(false).Clients.Select(c => Csv(c.Name, c.Email, c.Role)));
        }

        /// <summary>An Admin gets every client; anyone else only its own row.</summary>
        public static string ExportClients(IPrincipal user)
        {
            // Current clients come first, then deleted ones. Names are compared without case, so a
            // non-Admin gets only the row whose Name matches its login.
            var clients = AccountFactory.GetClientListModel(false).Clients.Concat(AccountFactory.GetClientListModel(true).Clients)
                .Where(c => user.IsInRole("Admin") || string.Equals(c.Name, user.Identity.Name, StringComparison.OrdinalIgnoreCase));
            return Csv("Id", "Name", "Email", "Role", "Deleted")
                + string.Concat(clients.Select(c => Csv(c.Id, c.Name, c.Email, c.Role, c.Deleted)));
        }

        public static string ExportScouts()
        {
            // Active scouts come first, then inactive ones.
            return Csv("Id", "Name", "Device Id", "Active")
                + string.Concat(ScoutFactory.GetScouts(false).Concat(ScoutFactory.GetScouts(true)).Select(s => Csv(s.Id, s.Name, s.DeviceId, s.Active)));
        }
    }
}
