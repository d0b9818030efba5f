/*
 * Serves the seed-lot record pages: current and archived lists, creating records and sublots,
 * viewing and editing a record and its history table, and archiving, restoring or deleting
 * records. It also handles photo uploads and photo flag changes. All reads and writes go through
 * the static RecordFactory. Errors are caught and shown as a message on the list page, or as a
 * model error, prefixed with a numeric code. Editing relies on session state: Edit stores the
 * record id that the EditHistory post later redirects back to. The HistorySettings post stores the
 * chosen settings that History later rebuilds its table from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.BusinessLogic;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.DataAccess;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class RecordsController : Controller
    {
        #region Error Codes
        /// <summary>
        /// Catch blocks prefix their messages with one of these codes in parentheses. Archive and
        /// UnArchive share ERROR_ARCHIVE_UPDATE, and both HistorySettings actions and History share
        /// ERROR_HISTORY_SETTINGS.
        /// </summary>
        private const int ERROR_INDEX = 1000;
        private const int ERROR_CREATE = 1001;
        private const int ERROR_CREATE_POST = 1002;
        private const int ERROR_UPDATE = 1003;
        private const int ERROR_UPDATE_POST = 1004;
        private const int ERROR_ARCHIVE_UPDATE = 1005;
        private const int ERROR_ARCHIVE_INDEX = 1006;
        private const int ERROR_HISTORY_SETTINGS = 1007;
        private const int ERROR_HISTORY_TABLE_SETUP = 1008;
        private const int ERROR_HISTORY_TABLE_EDIT = 1009;
        private const int ERROR_HISTORY_TABLE_EDIT_POST = 1010;
        private const int ERROR_DELETE = 1011;
        private const int ERROR_CREATE_SUBLOT = 1012;
        #endregion

        #region Index/Archive
        /// <summary>
        /// Show the index view of all current records.
        /// </summary>
        [Authorize]
        public ActionResult Index(string message)
        {
            // The model is built before the try so that the catch block always has an object to
            // attach the error message to, even when the fetch fails.
            var model = new RecordListModel();

            try
            {
                // The false argument asks for non-archived records. Archives passes true and
                // otherwise follows the same steps.
                model = RecordFactory.GetRecords(User, false);

                // if set, then report the message
                if (!string.IsNullOrEmpty(message))
                {
                    model.Message = message;
                }
            }
            catch (Exception x)
            {
                model.Message = "(" + ERROR_INDEX + ") An Exception has occurred: " + x;
            }

            return View(model);
        }

        /// <summary>
        /// Show the index view of all archived records.
        /// </summary>
        [Authorize(Roles="Admin")]
        public ActionResult Archives(string message)
        {
            var model = new RecordListModel();

            try
            {
                model = RecordFactory.GetRecords(User, true);

                // if set, then report the message
                if (!string.IsNullOrEmpty(message))
                {
                    model.Message = message;
                }
            }
            catch (Exception x)
            {
                model.Message = "(" + ERROR_ARCHIVE_INDEX + ") An Exception has occurred: " + x;
            }

            // Archived records reuse the Index view, so both lists render the same way.
            return View("Index", model);
        }
        #endregion

        #region Create Record
        [Authorize(Roles = "Admin")]
        public ActionResult Create()
        {
            // The GET form starts with one preselected scout, taken from the cached scout list.
            var model = new RecordCreateModel();

            // a default scout, whichever one is top of the list, as the grower of the same user is the default
            model.ScoutNames = new List<ScoutListItem> {
                CacheClass.ScoutList.FirstOrDefault()
            };

            // set the Id list
            model.ScoutIdList = (from s in model.ScoutNames select s.Id).ToList();

            // ScoutIdList holds the ids that are posted back. ScoutNames holds the items the view
            // displays.
            return View(model);
        }
        [HttpPost]
        [Authorize(Roles = "Admin,User")]
        public ActionResult Create(RecordCreateModel model)
        {
            try
            {
                // Attribute validation runs first. The seed lot check runs only on a valid model,
                // and it adds its own error instead of returning early.
                if (ModelState.IsValid)
                {
                    // Check to see if the seedlot ID is for another record.
                    if (RecordFactory.RecordExists(model.SeedLot))
                    {
                        ModelState.AddModelError("CreateReport_Exists", "This report Seed Lot already exists!");
                    }

                    // All ModelState entries are counted here, so the duplicate seed lot error
                    // added above also blocks the save. SaveRecordCreate reports success with a
                    // result above zero.
                    if ((from m in ModelState.Values where m.Errors.Count > 0 select m).Count() == 0)
                    {
                        if (RecordFactory.SaveRecordCreate(model) > 0)
                        {
                            return RedirectToAction("Index", new { message = "Record Created Successfully" });
                        }
                        else
                        {
                            ModelState.AddModelError("CreateReport_Save", "There was an error saving the record");
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception becomes a model error, so the form is redisplayed with the message
                // rather than redirecting.
                ModelState.AddModelError("Exception", "(" + ERROR_CREATE_POST + ") An Exception has occurred: " + x);
            }

            // Fill the ScoutListItems from model.ScoutIdList.
            RecordFactory.FillScoutListItemFromIdList(ref model);

            // Before redisplay, the scout display items are rebuilt from the posted ScoutIdList so
            // the form shows the scouts that were selected.
            return View(model);
        }
        #endregion

        #region Current (Record)
        /// <summary>
        /// Show the details for the current record.
        /// </summary>
        [Authorize]
        public ActionResult Current(int id)
        {
            // Make sure this is one of the ID's that are for non-archived reports.
            if (RecordFactory.GetActiveReportIds().Contains(id))
            {
                // Access needs two checks. The id must be in the active list, which excludes
                // archived records. Then the user must own the report or not be in the Client
                // role, so Admin and User roles see every active record.
                if (RecordFactory.UserOwnsReport(id, User.Identity.Name) || !User.IsInRole("Client"))
                {
                    var model = RecordFactory.GetRecord(id, User);

                    //added to replace all \n with <br/> tags
                    model.Record.Actions = model.Record.Actions.Replace("\n", "<br/>");
                    // The raw newlines in the Actions and Comments text are turned into HTML line
                    // breaks for display only. The stored record is not changed here.
                    model.Record.Comments = model.Record.Comments.Replace("\n", "<br/>");

                    return View(model);
                }
                else
                {
                    // either this user has no roles or has a client role and does not own this report
                    return RedirectToAction("Index", new { message = "You do not own this report!" });
                }

            }
            
            // This redirect is reached for archived or unknown ids.
            return RedirectToAction("Index", new { message = "This is not a current report Id" });
        }
        #endregion

        #region Archive
        [Authorize(Roles = "Admin")]
        public ActionResult Archive(Guid id)
        {
            try
            {
                // A result above zero counts as a successful archive. Zero or less reports a
                // failure without throwing.
                if (RecordFactory.ArchiveRecord(id) > 0)
                {
                    return RedirectToAction("Index", new { message = "Archive Successful!" });
                }

                return RedirectToAction("Index", new { message = "Archive Failed!" });
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_ARCHIVE_UPDATE + ") An Exception has occurred: " + x });
            }
        }
        #endregion

        #region Un-Archive
        [Authorize(Roles = "Admin")]
        public ActionResult UnArchive(Guid id)
        {
            try
            {
                // After an un-archive, the user returns to the Archives list, where the action was
                // started.
                if (RecordFactory.UnArchiveRecord(id) > 0)
                {
                    return RedirectToAction("Archives", new { message = "Unarchive Successful!" });
                }

                return RedirectToAction("Archives", new { message = "Un-archive Failed!" });
            }
            catch (Exception x)
            {
                return RedirectToAction("Archives", new { message = "(" + ERROR_ARCHIVE_UPDATE + ") An Exception has occurred: " + x });
            }
        }
        #endregion

        #region Delete
        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                // Deleting is done only by an anti-forgery-checked POST. ConfirmDeleteRecord
                // supplies the dialog that leads here.
                if (RecordFactory.DeleteRecord(id) > 0)
                {
                    return RedirectToAction("Index", new { message = "Seedlot deleted successfully" });
                }
                else
                {
                    return RedirectToAction("Index", new { message = "Failed to delete seedlot" });
                }
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_DELETE + ") An Exception has occurred: " + x });
            }
        }
        #endregion

        #region Image Upload
        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Upload(int recordId)
        {
            // The record's seed lot id names the photo folder, so each seed lot's photos share one
            // directory under ~/PhotoGallery.
            Guid seedLotId = RecordFactory.GetRecord(recordId).Record.SeedLotId;

            // Only the first posted file is handled. Empty or absent files skip straight to the
            // redirect.
            if (Request.Files.Count > 0)
            {
                HttpPostedFileBase file = Request.Files[0];
                if (file != null && file.ContentLength > 0)
                {
                    string virtualFolderPath = "~/PhotoGallery/";
                    string virtualFilePath = Path.Combine(virtualFolderPath, seedLotId.ToString());
                    string physicalPath = Server.MapPath(virtualFilePath);

                    if (!Directory.Exists(physicalPath))
                    {
                        Directory.CreateDirectory(physicalPath);
                    }

                    DateTime timeStamp = DateTime.Now;

                    string fileName = Path.GetFileName(file.FileName);
                    // The name keeps everything before the first dot, adds a timestamp, and ends
                    // in .jpg whatever the upload type. For example, "field.view.png" becomes
                    // "field_" plus the timestamp plus ".jpg".
                    fileName = fileName.Split('.')[0] + "_" + Helpers.TimeStampHelpers.GetTimestamp(timeStamp) + ".jpg";

                    virtualFilePath = Path.Combine(virtualFilePath, fileName);
                    physicalPath = Path.Combine(physicalPath, fileName);

                    // The image is opened only to read its size. Tall images are scaled to a
                    // height of 1080 with the aspect ratio kept. For example, 4000x3000 gives
                    // width (int)(1080 * 4000/3000) = 1440 and height 1080. Images up to 1080 high
                    // keep their size.
                    Image img = Image.FromStream(file.InputStream, true, true);
                    int imgWidth = img.Width;
                    int imgHeight = img.Height;
                    if (imgHeight > 1080)
                    {
                        imgWidth = (int)(1080 * ((double)imgWidth / imgHeight));
                        imgHeight = 1080;
                    }
                    img.Dispose();
                    // Image.FromStream has read the upload stream, so it is rewound here.
                    // ImageResizer then reads the posted file again from the start.
                    file.InputStream.Seek(0, SeekOrigin.Begin);

                    // ImageResizer writes a JPEG at quality 60 to the virtual path, with
                    // crop=none, at the size computed above.
                    ImageResizer.Instructions instructions = new ImageResizer.Instructions(string.Format("width={0}&height={1}&crop=none&format=jpg&quality=60", imgWidth, imgHeight));
                    ImageResizer.ImageJob imageJob = new ImageResizer.ImageJob(file, virtualFilePath, instructions);
                    ImageResizer.ImageBuilder.Current.Build(imageJob);

                    // The photo record is saved only if the resized file was actually written to
                    // disk.
                    if (System.IO.File.Exists(physicalPath))
                    {
                        //Grab the line codes and lot numbers
                        RecordDisplayModel model = RecordFactory.GetRecord(recordId);

                        // The parent line codes and lot numbers are copied from the record onto
                        // the photo entry. New photos start visible to clients, with a placeholder
                        // caption.
                        PhotoListItem item = new PhotoListItem
                        {
                            Id = new Guid(),
                            MaleLineCode = model.Record.ParentLineCodeMale,
                            FemaleLineCode = model.Record.ParentLineCodeFemale,
                            MaleLotNumber = model.Record.ParentLotNumMale,
                            ClientVisible = true,
                            Deleted = false,
                            HistoryDate = timeStamp,
                            SeedLotId = seedLotId,
                            FilePath = @"../../PhotoGallery/" + seedLotId.ToString() + @"/" + fileName,
                            Caption = "Please enter a caption",
                            RecordId = recordId
                        };
                        item.FemaleLotNumber = model.Record.ParentLotNumFemale;

                        RecordFactory.PhotoListHelper.Save(item);
                    }
                }
            }

            // The redirect to the history editor happens whether or not a photo was saved.
            return RedirectToAction("EditHistory", new { id = recordId });
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public void DeletePhoto(string inputValue)
        {
            // Guid.Parse throws on a value that is not a GUID. The action has no catch block.
            var photoId = Guid.Parse(inputValue);
            var item = RecordFactory.PhotoListHelper.GetById(photoId);

            //delete the photo from the repository
            item.Deleted = true;

            RecordFactory.PhotoListHelper.Save(item);
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public void UpdatePhotoForClientVisbility(string inputValue)
        {
            Guid photoId;
            // A value containing "ncv" carries the GUID before the first '&'. Any other value must
            // be a bare GUID. For example, "<guid>&ncv" hides the photo from clients, and "<guid>"
            // shows it.
            if (inputValue.Contains("ncv"))
            {
                //value was parsed by AngularJs and was joined to make one string characters.
                photoId = Guid.Parse(inputValue.Split('&')[0]);
            }
            else
            {
                photoId = Guid.Parse(inputValue);
            }
            
            //update the visibility
            var item = RecordFactory.PhotoListHelper.GetById(photoId);
            
            if (inputValue.Contains("ncv"))
            {
                item.ClientVisible = false;
            }
            else
            {
                item.ClientVisible = true;
            }

            RecordFactory.PhotoListHelper.Save(item);

        }
        #endregion

        #region Confirm Delete

        /// <summary>
        /// Show the confirm delete dialog.
        /// </summary>
        public PartialViewResult ConfirmDeleteRecord(Guid id, string seedLot)
        {
            // The seed lot name and id reach the partial view through ViewBag. The ProductModel
            // passed is an empty placeholder model.
            ViewBag.SeedLot = seedLot;
            ViewBag.SeedLotId = id;

            return PartialView("ConfirmDeleteRecord", new ProductModel());
        }
        #endregion

        #region Edit (Record)
        [Authorize(Roles="Admin")]
        public ActionResult Edit(int id)
        {
            try
            {
                // This uses the same ownership rule as Current, but no archived check is made, so
                // archived records can be edited by id.
                if (RecordFactory.UserOwnsReport(id, User.Identity.Name) || !User.IsInRole("Client"))
                {
                    RecordEditModel model = RecordFactory.GetRecordEdit(id, User);
                    // This session value is what the EditHistory post redirects back to. Opening
                    // Edit for another record in the same session changes where that post returns.
                    SessionClass.EditRecordLatestId = id;
                    return View(model);
                }
                else
                {
                    return RedirectToAction("Index", new { message = "You do not own this report!" });
                }
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "An exception has occurred: " + x });
            }
        }
        #endregion

        #region EditHistory

        [Authorize(Roles = "Admin")]
        public ActionResult EditHistory(int id)
        {
            try
            {
                // The history editor works on the inner Record item, which is the same type the
                // POST action binds to.
                RecordDisplayModel model = RecordFactory.GetRecord(id, User);
                return View(model.Record);
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_HISTORY_TABLE_EDIT + ") An Exception has occurred: " + x });
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult EditHistory(RecordDisplayItem model)
        {
            if (ModelState.IsValid)
            {
                RecordFactory.SaveRecordEditHistory(model);
                // On a valid post the user returns to the last record opened through Edit, not
                // necessarily this record.
                return RedirectToAction("Edit", new { id = SessionClass.EditRecordLatestId });
            }

            // Lists are not posted back, so they are refilled, along with the scout display items,
            // before the invalid form is redisplayed.
            RecordFactory.FillLists(ref model);

            RecordFactory.FillScoutListItemFromIdList(ref model);

            return View(model);
        }

        #endregion

        #region History
        [Authorize(Roles = "Admin,User")]
        public ActionResult HistorySettings(int id, string message)
        {
            try
            {
                if (RecordFactory.UserOwnsReport(id, User.Identity.Name) || !User.IsInRole("Client"))
                {
                    List<int> columnIds = new List<int>();
                    // Checkboxes are preselected from the last settings stored in session, which
                    // may belong to a different record. Only checked column ids are carried over.
                    if (Session["HistorySettings"] != null)
                    {
                        //pre-select the checkboxes besed on the last selected options
                        columnIds = ((HistorySettingsModel)Session["HistorySettings"]).Columns.Where(c => c.Checked == true).Select(c => c.Id).ToList();
                    }

                    // The GET passes null start and end dates. The POST passes the submitted dates
                    // and columns.
                    HistorySettingsModel model = RecordFactory.GetHistorySettings(User, id, null, null, message, columnIds);

                    return View(model);
                }
                else
                {
                    return RedirectToAction("Index", new { message = "You do not own this report!" });
                }
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_HISTORY_SETTINGS + ") An Exception has occurred: " + x });
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin,User")]
        public ActionResult HistorySettings(List<int> columns, DateTime startDate, DateTime endDate, int recordId)
        {
            try
            {
                HistorySettingsModel model = RecordFactory.GetHistorySettings(User, recordId, startDate, endDate, "", columns);
                SessionClass.HistorySettingsLatestId = recordId;
                // The settings are kept in session so that History can rebuild the same table
                // later without a new post.
                Session["HistorySettings"] = model;
                HistoryModel history = RecordFactory.GetHistoryFromSettings(model);

                return View("History", history);
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_HISTORY_SETTINGS + ") An Exception has occurred: " + x });
            }
        }

        [Authorize(Roles = "Admin,User")]
        public ActionResult History()
        {
            try
            {
                // This depends on the HistorySettings post having stored settings earlier in the
                // session. Any failure while building the table is caught and redirects to Index.
                HistorySettingsModel modelHistorySettings = (HistorySettingsModel)Session["HistorySettings"];
                HistoryModel model = RecordFactory.GetHistoryFromSettings(modelHistorySettings);
                return View(model);
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_HISTORY_SETTINGS + ") An Exception has occurred: " + x });
            }

        }
        #endregion

        #region Create Sublot
        [Authorize(Roles="Admin")]
        public ActionResult CreateSublot(Guid id)
        {
            try
            {
                // The GET form is prefilled from the parent record identified by this Guid.
                var model = RecordFactory.GetRecordCreateSublot(id);

                return View(model);
            }
            catch (Exception x)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_CREATE_SUBLOT + ") An Exception has occurred: " + x });
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult CreateSublot(RecordCreateSublotModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Create the sublot
                    if (RecordFactory.CreateSublot(model) > 0)
                    {
                        return RedirectToAction("Index", new { message = "Sublot created successfully" });
                    }
                    else
                    {
                        return RedirectToAction("Index", new { message = "Failed to create sublot" });
                    }
                }
                else
                {
                    return View(model);
                }
            }
            catch (Exception x)
            {

                return RedirectToAction("Index", new { message = "(" + ERROR_CREATE_SUBLOT + ") An Exception has occurred: " + x });
            }
        }
        #endregion
    }
}
