/*
 * Covers the isolation entries of a record: listing them, opening one for editing, saving it and
 * deleting it, all via RecordFactory. Successful saves and deletes redirect to Index with the same
 * recordId and isFromEdit. An invalid save refills the ViewBag and redisplays the posted model.
 */
#region

using System;
using ca.PriveRen.BraleRix.BusinessLogic;
using System.Web;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.Common;

#endregion

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class IsolationsController : RecordListBaseController
    {
        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);

            var results = RecordFactory.GetIsolationsForRecord(recordId);

            return View(results);
        }

        [Authorize(Roles = "Admin")]
        // GET: /Information/Edit/5

        public ActionResult Edit(int recordId, bool isFromEdit, int? id)
        {
            FillViewBag(recordId, isFromEdit);

            // Without an id, the view receives null and shows an empty form for a new isolation.
            return View(id != null ? RecordFactory.GetIsolation((int) id) : null);
        }

        [Authorize(Roles = "Admin")]
        //
        // POST: /Information/Edit/5

        [HttpPost]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id, IsolationModel model)
        {
            if (ModelState.IsValid)
            {
                RecordFactory.SaveIsolation(model);
                // Redirecting after the save keeps a browser refresh on the list from reposting
                // the form.
                return RedirectToAction("Index", new {recordId, isFromEdit});
            }

            // if reach this far, something is wrong; get the drop downs for the viewbag
            FillViewBag(recordId, isFromEdit);

            return View(model);
        }

        [Authorize(Roles = "Admin")]
        // /Information/Delete/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, int id)
        {
            // The anti-forgery token and a non-nullable id must both be present in the post before
            // this runs.
            RecordFactory.DeleteIsolation(id);

            return RedirectToAction("Index", new {recordId, isFromEdit});
        }

        private void FillViewBag(int recordId, bool isFromEdit)
        {
            // The only thing specific to this controller here is the label handed to the inherited
            // overload.
            FillViewBag(recordId, isFromEdit, "Isolations");
        }
    }
}
