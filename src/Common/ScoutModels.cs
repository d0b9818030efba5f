/*
 * Scout and scout-bundle models and the list model that holds both. Name and DeviceId must be
 * posted, Id travels in a hidden field, and ScaffoldColumn(false) leaves Active and ScoutIds out
 * of generated editors and displays.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Common
{
    public class ScoutListItem
    {
        [HiddenInput(DisplayValue = false)]
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string DeviceId { get; set; }

        [ScaffoldColumn(false)]
        public bool Active { get; set; }
    }

    public class ScoutBundleListItem
    {
        [HiddenInput(DisplayValue = false)]
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        /// <summary>The bundle's scout ids as a comma list.</summary>
        [ScaffoldColumn(false)]
        public string ScoutIds { get; set; }
    }

    public class ScoutListModel
    {
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public List<ScoutListItem> Scouts { get; set; } = new List<ScoutListItem>();
        public List<ScoutBundleListItem> Bundles { get; set; } = new List<ScoutBundleListItem>();
        public bool InActive { get; set; }
        public string Message { get; set; }
    }
}
