/*
 * Lists, shows, edits and deletes the tents of a record through RecordFactory.TentListHelper, with
 * each tent keyed by a Guid. Besides the shared recordId and isFromEdit context, it puts
 * isFromCurrent in the view bag. Only Details takes that flag from the request; the other actions
 * set it to false. Before saving, the POST Edit checks an optional Coordinates string: it must
 * hold two integers, neither above 10, at a position not already taken by a tent.
 */
using ca.PriveRen.BraleRix.Common;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    using ca.PriveRen.BraleRix.BusinessLogic;

    public class TentController : RecordListBaseController
    {
        /// <summary>
        /// Sets the extra isFromCurrent flag after the base helper has filled the shared record
        /// context and the "Tents" title.
        /// </summary>
        private void FillViewBag(int recordId, bool isFromEdit, bool isFromCurrent)
        {
            base.FillViewBag(recordId, isFromEdit, "Tents");
            ViewBag.isFromCurrent = isFromCurrent;
        }
        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit, false);
            List<TentListItem> modelList = RecordFactory.TentListHelper.GetRecords(recordId);

            return View(modelList);
        }

        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Details(System.Guid tentId, int recordId, bool isFromEdit, bool isFromCurrent)
        {
            FillViewBag(recordId, isFromEdit, isFromCurrent);
            TentListItem model = RecordFactory.TentListHelper.GetById(tentId);
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, System.Guid? id)
        {
            FillViewBag(recordId, isFromEdit, false);

            // A new tent starts with the seed lot id of the record. If the id names an existing
            // tent, that tent replaces this object.
            TentListItem model = new TentListItem() { SeedLotId = RecordFactory.GetSeedLotIdForRecordId(recordId) };
            if (id != null)
            {
                TentListItem tent = RecordFactory.TentListHelper.GetById((System.Guid)id);
                if (tent != null)
                {
                    model = tent;
                }
            }

            return View(model);
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, System.Guid? id, TentListItem model)
        {
            // Coordinates are optional. When they are null, all three coordinate checks are
            // skipped.
            if (model.Coordinates != null)
            {
                string[] coordSplit = model.Coordinates.Split(',');
                int x = 0;
                int y = 0;
                // The input must split into exactly two parts that each parse as an int after
                // trimming. For example, " 3, 7" passes, while "3,7,1" or "a,7" adds the malformed
                // error.
                if (coordSplit.Count() != 2 || !int.TryParse(coordSplit[0].Trim(), out x) || !int.TryParse(coordSplit[1].Trim(), out y))
                {
                    ModelState.AddModelError("CoordinateMalformed", "The Coordinates field must be Integer,Integer format!");
                }
                else
                {
                    // Rewrites valid input in a compact form, so " 3, 7" is stored as "3,7".
                    model.Coordinates = x.ToString() + "," + y.ToString();
                }
                // This check runs even after a parse error, using whatever x and y hold at that
                // point. Only an upper bound is tested, so 11,3 fails while 10,10 and -2,5 pass.
                if (x > 10 || y > 10)
                {
                    ModelState.AddModelError("CoordinateTooBig", "The max Coordinates are 10,10!");
                }
                // After a good parse, the lookup receives the compact form of the coordinates.
                if (RecordFactory.TentExistsAtCoordinate(model))
                {
                    ModelState.AddModelError("CoordinateExists", "A Tent exists at the given Coordinates!");
                }
            }
            // Any coordinate error added above makes ModelState invalid, so the tent is not saved.
            if (ModelState.IsValid)
            {
                RecordFactory.TentListHelper.Save(model);
                return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });
            }

            FillViewBag(recordId, isFromEdit, false);
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, System.Guid id)
        {
            RecordFactory.TentListHelper.Delete(id);
            return RedirectToAction("Index", new { recordId = recordId, isFromEdit = isFromEdit });

        }
    }
}
