/*
 * Lists, edits and deletes weed rogueing entries for a record through
 * RecordFactory.RogueingWeedListHelper, with each entry keyed by a Guid. Every action carries
 * recordId and isFromEdit, which tie the view bag and the redirects back to Index to the same
 * record. Any of Admin, User or Client may view the list, but changes need Admin.
 */
using ca.PriveRen.BraleRix.Common;
using System.Collections.Generic;
using System.Web.Mvc;

using ca.PriveRen.BraleRix.BusinessLogic;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class RogueingWeedController : RecordListBaseController
    {
        private void FillViewBag(int recordId, bool isFromEdit)
        {
            base.FillViewBag(recordId, isFromEdit, "Weed Rogueing");
        }
        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);
            List<RogueingWeedListItem> modelList = RecordFactory.RogueingWeedListHelper.GetRecords(recordId);

            return View(modelList);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, System.Guid? id)
        {
            FillViewBag(recordId, isFromEdit);
            // A new entry starts with the seed lot id looked up from recordId, so the form already
            // holds its seed lot. If an existing entry is found, it replaces this object entirely.
            RogueingWeedListItem model = new RogueingWeedListItem() { SeedLotId = RecordFactory.GetSeedLotIdForRecordId(recordId) };
            if (id != null)
            {
                RogueingWeedListItem record = RecordFactory.RogueingWeedListHelper.GetById((System.Guid)id);
                // An id that matches nothing falls back to the new-entry model and not to null, so
                // the view still opens as a blank form tied to the record's seed lot.
                if (record != null)
                {
                    model = record;
                }
            }

            return View(model);
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, System.Guid? id, RogueingWeedListItem model)
        {

            // Only an invalid model refills the view bag, because the success path redirects and
            // needs none.
            if (ModelState.IsValid)
            {
                RecordFactory.RogueingWeedListHelper.Save(model);
                return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });
            }

            FillViewBag(recordId, isFromEdit);
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, System.Guid id)
        {

            // Deletes by Guid alone. recordId and isFromEdit are used only to build the redirect
            // back to the list.
            RecordFactory.RogueingWeedListHelper.Delete(id);
            return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });

        }
    }
}
