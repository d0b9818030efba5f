using System;
using System.Collections.Generic;
using System.Linq;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.DataAccess;
using Mono.Data.Sqlite;

namespace ca.PriveRen.BraleRix.BusinessLogic
{
    /// <summary>The rows of one section table that hang on a seed lot.</summary>
    public class ListHelper<T> where T : SeedLotSectionModel, new()
    {
        private readonly string table;

        public ListHelper(string table)
        {
            this.table = table;
        }

        /// <summary>The rows of the record's seed lot, newest first (photos marked deleted left out).</summary>
        public List<T> GetRecords(int recordId)
        {
            string deleted = table == "Photos" ? " and Deleted = 0" : "";
            return Database.Select<T>("select * from " + table + " where SeedLotId = @p0" + deleted + " order by HistoryDate desc",
                RecordFactory.GetSeedLotIdForRecordId(recordId));
        }

        public T GetById(Guid id)
        {
            return Database.Select<T>("select * from " + table + " where Id = @p0", id).FirstOrDefault();
        }

        /// <summary>Inserts the item when its Id is Guid.Empty, else updates it.</summary>
        public int Save(T item, SqliteTransaction transaction = null)
        {
            if (item.Id == Guid.Empty)
            {
                item.Id = Guid.NewGuid();
                return Database.Insert(table, item, transaction);
            }
            return Database.Update(table, item, transaction);
        }

        public int Delete(Guid id)
        {
            return Database.Execute("delete from " + table + " where Id = @p0", id);
        }
    }
}
