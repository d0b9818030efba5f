/*
 * View models for the record pages: list rows and lists with an archived flag and a message, the
 * create form with its scout choices, the display and edit views that add keys, notes, names and
 * photos to the create fields, the sublot form, and history and customer-report settings with
 * their section columns. RecordDisplayItem derives from RecordCreateModel, so one set of form
 * fields serves create, display and edit. List properties with an initializer start empty; the
 * others stay null until a caller fills them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Common
{
    public class RecordListItem
    {
        public int Id { get; set; }
        public Guid SeedLotId { get; set; }
        public string SeedLot { get; set; }
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public bool Archived { get; set; }
    }

    public class RecordListModel
    {
        public List<RecordListItem> Records { get; set; } = new List<RecordListItem>();
        public bool Archived { get; set; }
        public string Message { get; set; }
    }

    public class RecordCreateModel
    {
        [Required]
        public string SeedLot { get; set; }

        [Display(Name = "Client")]
        public string ClientId { get; set; }

        /// <summary>
        /// Non-nullable, so a form that posts no category binds 0 rather than null.
        /// </summary>
        [Display(Name = "Category")]
        public int CategoryId { get; set; }

        public string ParentLineCodeMale { get; set; }
        public string ParentLineCodeFemale { get; set; }
        public string ParentLotNumMale { get; set; }
        public string ParentLotNumFemale { get; set; }

        /// <summary>
        /// Posted as one ScoutIdList field per ticked scout, which the default model binder gathers
        /// into this list; ScoutNames holds the scouts the form offers.
        /// </summary>
        public List<int> ScoutIdList { get; set; } = new List<int>();
        public List<ScoutListItem> ScoutNames { get; set; } = new List<ScoutListItem>();
    }

    /// <summary>
    /// Adds hidden Id and SeedLotId so both keys round-trip through an edit post, plus multiline
    /// notes, display names and photos.
    /// </summary>
    public class RecordDisplayItem : RecordCreateModel
    {
        [HiddenInput(DisplayValue = false)]
        public int Id { get; set; }

        [HiddenInput(DisplayValue = false)]
        public Guid SeedLotId { get; set; }

        [DataType(DataType.MultilineText)]
        public string Actions { get; set; }

        [DataType(DataType.MultilineText)]
        public string Comments { get; set; }

        public string ClientName { get; set; }
        public string CategoryName { get; set; }
        public List<PhotoListItem> Photos { get; set; } = new List<PhotoListItem>();
    }

    public class RecordDisplayModel
    {
        public RecordDisplayItem Record { get; set; }
    }

    /// <summary>
    /// Declares nothing of its own; it carries the same Record as RecordDisplayModel under a
    /// separate type.
    /// </summary>
    public class RecordEditModel : RecordDisplayModel
    {
    }

    public class RecordCreateSublotModel
    {
        [HiddenInput(DisplayValue = false)]
        public Guid ParentSeedLotId { get; set; }

        [Display(Name = "Parent Seed Lot")]
        public string ParentSeedLot { get; set; }

        [Required]
        [Display(Name = "New Seed Lot")]
        public string SeedLot { get; set; }
    }

    /// <summary>One section of a record, as a history or report column.</summary>
    public class ColumnModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }

    public class HistoryRowModel
    {
        public string SeedLot { get; set; }
        public DateTime Date { get; set; }
        public string Section { get; set; }
        public string Details { get; set; }
    }

    public class HistorySettingsModel
    {
        public int RecordId { get; set; }
        public string SeedLot { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Not initialized, so null until the caller supplies the section columns.
        /// </summary>
        public List<ColumnModel> Columns { get; set; }
    }

    public class HistoryModel
    {
        public int RecordId { get; set; }
        public string SeedLot { get; set; }
        public List<HistoryRowModel> Rows { get; set; }
    }

    public class DataReportsModel
    {
        /// <summary>
        /// None of these lists is initialized; each is null until set.
        /// </summary>
        public List<RecordListItem> Records { get; set; }
        public List<string> ReportNames { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<int> recIdList { get; set; }
        public string filterCategory { get; set; }
        public string filterClient { get; set; }
    }

    public class CustomerReportModel
    {
        /// <summary>
        /// The parameterless constructor lets the MVC default model binder create this model from a
        /// request.
        /// </summary>
        public CustomerReportModel()
        {
        }

        /// <summary>
        /// Copies the report choices; Columns and RecNames are not set here and stay null.
        /// </summary>
        public CustomerReportModel(string repName, List<int> recIdList, DateTime startDate, DateTime endDate, string filterCategory, string filterClient)
        {
            RepName = repName;
            RecIdList = recIdList;
            StartDate = startDate;
            EndDate = endDate;
            FilterCategory = filterCategory;
            FilterClient = filterClient;
        }

        public string RepName { get; set; }
        public List<int> RecIdList { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string FilterCategory { get; set; }
        public string FilterClient { get; set; }
        public List<ColumnModel> Columns { get; set; }
        public List<string> RecNames { get; set; }
    }
}
