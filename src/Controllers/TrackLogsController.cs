/*
 * Lists, edits, maps and deletes the track logs of a record, shown under the title "Field Walks",
 * through RecordFactory with int ids. recordId and isFromEdit tie the view bag and the redirects
 * back to Index to the same record. ViewOnMap loads one log for its own view but does not fill the
 * view bag. Any of Admin, User or Client may view the list, while editing, mapping and deleting
 * need Admin.
 */
using ca.PriveRen.BraleRix.Common;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    using ca.PriveRen.BraleRix.BusinessLogic;

    public class TrackLogsController : RecordListBaseController
    {
        private void FillViewBag(int recordId, bool isFromEdit)
        {
            base.FillViewBag(recordId, isFromEdit, "Field Walks");
        }
        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);
            List<TrackLogModel> modelList = RecordFactory.GetTrackLogsForRecord(recordId);

            return View(modelList);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id)
        {
            FillViewBag(recordId, isFromEdit);
            if (id != null)
            {
                // id has already been checked for null, so the 0 fallback is not reached.
                TrackLogModel model = RecordFactory.GetTrackLog(id ?? 0);
                return View(model);

            }
            // With no id the view gets a null model, which serves as the form for a new log.
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id, TrackLogModel model)
        {

            // The view bag is refilled only when the form must be shown again. A successful save
            // redirects to Index.
            if (ModelState.IsValid)
            {
                RecordFactory.SaveTrackLog(model);
                return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });
            }

            FillViewBag(recordId, isFromEdit);
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult ViewOnMap(int recordId, bool isFromEdit, int? id)
        {

            // Without an id the map view renders with no model.
            if (id != null)
            {
                TrackLogModel model = RecordFactory.GetTrackLog(id ?? 0);
                return View(model);

            }
            return View();
        }

        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, int id)
        {

            RecordFactory.DeleteTrackLog(id);
            return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });

        }
    }
}
