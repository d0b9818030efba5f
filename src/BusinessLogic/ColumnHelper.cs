using System.Collections.Generic;
using System.Linq;
using ca.PriveRen.BraleRix.Common;

namespace ca.PriveRen.BraleRix.BusinessLogic
{
    /// <summary>The sections of a record, as the columns of history and reports.</summary>
    public static class ColumnHelper
    {
        /// <summary>Each section's name, its table and whether its rows hang on the seed lot (else on the record).</summary>
        public static readonly (string Name, string Table, bool BySeedLot)[] Sections =
        {
            ("Weeds", "Weeds", false), ("Pre-Weeds", "PreWeeds", false), ("Insects", "Insects", false),
            ("Diseases", "Diseases", false), ("Isolations", "Isolations", false), ("Crop Rotations", "Rotations", false),
            ("Fertilizers", "Fertilizers", false), ("Pesticides", "Pesticides", false), ("Field Walks", "TrackLogs", false),
            ("Herbicide Drifts", "HerbicideDrifts", true), ("Off-Type Rogueing", "RogueingOT", true),
            ("Volunteer Canola Rogueing", "RogueingVolunteerCanola", true), ("Weed Rogueing", "RogueingWeeds", true),
            ("Tents", "Tents", true), ("Photos", "Photos", true)
        };

        public static List<ColumnModel> buildCustomerColumns()
        {
            return Sections.Select((s, i) => new ColumnModel { Id = i, Name = s.Name }).ToList();
        }

        public static void selectColumns(List<ColumnModel> columns, List<int> ids)
        {
            foreach (var column in columns)
            {
                column.Checked = ids != null && ids.Contains(column.Id);
            }
        }
    }
}
