/*
 * Serves the list, edit and delete pages for the pre-weed entries of one record, calling
 * RecordFactory for every read and write. Each action takes recordId and isFromEdit so that the
 * view bag and every redirect stay on the same record. Index lists the entries, and the GET Edit
 * opens an existing entry or an empty form. The POST Edit saves and returns to Index, and Delete
 * removes an entry by int id and then returns. Any of Admin, User or Client may view the list, but
 * changes need Admin.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.Common;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    using ca.PriveRen.BraleRix.BusinessLogic;

    public class PreWeedsController : RecordListBaseController
    {
        /// <summary>
        /// Passes the fixed title "Pre-Weeds" along with the record context to the base class
        /// helper.
        /// </summary>
        private void FillViewBag(int recordId, bool isFromEdit)
        {
            base.FillViewBag(recordId, isFromEdit, "Pre-Weeds");
        }
        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);
            List<WeedModel> modelList = RecordFactory.GetPreWeedsForRecord(recordId);

            return View(modelList);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id)
        {
            FillViewBag(recordId, isFromEdit);
            if (id != null)
            {
                // id is already known to be non-null here, so the 0 fallback is never used.
                WeedModel model = RecordFactory.GetPreWeed(id ?? 0);
                return View(model);

            }
            // When no id is given the view gets a null model, which gives a blank form for a new
            // entry.
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id, WeedModel model)
        {

            // Only the failing path fills the view bag, because a successful save redirects
            // instead of showing the form.
            if (ModelState.IsValid)
            {
                RecordFactory.SavePreWeed(model);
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

            RecordFactory.DeletePreWeed(id);
            return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });

        }
    }
}
