/*
 * Manages scouts and scout bundles for Admin users. It lists active and inactive scouts, creates
 * and edits scouts, switches them on and off, and creates, edits and deletes bundles of scout ids.
 * Every change goes through ScoutFactory, and each success clears the matching CacheClass entry
 * (SCOUT_LIST or SCOUT_BUNDLE_LIST) so that a cached list is not reused after the change. Results
 * reach the user in one of two ways: as a message value on a redirect to Index or InActive, or as
 * ModelState errors when the form is shown again. Exceptions are caught in every action and turned
 * into such messages, some of them prefixed with the codes below.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

using ca.PriveRen.BraleRix.Common;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    using ca.PriveRen.BraleRix.BusinessLogic;

    public class ScoutsController : Controller
    {
        #region NUMERIC CONSTANTS
        /// <summary>
        /// These codes go in parentheses in front of exception messages, so a reported error points
        /// to the action that raised it. Activate and Deactivate share ERROR_INACTIVE_CHANGE.
        /// </summary>
        private const int ERROR_INDEX = 2000;
        private const int ERROR_CREATE = 2001;
        private const int ERROR_CREATE_POST = 2002;
        private const int ERROR_UPDATE = 2003;
        private const int ERROR_UPDATE_POST = 2004;
        private const int ERROR_INACTIVE = 2005;
        private const int ERROR_INACTIVE_CHANGE = 2006;
        #endregion

        // GET: /Scouts/

        [Authorize(Roles = "Admin")]
        public ActionResult Index(string message)
        {
            // Starting from an empty model means the catch block still has an object to carry the
            // error text if loading fails.
            ScoutListModel model = new ScoutListModel();

            try
            {
                // Index asks the factory for its list with false, and InActive asks with true.
                // Both render the same view.
                model = ScoutFactory.GetScoutListModel(false);
                // A message passed in by a redirect from another action replaces the Message on
                // the loaded model.
                if (!string.IsNullOrEmpty(message))
                {
                    model.Message = message;
                }
            }
            catch (Exception ex)
            {
                model.Message = "(" + ERROR_INDEX.ToString() + ") An Exception has occurred: " + ex.ToString();
            }
            return View(model);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult InActive(string message)
        {
            ScoutListModel model = new ScoutListModel();

            try
            {
                model = ScoutFactory.GetScoutListModel(true);
                if (!string.IsNullOrEmpty(message))
                {
                    model.Message = message;
                }
            }
            catch (Exception ex)
            {
                model.Message = "(" + ERROR_INACTIVE.ToString() + ") An exception has occurred: " + ex.ToString();
            }
            // Uses the Index view by name, so both lists share one page.
            return View("Index", model);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Create(ScoutListItem scout)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The name is checked for uniqueness before saving. A duplicate adds an error
                    // and falls through to the last return, which shows the form again.
                    if (!ScoutFactory.ScoutExists(scout.Name))
                    {
                        // Create trims the device id before saving, but Edit saves it exactly as
                        // posted.
                        scout.DeviceId = scout.DeviceId.Trim();

                        // A null id tells SaveScout to create a new scout. A result above zero
                        // counts as success, and zero or less counts as failure.
                        if (ScoutFactory.SaveScout(null, scout.DeviceId, scout.Name) > 0)
                        {
                            // Clears the cached scout list so that the next read does not return
                            // the list as it was before this scout existed.
                            CacheClass.DeleteItem(CacheClass.SCOUT_LIST);
                            return RedirectToAction("Index", new { message = "Scout Created Successfully!" });
                        }
                        else
                        {
                            ModelState.AddModelError("CreateScout_Create", "There was an error creating the scout");
                            return View(scout);
                        }
                    }
                    else
                    {
                        ModelState.AddModelError("CreateScout_Exists", "This scout name already exists");
                    }
                }
                else
                {
                    return View(scout);
                }

            }
            catch (Exception ex)
            {
                // ex.ToString() puts the full exception text, including the stack trace, into the
                // error shown on the form.
                ModelState.AddModelError("Exception", "(" + ERROR_CREATE.ToString() + ") An Exception has occurred: " + ex.ToString());
            }
            return View(scout);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Edit(int id)
        {
            try
            {
                ScoutListItem scout = ScoutFactory.GetScout(id);
                if (scout == null)
                {
                    // A missing scout redirects to Index with a message instead of opening an
                    // empty edit form.
                    return RedirectToAction("Index", new { message = "Scout not found!" });
                }
                else
                {
                    return View(scout);
                }
            }
            catch (Exception ex)
            {
                // The exception text travels in the redirect's query string and is shown as
                // Index's message.
                return RedirectToAction("Index", new { message = "(" + ERROR_UPDATE.ToString() + ") An Exception has occurred: " + ex.ToString() });
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Edit(ScoutListItem scout)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Unlike Create, this path makes no duplicate-name check and does not trim
                    // DeviceId before passing the posted id to SaveScout.
                    if (ScoutFactory.SaveScout(scout.Id, scout.DeviceId, scout.Name) > 0)
                    {
                        CacheClass.DeleteItem(CacheClass.SCOUT_LIST);
                        return RedirectToAction("Index", new { message = "Scout Updated Successfully!" });
                    }
                    else
                    {
                        ModelState.AddModelError("UpdateScout_Update", "There was an error updating the scout");
                    }
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("Exception", "(" + ERROR_UPDATE_POST.ToString() + ") An Exception has occurred: " + ex.ToString());
            }
            // Reached on an invalid model, a failed save or an exception. The form is shown again
            // with the posted values.
            return View(scout);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Activate(int id)
        {
            try
            {
                // Every outcome of Activate is reported on the InActive list, while Deactivate
                // reports on Index.
                if (ScoutFactory.Activate(id) > 0)
                {
                    CacheClass.DeleteItem(CacheClass.SCOUT_LIST);
                    return RedirectToAction("InActive", new { message = "Scout has been Re-activated and is Available for use!" });
                }
                else
                {
                    return RedirectToAction("InActive", new { message = "Scout was unsuccessfully Re-activated. Please try again" });
                }
            }
            catch (Exception ex)
            {
                return RedirectToAction("InActive", new { message = "(" + ERROR_INACTIVE_CHANGE.ToString() + ") An Exception has occurred while Re-activating Scout: " + ex.ToString() });
            }
        }

        [Authorize(Roles = "Admin")]
        public ActionResult Deactivate(int id)
        {
            try
            {
                // As with Activate, a result above zero is success, and the scout cache is cleared
                // only in that case.
                if (ScoutFactory.Deactivate(id) > 0)
                {
                    CacheClass.DeleteItem(CacheClass.SCOUT_LIST);
                    return RedirectToAction("Index", new { message = "Scout has been De-activated and removed from current reports!" });
                }
                else
                {
                    return RedirectToAction("Index", new { message = "Scout was unsuccessfully De-activated. Please try again" });
                }
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", new { message = "(" + ERROR_INACTIVE_CHANGE.ToString() + ") An Exception has occurred while De-activating Scout: " + ex.ToString() });
            }
        }

        #region BUNDLES

        [Authorize(Roles = "Admin")]
        public ActionResult CreateBundle()
        {
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult CreateBundle(ScoutBundleListItem scoutBundle, List<int> ScoutIds)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Bundle names must be unique. A duplicate adds an error and falls through to
                    // the final return.
                    if (!ScoutFactory.BundleNameExists(scoutBundle.Name))
                    {
                        // A null id makes SaveBundle create a bundle with the posted scout ids. A
                        // result above zero is success.
                        if (ScoutFactory.SaveBundle(null, scoutBundle.Name, ScoutIds) > 0)
                        {
                            // Clears the bundle list cache, leaving the scout list cache as it
                            // was.
                            CacheClass.DeleteItem(CacheClass.SCOUT_BUNDLE_LIST);
                            return RedirectToAction("Index", new { message = "Scout Created Successfully!" });
                        }
                        else
                        {
                            ModelState.AddModelError("CreateScout_Create", "There was an error creating the bundle");
                            scoutBundle.ScoutIds = String.Join(",", ScoutIds ?? new List<int>());
                            return View(scoutBundle);
                        }
                    }
                    else
                    {
                        ModelState.AddModelError("CreateBundle_Exists", "This bundle name already exists");
                    }
                }
                else
                {
                    // An invalid model shows the form again with the posted scout ids joined back
                    // into the bundle's string, so the selection is kept.
                    scoutBundle.ScoutIds = String.Join(",", ScoutIds ?? new List<int>());
                    return View(scoutBundle);
                }

            }
            catch (Exception ex)
            {
                ModelState.AddModelError("Exception", "An Exception has occurred: " + ex.ToString());
            }
            // The duplicate-name and exception paths reach this return without rebuilding
            // ScoutIds.
            return View(scoutBundle);
        }

        [Authorize(Roles = "Admin")]
        public ActionResult EditBundle(int id)
        {
            try
            {
                // A missing bundle sends the user to the scout Index with a message.
                ScoutBundleListItem scoutBundle = ScoutFactory.GetBundle(id);
                if (scoutBundle == null)
                {
                    return RedirectToAction("Index", new { message = "Bundle not found!" });
                }
                else
                {
                    return View(scoutBundle);
                }
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", new { message = "An Exception has occurred: " + ex.ToString() });
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult EditBundle(ScoutBundleListItem bundle, List<int> ScoutIds)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Passing the bundle's id with the posted scout ids makes SaveBundle update
                    // that bundle.
                    if (ScoutFactory.SaveBundle(bundle.Id, bundle.Name, ScoutIds) > 0)
                    {
                        CacheClass.DeleteItem(CacheClass.SCOUT_BUNDLE_LIST);
                        return RedirectToAction("Index", new { message = "Bundle Updated Successfully!" });
                    }
                    else
                    {
                        ModelState.AddModelError("UpdateScout_Update", "There was an error updating the bundle");
                    }
                }
            }
            catch (Exception ex)
            {
                ModelState.AddModelError("Exception", "An Exception has occurred: " + ex.ToString());
            }
            // Every path that falls through, whether an invalid model, a failed save or an
            // exception, rebuilds the comma-joined ids before the form is shown again.
            bundle.ScoutIds = String.Join(",", ScoutIds ?? new List<int>());
            return View(bundle);

        }

        [Authorize(Roles = "Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBundle(int id)
        {
            try
            {
                // Runs only for a POST with a valid anti-forgery token. The bundle cache is
                // cleared only when the delete reports more than zero.
                if (ScoutFactory.DeleteBundle(id) > 0)
                {
                    CacheClass.DeleteItem(CacheClass.SCOUT_BUNDLE_LIST);
                    return RedirectToAction("Index", new { message = "The bundle has been deleted!" });
                }
                else
                {
                    return RedirectToAction("Index", new { message = "The bundle failed to delete. Please try again" });
                }
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", new { message = "An Exception has occurred while deleting the bundle: " + ex.ToString() });
            }
        }
        #endregion
    }
}
