/*
 * Checks that a client user owns a record and fills the shared view data for record list pages.
 * FillViewBag runs the check first, then looks up the record's seed lot name and stores it with
 * the record id, edit flag and role flags.
 */
using ca.PriveRen.BraleRix.BusinessLogic;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    /// <summary>
    /// Base controller used by the record list controllers to check access and fill the shared view data.
    /// </summary>
    public class RecordListBaseController : Controller
    {
        protected virtual void FillViewBag(int recordId, bool isFromEdit, string titlePrefix)
        {
            // A failed check redirects and ends the response, so the lines below do not run.
            CheckPermission(recordId);

            string seedLotName = RecordFactory.GetSeedLotForRecordId(recordId);

            ViewBag.RecordId = recordId;
            ViewBag.IsFromEdit = isFromEdit;
            ViewBag.IsAdmin = User.IsInRole("Admin");
            ViewBag.IsClient = User.IsInRole("Client");
            ViewBag.SideBarTitle = string.Format("{0} for {1}", titlePrefix, seedLotName);
            ViewBag.SeedLot = seedLotName;            
        }

        private void CheckPermission(int recordId)
        {
            // Only users in the Client role are checked for ownership; everyone else passes.
            if (User.IsInRole("Client") && !RecordFactory.UserOwnsReport(recordId, User.Identity.Name))
            {
                Response.Redirect(Url.Action("Index", "Records", new { reason = "You do not own the record specified" }), true);
            }
        }
    }
}
