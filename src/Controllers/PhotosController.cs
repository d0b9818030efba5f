/*
 * Edits one photo attached to a record. The GET action shows the photo found by id, or an empty
 * form when id is absent. The POST action saves the posted photo and returns to the record's
 * EditHistory page, scrolled by URL fragment to that photo's div.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.BusinessLogic;
using ca.PriveRen.BraleRix.DataAccess;
using ImageResizer;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class PhotosController : RecordListBaseController
    {
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, Guid? id)
        {
            FillViewBag(recordId, isFromEdit);

            if(id!=null){
                PhotoListItem photo = RecordFactory.PhotoListHelper.GetById((Guid)id);
                return View(photo);
            } else {
                return View();   
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int recordId, bool isFromEdit, Guid? id, PhotoListItem model)
        {
            // With id null the fragment is just photoDivId_ and matches no particular photo.
            string photoDivId = "photoDivId_" + id;

            if (ModelState.IsValid)
            {
                RecordFactory.PhotoListHelper.Save(model, null);
                
                return Redirect(Url.RouteUrl(new { controller = "Records", action = "EditHistory", id = recordId }) + "#" + photoDivId);
            }
            // ViewBag does not survive between requests, so it is filled again before the form is
            // redisplayed with its errors.
            FillViewBag(recordId, isFromEdit);
            return View(model);
        }

        private void FillViewBag(int recordId, bool isFromEdit){
            // The base controller receives the section name Photos along with the record id and
            // edit flag.
            base.FillViewBag(recordId, isFromEdit, "Photos");
        }

    }
}
