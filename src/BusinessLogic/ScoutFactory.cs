/*
 * Manages scouts and scout bundles. Scouts carry an Active flag that splits the lists and that
 * Activate and Deactivate switch. Deactivate also unlinks the scout from records that are not
 * archived, while archived records keep the link. A bundle stores its scouts as comma-joined ids
 * in one text column, and the scouts themselves are not changed by bundle saves or deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.DataAccess;

namespace ca.PriveRen.BraleRix.BusinessLogic
{
    public static class ScoutFactory
    {
        public static IEnumerable<ScoutListItem> GetScouts(bool inactive)
        {
            // The flag is inverted: inactive true selects rows where Active is 0.
            return Database.Select<ScoutListItem>("select * from Scouts where Active = @p0 order by Name", !inactive);
        }

        public static IEnumerable<ScoutBundleListItem> GetScoutBundles()
        {
            return Database.Select<ScoutBundleListItem>("select * from ScoutBundles order by Name");
        }

        public static ScoutListModel GetScoutListModel(bool inactive)
        {
            return new ScoutListModel
            {
                Scouts = GetScouts(inactive).ToList(),
                Bundles = GetScoutBundles().ToList(),
                InActive = inactive
            };
        }

        public static ScoutListItem GetScout(int id)
        {
            return Database.Select<ScoutListItem>("select * from Scouts where Id = @p0", id).FirstOrDefault();
        }

        public static bool ScoutExists(string name)
        {
            // The name must match exactly as the database compares text.
            return Convert.ToInt32(Database.Scalar("select count(*) from Scouts where Name = @p0", name)) > 0;
        }

        /// <summary>Creates the scout when id is null, else renames it; gives the rows saved.</summary>
        public static int SaveScout(int? id, string deviceId, string name)
        {
            if (id == null)
            {
                // New scouts start active.
                return Database.Insert("Scouts", new ScoutListItem { Name = name, DeviceId = deviceId, Active = true });
            }
            // An update keeps the scout's Active state.
            return Database.Execute("update Scouts set Name = @p0, DeviceId = @p1 where Id = @p2", name, deviceId, id);
        }

        public static int Activate(int id)
        {
            // Links removed by Deactivate are not restored.
            return Database.Execute("update Scouts set Active = 1 where Id = @p0", id);
        }

        /// <summary>Sets the scout inactive and takes it off every record that is not archived.</summary>
        public static int Deactivate(int id)
        {
            // The links go first; archived records keep theirs.
            Database.Execute("delete from RecordScouts where ScoutId = @p0 and RecordId in (select Id from Records where Archived = 0)", id);
            return Database.Execute("update Scouts set Active = 0 where Id = @p0", id);
        }

        public static bool BundleNameExists(string name)
        {
            return Convert.ToInt32(Database.Scalar("select count(*) from ScoutBundles where Name = @p0", name)) > 0;
        }

        public static ScoutBundleListItem GetBundle(int id)
        {
            return Database.Select<ScoutBundleListItem>("select * from ScoutBundles where Id = @p0", id).FirstOrDefault();
        }

        public static int SaveBundle(int? id, string name, List<int> scoutIds)
        {
            // For example, ids 3 and 7 are stored as "3,7", and a null list as an empty string. A
            // new bundle has Id 0.
            var bundle = new ScoutBundleListItem { Id = id ?? 0, Name = name, ScoutIds = string.Join(",", scoutIds ?? new List<int>()) };
            // The bundle is inserted when id is null and updated by Id otherwise.
            return id == null ? Database.Insert("ScoutBundles", bundle) : Database.Update("ScoutBundles", bundle);
        }

        public static int DeleteBundle(int id)
        {
            // Deleting a bundle leaves its scouts untouched.
            return Database.Execute("delete from ScoutBundles where Id = @p0", id);
        }
    }
}
