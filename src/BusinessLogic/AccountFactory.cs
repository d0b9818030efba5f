/*
 * Reads and changes client accounts in the Clients table, joining the Users table for email and
 * asking the membership role provider for roles. SelectClients is the one shared query. GetClients
 * keeps only Client-role accounts, and GetClientListModel fills each row's Role text. Deleting
 * only sets the Deleted flag, so a deleted row stays and shows up again when Deleted is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.DataAccess;

namespace ca.PriveRen.BraleRix.BusinessLogic
{
    /// <summary>The accounts: each membership user has a row in Clients, keyed by the user's key.</summary>
    public static class AccountFactory
    {
        private static List<ClientListItem> SelectClients(bool deleted)
        {
            // The left join keeps clients with no Users row; their Email is then null. The rows
            // are filtered by the Deleted flag and sorted by name.
            return Database.Select<ClientListItem>(
                "select c.Id, c.Name, c.Deleted, u.Email from Clients c left join Users u on u.pId = c.Id where c.Deleted = @p0 order by c.Name",
                deleted);
        }

        /// <summary>The accounts in the Client role, for the drop-down lists.</summary>
        public static IEnumerable<ClientListItem> GetClients(bool deleted)
        {
            // The client's Name is passed as the membership user name, with one role lookup per
            // row.
            return SelectClients(deleted).Where(c => Roles.IsUserInRole(c.Name, "Client")).ToList();
        }

        public static ClientListModel GetClientListModel(bool deleted)
        {
            var clients = SelectClients(deleted);
            foreach (var client in clients)
            {
                // The roles become one text, for example "Admin, Client", or an empty string when
                // the user has none.
                client.Role = string.Join(", ", Roles.GetRolesForUser(client.Name));
            }
            return new ClientListModel { Clients = clients, Deleted = deleted };
        }

        public static int CreateClient(string id, string name)
        {
            // New clients start with Deleted set to 0, so they appear in the current list.
            return Database.Execute("insert into Clients (Id, Name, Deleted) values (@p0, @p1, 0)", id, name);
        }

        public static int DeleteClient(Guid id)
        {
            // The row is kept and comes back through SelectClients(true) or UnDeleteClient.
            return Database.Execute("update Clients set Deleted = 1 where Id = @p0", id);
        }

        public static int UnDeleteClient(Guid id)
        {
            return Database.Execute("update Clients set Deleted = 0 where Id = @p0", id);
        }
    }
}
