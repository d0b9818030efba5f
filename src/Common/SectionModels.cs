/*
 * Models for the rows of each scouting section. Rows under RecordSectionModel are keyed by an int
 * Id and RecordId that ScaffoldColumn(false) keeps out of generated forms, so such a form does not
 * post them; rows under SeedLotSectionModel are keyed by a Guid Id and SeedLotId that HiddenInput
 * renders as hidden fields, so they post back with the form. Both label HistoryDate as Date; where
 * DisplayNameMetaDataProvider is the metadata provider, other properties get labels split from
 * their names, so WeedName reads as Weed Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Common
{
    /// <summary>A row of a section that hangs on a record. The keys come from the route
    /// (records/{controller}/{action}/{recordId}/{isFromEdit}/{id}).</summary>
    public abstract class RecordSectionModel
    {
        [ScaffoldColumn(false)]
        public int Id { get; set; }

        [ScaffoldColumn(false)]
        public int RecordId { get; set; }

        /// <summary>
        /// Unlike the seed lot sections there is no initializer, so a new model's date is
        /// DateTime.MinValue until one is bound or set.
        /// </summary>
        [Display(Name = "Date")]
        public DateTime HistoryDate { get; set; }
    }

    /// <summary>A row of a section that hangs on a seed lot.</summary>
    public abstract class SeedLotSectionModel
    {
        [HiddenInput(DisplayValue = false)]
        public Guid Id { get; set; }

        [HiddenInput(DisplayValue = false)]
        public Guid SeedLotId { get; set; }

        /// <summary>
        /// Starts at today's date at midnight, so a new seed lot row's form opens on the current
        /// day.
        /// </summary>
        [Display(Name = "Date")]
        public DateTime HistoryDate { get; set; } = DateTime.Today;
    }

    public class WeedModel : RecordSectionModel
    {
        public string WeedName { get; set; }
        public string Density { get; set; }
        public string Comments { get; set; }
    }

    public class InsectModel : RecordSectionModel
    {
        public string InsectName { get; set; }
        public string Severity { get; set; }
        public string Comments { get; set; }
    }

    public class DiseaseModel : RecordSectionModel
    {
        public string DiseaseName { get; set; }
        public string Severity { get; set; }
        public string Comments { get; set; }
    }

    public class IsolationModel : RecordSectionModel
    {
        public string AdjacentCrop { get; set; }
        public string Distance { get; set; }
        public string Comments { get; set; }
    }

    public class RotationModel : RecordSectionModel
    {
        public string Crop { get; set; }
        public string Comments { get; set; }
    }

    public class FertilizerModel : RecordSectionModel
    {
        public string Product { get; set; }
        public string Rate { get; set; }
        public string Comments { get; set; }
    }

    public class ProductModel
    {
        public string Name { get; set; }
        public string Rate { get; set; }
    }

    public class PesticideModel : RecordSectionModel
    {
        public string Comments { get; set; }
        public List<ProductModel> Products { get; set; } = new List<ProductModel>();
    }

    public class TrackLogModel : RecordSectionModel
    {
        public string ScoutName { get; set; }

        /// <summary>"lat,lng;lat,lng…"</summary>
        public string Points { get; set; }

        public string Comments { get; set; }
    }

    public class HerbicideDriftListItem : SeedLotSectionModel
    {
        public string Herbicide { get; set; }
        public string Severity { get; set; }
        public string Comments { get; set; }
    }

    public class RogueingOTListItem : SeedLotSectionModel
    {
        /// <summary>
        /// An int, so a posted value that is not a whole number fails model binding and is reported
        /// as a model error.
        /// </summary>
        public int PlantCount { get; set; }
        public string Comments { get; set; }
    }

    public class RogueingVolunteerCanolaListItem : SeedLotSectionModel
    {
        public int PlantCount { get; set; }
        public string Comments { get; set; }
    }

    public class RogueingWeedListItem : SeedLotSectionModel
    {
        public string WeedName { get; set; }
        public int PlantCount { get; set; }
        public string Comments { get; set; }
    }

    public class TentListItem : SeedLotSectionModel
    {
        /// <summary>"x,y"</summary>
        public string Coordinates { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    /// The only seed lot section that also carries RecordId; FilePath is a hidden field so the
    /// stored path survives an edit post, and Deleted is left out of generated forms.
    /// </summary>
    public class PhotoListItem : SeedLotSectionModel
    {
        [HiddenInput(DisplayValue = false)]
        public int RecordId { get; set; }

        [HiddenInput(DisplayValue = false)]
        public string FilePath { get; set; }

        public string Caption { get; set; }
        public bool ClientVisible { get; set; }

        [ScaffoldColumn(false)]
        public bool Deleted { get; set; }

        /// <summary>
        /// These names differ from RecordCreateModel's ParentLineCode and ParentLotNum properties,
        /// so Database.Select, which matches by property name, will not fill them from columns
        /// named like those.
        /// </summary>
        public string MaleLineCode { get; set; }
        public string FemaleLineCode { get; set; }
        public string MaleLotNumber { get; set; }
        public string FemaleLotNumber { get; set; }
    }
}
