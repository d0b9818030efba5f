/*
 * Manages pesticide applications for a record with the same list, edit and delete flow as the
 * other record-list controllers. Save and delete are wrapped in exception handling. A save counts
 * as successful only when RecordFactory.SavePesticide returns a positive number; otherwise an
 * error is placed under the EditError key and the form is shown again. The controller also serves
 * a blank product row as a partial view for the edit page.
 */
#region

using System;

using System.Web;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.BusinessLogic;


#endregion

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class PesticidesController : RecordListBaseController
    {
        private void FillViewBag(int recordId, bool isFromEdit)
        {
            FillViewBag(recordId, isFromEdit, "Pesticides");
        }

        [Authorize(Roles = "Admin,User,Client")]
        public ActionResult Index(int recordId, bool isFromEdit)
        {

            FillViewBag(recordId, isFromEdit);

            var results = RecordFactory.GetPesticidesForRecord(recordId);

            return View(results);
        }

        [Authorize(Roles = "Admin")]
        // GET: /Information/Edit/5

        public ActionResult Edit(int recordId, bool isFromEdit, int? id)
        {
            FillViewBag(recordId, isFromEdit);

            return View(id != null ? RecordFactory.GetPesticide((int) id) : null);
        }

        [Authorize(Roles = "Admin")]
        //
        // POST: /Information/Edit/5

        [HttpPost]
        public ActionResult Edit(int recordId, bool isFromEdit, int? id, PesticideModel model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    var result = RecordFactory.SavePesticide(model);
                    // A result of zero or less is treated as a failed save; for example, 0 keeps
                    // the user on the form.
                    if (result > 0)
                    {

                        return RedirectToAction("Index", new {recordId, isFromEdit});
                    }

                    ModelState.AddModelError("EditError", "Failed to save pesticide application information");
                }
                catch (Exception ex)
                {
                    // The full exception text, stack trace included, is appended to the message
                    // shown on the form.
                    ModelState.AddModelError("EditError", "Failed to save pesticide application information: " + ex.ToString());
                }
            }
            
            FillViewBag(recordId, isFromEdit);

            return View(model);
        }

        [Authorize(Roles = "Admin")]
        // /Information/Delete/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int recordId, bool isFromEdit, int id)
        {
            try
            {
                RecordFactory.DeletePesticide(id);
            }
            catch (Exception)
            {

            }
            // Any exception from the delete is caught with no message, so the user always lands
            // back on the list.
            return RedirectToAction("Index", new {recordId, isFromEdit});
        }

        #region New pesticide row for the web page

        public PartialViewResult NewPesticideRow()
        {
            // we don't know what the next line will be
            return PartialView("ProductModelEditRow", new ProductModel());
        }

        #endregion

    }
}
