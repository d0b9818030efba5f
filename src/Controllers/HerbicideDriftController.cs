/*
 * Lists, edits and deletes herbicide drift items for a record. Items are keyed by Guid rather than
 * int, and all storage goes through RecordFactory.HerbicideDriftListHelper. Edit starts from a
 * blank item tied to the record's seed lot and swaps in the stored item only when one is found.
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
    public class HerbicideDriftController : RecordListBaseController
    {
        private void FillViewBag(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit, "Herbicide Drifts");
        }

        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);

            var results = RecordFactory.HerbicideDriftListHelper.GetRecords(recordId);

            return View(results);
        }

        [Authorize(Roles = "Admin")]
        // GET: /Information/Edit/GUID

        public ActionResult Edit(int recordId, bool isFromEdit, Guid? id)
        {
            FillViewBag(recordId, isFromEdit);

            // The default item is built before any lookup, so both the create case and an
            // unmatched id get the record's seed lot id.
            var model = new HerbicideDriftListItem {SeedLotId = RecordFactory.GetSeedLotIdForRecordId(recordId)};

            if (id == null)
                return View(model);

            var item = RecordFactory.HerbicideDriftListHelper.GetById((Guid) id);

            // An id that matches nothing falls back to the blank item instead of passing null to
            // the view.
            return item == null ? View(model) : View(item);
        }

        [Authorize(Roles = "Admin")]
        //
        // POST: /Information/Edit/GUID

        [HttpPost]
        public ActionResult Edit(int recordId, bool isFromEdit, Guid? id, HerbicideDriftListItem model)
        {
            if (ModelState.IsValid)
            {
                RecordFactory.HerbicideDriftListHelper.Save(model);
                return RedirectToAction("Index", new {recordId, isFromEdit});
            }

            // if reach this far, something is wrong; get the drop downs for the viewbag
            FillViewBag(recordId, isFromEdit);

            // Invalid input returns the posted item with its errors after the ViewBag refill.
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        // /Information/Delete/GUID

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, Guid id)
        {
            // The Guid id is non-nullable, so a request without it fails to bind before anything
            // is deleted.
            RecordFactory.HerbicideDriftListHelper.Delete(id);

            // Now get back to the list
            return RedirectToAction("Index", new {recordId, isFromEdit});
        }
    }
}
