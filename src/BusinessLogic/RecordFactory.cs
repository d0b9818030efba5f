/*
 * Manages seed-lot records and their section rows in a SQLite database. A record has an integer Id
 * and a Guid SeedLotId; each section table hangs on one of the two, as ColumnHelper.Sections says.
 * Reads build display and list models, and GetSectionRows flattens the checked sections into
 * history rows for the history page and the exports. Saving a record rewrites its RecordScouts
 * links, and DeleteRecord removes the dependent rows by hand before the record itself. Client
 * users are limited through the UserKey subquery, which matches a record's ClientId to the user's
 * membership key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.DataAccess;

namespace ca.PriveRen.BraleRix.BusinessLogic
{
    public static class RecordFactory
    {
        /// <summary>
        /// These helpers are shared for the tables keyed by seed lot; the Photos helper also leaves
        /// out deleted photos.
        /// </summary>
        public static readonly ListHelper<PhotoListItem> PhotoListHelper = new ListHelper<PhotoListItem>("Photos");
        public static readonly ListHelper<TentListItem> TentListHelper = new ListHelper<TentListItem>("Tents");
        public static readonly ListHelper<HerbicideDriftListItem> HerbicideDriftListHelper = new ListHelper<HerbicideDriftListItem>("HerbicideDrifts");
        public static readonly ListHelper<RogueingOTListItem> RogueingOTListHelper = new ListHelper<RogueingOTListItem>("RogueingOT");
        public static readonly ListHelper<RogueingVolunteerCanolaListItem> RogueingVCListHelper = new ListHelper<RogueingVolunteerCanolaListItem>("RogueingVolunteerCanola");
        public static readonly ListHelper<RogueingWeedListItem> RogueingWeedListHelper = new ListHelper<RogueingWeedListItem>("RogueingWeeds");

        /// <summary>The membership key of the user named by @p0.</summary>
        private const string UserKey = "(select pId from Users where lower(Username) = lower(@p0))";

        /// <summary>
        /// The left joins keep records whose client or category is missing; ClientName or
        /// CategoryName is then null.
        /// </summary>
        private const string RecordSelect = "select r.*, c.Name as ClientName, g.Name as CategoryName from Records r "
            + "left join Clients c on c.Id = r.ClientId left join Categories g on g.Id = r.CategoryId";

        #region Records
        /// <summary>The current or archived records; a Client gets only its own.</summary>
        public static RecordListModel GetRecords(IPrincipal user, bool archived)
        {
            // The user name is always passed as @p0, so archived stays @p1 whether or not the
            // client filter is added; the lookup ignores case.
            string own = user.IsInRole("Client") ? " and r.ClientId = " + UserKey : "";
            return new RecordListModel
            {
                Records = Database.Select<RecordListItem>(RecordSelect + " where r.Archived = @p1" + own + " order by r.SeedLot", user.Identity.Name, archived),
                Archived = archived
            };
        }

        public static List<int> GetActiveReportIds()
        {
            // Only Id is selected; the other fields of each item stay at their defaults.
            return Database.Select<RecordListItem>("select Id from Records where Archived = 0").Select(r => r.Id).ToList();
        }

        public static bool UserOwnsReport(int recordId, string userName)
        {
            // userName goes first because UserKey reads @p0, and the record id is @p1.
            return Convert.ToInt32(Database.Scalar("select count(*) from Records where Id = @p1 and ClientId = " + UserKey, userName, recordId)) > 0;
        }

        public static bool RecordExists(string seedLot)
        {
            return Convert.ToInt32(Database.Scalar("select count(*) from Records where SeedLot = @p0", seedLot)) > 0;
        }

        /// <summary>The record with its scouts and photos; a Client sees only the photos visible to clients.</summary>
        public static RecordDisplayModel GetRecord(int id, IPrincipal user = null)
        {
            // First throws when no record has this id.
            RecordDisplayItem record = Database.Select<RecordDisplayItem>(RecordSelect + " where r.Id = @p0", id).First();
            // Null Actions and Comments become empty strings for the display model.
            record.Actions = record.Actions ?? "";
            record.Comments = record.Comments ?? "";
            // Column 0 of each row is ScoutId.
            record.ScoutIdList = Database.SelectRows("select ScoutId from RecordScouts where RecordId = @p0", id)
                .Select(r => Convert.ToInt32(r[0].Value)).ToList();
            FillScoutListItemFromIdList(ref record);
            // With no user the caller counts as a non-client and gets every photo.
            bool client = user != null && user.IsInRole("Client");
            // A Client keeps only photos flagged ClientVisible.
            record.Photos = PhotoListHelper.GetRecords(id).Where(p => p.ClientVisible || !client).ToList();
            return new RecordDisplayModel { Record = record };
        }

        public static RecordEditModel GetRecordEdit(int id, IPrincipal user)
        {
            return new RecordEditModel { Record = GetRecord(id, user).Record };
        }

        public static void FillScoutListItemFromIdList<T>(ref T model) where T : RecordCreateModel
        {
            List<int> ids = model.ScoutIdList ?? new List<int>();
            // All scouts are loaded and filtered in memory, keeping the name order. Ids with no
            // scout are dropped, and a repeated id still gives one entry.
            model.ScoutNames = Database.Select<ScoutListItem>("select * from Scouts order by Name").Where(s => ids.Contains(s.Id)).ToList();
        }

        public static void FillLists(ref RecordDisplayItem model)
        {
            model.Photos = PhotoListHelper.GetRecords(model.Id);
        }

        public static int SaveRecordCreate(RecordCreateModel model)
        {
            // A new record has no actions, comments or parent seed lot.
            return InsertRecord(model, null, null, null);
        }

        private static int InsertRecord(RecordCreateModel model, string actions, string comments, Guid? parentSeedLotId)
        {
            // The insert and last_insert_rowid run as one command, so the scalar is the new row's
            // Id. A fresh SeedLotId Guid is made, Archived starts at 0 and HistoryDate is now.
            int id = Convert.ToInt32(Database.Scalar("insert into Records (SeedLotId, SeedLot, ParentSeedLotId, ClientId, CategoryId, "
                + "ParentLineCodeMale, ParentLineCodeFemale, ParentLotNumMale, ParentLotNumFemale, Actions, Comments, Archived, HistoryDate) "
                + "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, 0, @p11); select last_insert_rowid();",
                Guid.NewGuid(), model.SeedLot, parentSeedLotId, model.ClientId, model.CategoryId, model.ParentLineCodeMale,
                model.ParentLineCodeFemale, model.ParentLotNumMale, model.ParentLotNumFemale, actions, comments, DateTime.Now));
            // The scouts are written after the insert because they need the new Id.
            SaveScouts(id, model.ScoutIdList);
            return id;
        }

        private static void SaveScouts(int recordId, List<int> scoutIds)
        {
            // All links are removed and rewritten; Distinct avoids duplicate pairs, and a null
            // list leaves the record with no scouts.
            Database.Execute("delete from RecordScouts where RecordId = @p0", recordId);
            foreach (int scoutId in (scoutIds ?? new List<int>()).Distinct())
            {
                Database.Execute("insert into RecordScouts (RecordId, ScoutId) values (@p0, @p1)", recordId, scoutId);
            }
        }

        public static int SaveRecordEditHistory(RecordDisplayItem model)
        {
            // SeedLotId, Archived and HistoryDate are not touched; rows is the update's count, not
            // the scout writes.
            int rows = Database.Execute("update Records set SeedLot = @p0, ClientId = @p1, CategoryId = @p2, ParentLineCodeMale = @p3, "
                + "ParentLineCodeFemale = @p4, ParentLotNumMale = @p5, ParentLotNumFemale = @p6, Actions = @p7, Comments = @p8 where Id = @p9",
                model.SeedLot, model.ClientId, model.CategoryId, model.ParentLineCodeMale, model.ParentLineCodeFemale,
                model.ParentLotNumMale, model.ParentLotNumFemale, model.Actions, model.Comments, model.Id);
            SaveScouts(model.Id, model.ScoutIdList);
            return rows;
        }

        public static int ArchiveRecord(Guid seedLotId)
        {
            // The record is found by SeedLotId, not by Id.
            return Database.Execute("update Records set Archived = 1 where SeedLotId = @p0", seedLotId);
        }

        public static int UnArchiveRecord(Guid seedLotId)
        {
            return Database.Execute("update Records set Archived = 0 where SeedLotId = @p0", seedLotId);
        }

        /// <summary>Deletes the record with its scouts and the rows of all its sections.</summary>
        public static int DeleteRecord(Guid seedLotId)
        {
            // The Guid is turned into the record Id because the section tables are keyed by either
            // one.
            int recordId = GetRecordIdForSeedLotId(seedLotId);
            // Products go first, because they are found through their Pesticides rows, and those
            // are deleted in the loop below.
            Database.Execute("delete from PesticideProducts where PesticideId in (select Id from Pesticides where RecordId = @p0)", recordId);
            foreach (var section in ColumnHelper.Sections)
            {
                // For example, Tents rows are matched on the Guid and Weeds rows on the integer
                // Id.
                Database.Execute("delete from " + section.Table + " where " + KeyColumn(section.BySeedLot) + " = @p0",
                    section.BySeedLot ? (object)seedLotId : recordId);
            }
            Database.Execute("delete from RecordScouts where RecordId = @p0", recordId);
            // The returned count is only the Records rows deleted.
            return Database.Execute("delete from Records where Id = @p0", recordId);
        }

        public static RecordCreateSublotModel GetRecordCreateSublot(Guid seedLotId)
        {
            return new RecordCreateSublotModel
            {
                ParentSeedLotId = seedLotId,
                ParentSeedLot = GetSeedLotForRecordId(GetRecordIdForSeedLotId(seedLotId))
            };
        }

        /// <summary>A new record with the parent's fields and scouts under the new seed lot.</summary>
        public static int CreateSublot(RecordCreateSublotModel model)
        {
            // The parent's fields and scout ids are copied under the new seed lot name; its
            // section rows are not copied.
            RecordDisplayItem parent = GetRecord(GetRecordIdForSeedLotId(model.ParentSeedLotId)).Record;
            parent.SeedLot = model.SeedLot;
            // InsertRecord gives the sublot its own SeedLotId and stores the parent's Guid as
            // ParentSeedLotId.
            return InsertRecord(parent, parent.Actions, parent.Comments, model.ParentSeedLotId);
        }

        private static int GetRecordIdForSeedLotId(Guid seedLotId)
        {
            return Convert.ToInt32(Database.Scalar("select Id from Records where SeedLotId = @p0", seedLotId));
        }

        public static string GetSeedLotForRecordId(int recordId)
        {
            // The result is null when no record has the id.
            return (string)Database.Scalar("select SeedLot from Records where Id = @p0", recordId);
        }

        public static Guid GetSeedLotIdForRecordId(int recordId)
        {
            // SeedLotId is read as text and parsed, so a missing record makes the Guid constructor
            // throw.
            return new Guid((string)Database.Scalar("select SeedLotId from Records where Id = @p0", recordId));
        }

        public static List<string> GetSeedLotsForRecordIds(List<int> recordIds)
        {
            // This runs one query per id and keeps the input order.
            return recordIds.Select(GetSeedLotForRecordId).ToList();
        }

        public static IEnumerable<CategoryListItem> GetCategoryList()
        {
            return Database.Select<CategoryListItem>("select * from Categories order by Name");
        }

        /// <summary>Whether another tent of the same seed lot stands at the model's coordinates.</summary>
        public static bool TentExistsAtCoordinate(TentListItem model)
        {
            // Id <> @p2 leaves out the tent itself, so saving a tent at its own coordinates is not
            // counted as a clash.
            return Convert.ToInt32(Database.Scalar("select count(*) from Tents where SeedLotId = @p0 and Coordinates = @p1 and Id <> @p2",
                model.SeedLotId, model.Coordinates, model.Id)) > 0;
        }
        #endregion

        #region History and reports
        public static HistorySettingsModel GetHistorySettings(IPrincipal user, int recordId, DateTime? startDate, DateTime? endDate, string message, List<int> columnIds)
        {
            // Only columns whose Id is in columnIds are checked; a null list checks none.
            List<ColumnModel> columns = ColumnHelper.buildCustomerColumns();
            ColumnHelper.selectColumns(columns, columnIds);
            return new HistorySettingsModel
            {
                RecordId = recordId,
                SeedLot = GetSeedLotForRecordId(recordId),
                StartDate = startDate ?? DateTime.Today.AddYears(-1),
                EndDate = endDate ?? DateTime.Today,
                Message = message,
                Columns = columns
            };
        }

        public static HistoryModel GetHistoryFromSettings(HistorySettingsModel settings)
        {
            return new HistoryModel
            {
                RecordId = settings.RecordId,
                SeedLot = settings.SeedLot,
                Rows = GetSectionRows(new List<int> { settings.RecordId }, settings.Columns, settings.StartDate, settings.EndDate, false)
            };
        }

        public static DataReportsModel GetDataReportsModel(IPrincipal user)
        {
            return new DataReportsModel
            {
                Records = GetRecords(user, false).Records,
                ReportNames = new List<string> { "Full Report", "Customer Report" },
                StartDate = DateTime.Today.AddYears(-1),
                EndDate = DateTime.Today,
                recIdList = new List<int>()
            };
        }

        /// <summary>
        /// These columns are left out of the Details text.
        /// </summary>
        private static readonly string[] HiddenColumns = { "Id", "RecordId", "SeedLotId", "HistoryDate", "Deleted", "ClientVisible" };

        private static string KeyColumn(bool bySeedLot)
        {
            return bySeedLot ? "SeedLotId" : "RecordId";
        }

        private static string Source(string table)
        {
            // Pesticide rows get a Products column joining each product's name and rate. For
            // example, A at 2 and B with no rate give "A 2, B ".
            if (table == "Pesticides")
            {
                return "(select p.*, (select group_concat(Name || ' ' || ifnull(Rate, ''), ', ') from PesticideProducts where PesticideId = p.Id) as Products from Pesticides p)";
            }
            // Photos marked deleted are left out here too.
            return table == "Photos" ? "(select * from Photos where Deleted = 0)" : table;
        }

        /// <summary>
        /// The rows of the checked sections of the records between the dates (whole days), by seed lot and
        /// newest first; for a client, photos hidden from clients are left out.
        /// </summary>
        public static List<HistoryRowModel> GetSectionRows(IEnumerable<int> recordIds, IEnumerable<ColumnModel> columns, DateTime startDate, DateTime endDate, bool client)
        {
            var rows = new List<HistoryRowModel>();
            foreach (int recordId in recordIds)
            {
                // First throws when a record id does not exist.
                RecordListItem record = Database.Select<RecordListItem>("select Id, SeedLotId, SeedLot from Records where Id = @p0", recordId).First();
                foreach (ColumnModel column in columns.Where(c => c.Checked))
                {
                    // column.Id is the position in Sections, as buildCustomerColumns numbers them.
                    var section = ColumnHelper.Sections[column.Id];
                    // The range is half-open over whole days: start at its midnight, and end
                    // before midnight of the day after endDate, so rows at any time on the end
                    // date count.
                    string sql = "select * from " + Source(section.Table) + " where " + KeyColumn(section.BySeedLot) + " = @p0 and HistoryDate >= @p1 and HistoryDate < @p2";
                    foreach (var row in Database.SelectRows(sql, section.BySeedLot ? (object)record.SeedLotId : recordId, startDate.Date, endDate.Date.AddDays(1)))
                    {
                        // Only rows that have a ClientVisible column set to 0 are skipped;
                        // sections without that column are not affected.
                        if (client && row.Any(v => v.Key == "ClientVisible" && Convert.ToInt64(v.Value) == 0))
                        {
                            continue;
                        }
                        rows.Add(new HistoryRowModel
                        {
                            SeedLot = record.SeedLot,
                            Section = column.Name,
                            Date = DateTime.Parse(row.First(v => v.Key == "HistoryDate").Value.ToString(), CultureInfo.InvariantCulture),
                            Details = string.Join("; ", row.Where(v => !HiddenColumns.Contains(v.Key) && !string.IsNullOrEmpty(Convert.ToString(v.Value)))
                                .Select(v => v.Key + ": " + v.Value))
                        });
                    }
                }
            }
            // The sort spans all records: seed lot ascending, then newest first.
            return rows.OrderBy(r => r.SeedLot).ThenByDescending(r => r.Date).ToList();
        }
        #endregion

        #region Sections of a record
        private static List<T> GetRows<T>(string table, int recordId) where T : new()
        {
            // Sections keyed by record come back newest first.
            return Database.Select<T>("select * from " + table + " where RecordId = @p0 order by HistoryDate desc", recordId);
        }

        private static T GetRow<T>(string table, int id) where T : new()
        {
            return Database.Select<T>("select * from " + table + " where Id = @p0", id).FirstOrDefault();
        }

        /// <summary>Inserts the row when its Id is 0, else updates it.</summary>
        private static int SaveRow(string table, RecordSectionModel model)
        {
            // For a new row, whatever Insert returns is stored as model.Id and returned; otherwise
            // Update's result is returned.
            return model.Id == 0 ? (model.Id = Database.Insert(table, model)) : Database.Update(table, model);
        }

        private static int DeleteRow(string table, int id)
        {
            return Database.Execute("delete from " + table + " where Id = @p0", id);
        }

        public static List<WeedModel> GetWeedsForRecord(int recordId) { return GetRows<WeedModel>("Weeds", recordId); }
        public static WeedModel GetWeed(int id) { return GetRow<WeedModel>("Weeds", id); }
        public static int SaveWeed(WeedModel model) { return SaveRow("Weeds", model); }
        public static int DeleteWeed(int id) { return DeleteRow("Weeds", id); }

        public static List<WeedModel> GetPreWeedsForRecord(int recordId) { return GetRows<WeedModel>("PreWeeds", recordId); }
        public static WeedModel GetPreWeed(int id) { return GetRow<WeedModel>("PreWeeds", id); }
        public static int SavePreWeed(WeedModel model) { return SaveRow("PreWeeds", model); }
        public static int DeletePreWeed(int id) { return DeleteRow("PreWeeds", id); }

        public static List<InsectModel> GetInsectsForRecord(int recordId) { return GetRows<InsectModel>("Insects", recordId); }
        public static InsectModel GetInsect(int id) { return GetRow<InsectModel>("Insects", id); }
        public static int SaveInsect(InsectModel model) { return SaveRow("Insects", model); }
        public static int DeleteInsect(int id) { return DeleteRow("Insects", id); }

        public static List<DiseaseModel> GetDiseasesForRecord(int recordId) { return GetRows<DiseaseModel>("Diseases", recordId); }
        public static DiseaseModel GetDisease(int id) { return GetRow<DiseaseModel>("Diseases", id); }
        public static int SaveDisease(DiseaseModel model) { return SaveRow("Diseases", model); }
        public static int DeleteDisease(int id) { return DeleteRow("Diseases", id); }

        public static List<IsolationModel> GetIsolationsForRecord(int recordId) { return GetRows<IsolationModel>("Isolations", recordId); }
        public static IsolationModel GetIsolation(int id) { return GetRow<IsolationModel>("Isolations", id); }
        public static int SaveIsolation(IsolationModel model) { return SaveRow("Isolations", model); }
        public static int DeleteIsolation(int id) { return DeleteRow("Isolations", id); }

        public static List<RotationModel> GetRotationsForRecord(int recordId) { return GetRows<RotationModel>("Rotations", recordId); }
        public static RotationModel GetRotation(int id) { return GetRow<RotationModel>("Rotations", id); }
        public static int SaveRotation(RotationModel model) { return SaveRow("Rotations", model); }
        public static int DeleteRotation(int id) { return DeleteRow("Rotations", id); }

        public static List<FertilizerModel> GetFertilizersForRecord(int recordId) { return GetRows<FertilizerModel>("Fertilizers", recordId); }
        public static FertilizerModel GetFertilizer(int id) { return GetRow<FertilizerModel>("Fertilizers", id); }
        public static int SaveFertilizer(FertilizerModel model) { return SaveRow("Fertilizers", model); }
        public static int DeleteFertilizer(int id) { return DeleteRow("Fertilizers", id); }

        public static List<TrackLogModel> GetTrackLogsForRecord(int recordId) { return GetRows<TrackLogModel>("TrackLogs", recordId); }
        public static TrackLogModel GetTrackLog(int id) { return GetRow<TrackLogModel>("TrackLogs", id); }
        public static int SaveTrackLog(TrackLogModel model) { return SaveRow("TrackLogs", model); }
        public static int DeleteTrackLog(int id) { return DeleteRow("TrackLogs", id); }

        public static List<PesticideModel> GetPesticidesForRecord(int recordId)
        {
            List<PesticideModel> pesticides = GetRows<PesticideModel>("Pesticides", recordId);
            // Each pesticide fills its products with one more query.
            pesticides.ForEach(FillProducts);
            return pesticides;
        }

        public static PesticideModel GetPesticide(int id)
        {
            PesticideModel pesticide = GetRow<PesticideModel>("Pesticides", id);
            // GetRow gives null when no row matches, so products are filled only for a found
            // pesticide.
            if (pesticide != null)
            {
                FillProducts(pesticide);
            }
            return pesticide;
        }

        private static void FillProducts(PesticideModel pesticide)
        {
            // Ordering by Id keeps the products in the order they were saved.
            pesticide.Products = Database.Select<ProductModel>("select Name, Rate from PesticideProducts where PesticideId = @p0 order by Id", pesticide.Id);
        }

        /// <summary>Saves the pesticide and puts its products (those with a name) in place of the old ones.</summary>
        public static int SavePesticide(PesticideModel model)
        {
            // SaveRow runs first so that a new pesticide has its Id before products are written
            // under it.
            int result = SaveRow("Pesticides", model);
            // The old products are replaced. Entries with blank names are dropped, and a null list
            // leaves none.
            Database.Execute("delete from PesticideProducts where PesticideId = @p0", model.Id);
            foreach (ProductModel product in (model.Products ?? new List<ProductModel>()).Where(p => !string.IsNullOrWhiteSpace(p.Name)))
            {
                Database.Execute("insert into PesticideProducts (PesticideId, Name, Rate) values (@p0, @p1, @p2)", model.Id, product.Name, product.Rate);
            }
            return result;
        }

        public static int DeletePesticide(int id)
        {
            // The products are deleted before their pesticide row.
            Database.Execute("delete from PesticideProducts where PesticideId = @p0", id);
            return DeleteRow("Pesticides", id);
        }
        #endregion
    }
}
