/*
 * Lists, edits and deletes the weed entries of a record through RecordFactory, with each entry
 * keyed by an int id. Every action carries recordId and isFromEdit, which tie the "Weeds" title,
 * the view bag and the redirects back to Index to the same record. Any of Admin, User or Client
 * may view the list, but changes need Admin.
 */
using ca.PriveRen.BraleRix.Common;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    using ca.PriveRen.BraleRix.BusinessLogic;

    public class WeedsController : RecordListBaseController
    {
        private void FillViewBag(int recordId, bool isFromEdit)
        {
            base.FillViewBag(recordId, isFromEdit, "Weeds");
        }
        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);
            List<WeedModel> modelList = RecordFactory.GetWeedsForRecord(recordId);

            return View(modelList);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id)
        {
            FillViewBag(recordId, isFromEdit);
            if (id != null)
            {
                // id is known to be non-null here, so the 0 fallback is never taken.
                WeedModel model = RecordFactory.GetWeed(id ?? 0);
                return View(model);

            }
            // A null model gives a blank form for a new weed entry.
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id, WeedModel model)
        {

            // Only the failing path refills the view bag, because a successful save redirects to
            // Index.
            if (ModelState.IsValid)
            {
                RecordFactory.SaveWeed(model);
                return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });
            }

            FillViewBag(recordId, isFromEdit);
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, int id)
        {

            RecordFactory.DeleteWeed(id);
            return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });

        }
    }
}
