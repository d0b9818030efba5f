/*
 * Lists, edits and deletes the volunteer canola rogueing entries of a record, through
 * RecordFactory.RogueingVCListHelper. Every action carries recordId and isFromEdit through to its
 * redirects. Rendered views get the base class ViewBag setup with the title "Volunteer Canola
 * Rogueing". Clients may view the list, but only admins can edit or delete.
 */
using System;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.BusinessLogic;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class RogueingVolunteerCanolaController : RecordListBaseController
    {
        #region Private Methods

        private void FillViewBag(int recordId, bool isFromEdit)
        {
            base.FillViewBag(recordId, isFromEdit, "Volunteer Canola Rogueing");
        }

        #endregion

        #region Public Methods
        [Authorize(Roles="Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit);

            var model = RecordFactory.RogueingVCListHelper.GetRecords(recordId);

            return View(model);
        }

        // GET: /Edit/
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, Guid? id)
        {
            FillViewBag(recordId, isFromEdit);

            // The new entry form starts with the seed lot id looked up from the record. An id that
            // matches no entry falls back to this blank form instead of failing.
            var model = new RogueingVolunteerCanolaListItem
            {
                SeedLotId = RecordFactory.GetSeedLotIdForRecordId(recordId)
            };

            if (id != null)
            {
                var item = RecordFactory.RogueingVCListHelper.GetById((Guid)id);
                if (item == null)
                    return View(model);

                return View(item);
            }

            return View(model);
        }

        // POST: /Edit/
        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, Guid? id, RogueingVolunteerCanolaListItem model)
        {
            // A valid entry is saved and the user returns to the list. An invalid one is
            // redisplayed after the ViewBag has been rebuilt.
            if (ModelState.IsValid)
            {
                RecordFactory.RogueingVCListHelper.Save(model);
                return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });
            }

            FillViewBag(recordId, isFromEdit);

            return View(model);
        }
        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, Guid id)
        {
            // The entry is removed by its own Guid. recordId and isFromEdit only steer the
            // redirect back to the list.
            RecordFactory.RogueingVCListHelper.Delete(id);

            return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });
        }
        #endregion
    }
}
