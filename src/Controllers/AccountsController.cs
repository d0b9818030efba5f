/*
 * Handles sign-in, sign-out and password changes through forms authentication and the Membership
 * provider, and lets Admin users create, edit, soft-delete and restore accounts. Each account
 * exists as a Membership user with one role and as a client record made by AccountFactory, linked
 * by the Membership ProviderUserKey. Create deletes the Membership user again when the client
 * record cannot be made. Every successful account change clears CacheClass.CLIENT_LIST so the
 * cached client list is reloaded. Failures are reported on the form or through the message route
 * value of Index or Deleted, prefixed by a numeric code.
 */
using System;
using System.Web.Mvc;
using System.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.BusinessLogic;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class AccountsController : Controller
    {

        // **************************************
        // URL: /Accounts/LogOn
        // **************************************
        private const int ERROR_INDEX = 3000; 
        /// <summary>
        /// Each code appears in parentheses at the start of the error text of the action that uses
        /// it; Deleted shares ERROR_INDEX with Index, and UnDelete shares ERROR_DELETE with Delete.
        /// </summary>
        private const int ERROR_CREATE = 3001; 
        private const int ERROR_CREATE_POST_MEMBER = 3002; 
        private const int ERROR_UPDATE = 3003; 
        private const int ERROR_UPDATE_POST = 3004; 
        private const int ERROR_DELETE = 3005; 
        private const int ERROR_DELETE_POST = 3006;
        private const int ERROR_CREATE_POST_CLIENT = 3007; 

        /// <summary>
        /// A user who is already signed in goes straight to the record list instead of seeing the
        /// logon form.
        /// </summary>
        public ActionResult LogOn()
        {
            if (User != null && User.Identity.IsAuthenticated)
            {
                return RedirectToAction("Index", "Records");
            }
            return View();
        }

        /// <summary>
        /// The name superadmin, in any letter case, is checked against the SuperAdminPwd app
        /// setting instead of the Membership store, and that path ignores returnUrl. Other names go
        /// through Membership.ValidateUser. Every failure adds one model error and redisplays the
        /// form with the posted model.
        /// </summary>
        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {
            if (ModelState.IsValid)
            {
                if (model.UserName.Equals("superadmin", StringComparison.CurrentCultureIgnoreCase))
                {
                    string superAdminPassword = ConfigurationManager.AppSettings["SuperAdminPwd"];
                    if (model.Password == superAdminPassword)
                    {
                        FormsAuthentication.SetAuthCookie(model.UserName, model.RememberMe);
                        return RedirectToAction("Index", "Records");
                    }
                    else
                    {
                        ModelState.AddModelError("", "The user name or password provided is incorrect.");
                    }
                }
                else if (Membership.ValidateUser(model.UserName, model.Password))
                {
                    FormsAuthentication.SetAuthCookie(model.UserName, model.RememberMe);
                    // returnUrl is followed only when it is a local path longer than "/" that does
                    // not start with "//" or "/\", prefixes browsers read as another host; a null
                    // or empty value fails IsLocalUrl and falls through to Records/Index.
                    if (Url.IsLocalUrl(returnUrl) && returnUrl.Length > 1 && returnUrl.StartsWith("/")
                        && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\"))
                    {
                        return Redirect(returnUrl);
                    }
                    return RedirectToAction("Index", "Records");
                }
                else
                {
                    ModelState.AddModelError("", "The user name or password provided is incorrect.");
                }
            }
            return View(model);
        }
        // **************************************
        // URL: /Accounts/LogOff
        // **************************************

        public ActionResult LogOff()
        {
            // Removing the forms authentication cookie signs the user out; the redirect goes to
            // Home, not back to logon.
            FormsAuthentication.SignOut();

            return RedirectToAction("Index", "Home");
        }

        // **************************************
        // URL: /Accounts/ChangePassword
        // **************************************

        [Authorize]
        public ActionResult ChangePassword()
        {
            return View();
        }

        /// <summary>
        /// The GET only shows the form; the reset happens in the POST action below, which requires
        /// an anti-forgery token.
        /// </summary>
        [HttpGet]
        [Authorize]
        [ActionName("ResetPassword")]
        public ActionResult ConfirmResetPassword()
        {
            return View("ResetPassword");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize]
        public ActionResult ResetPassword(string id) {
            // Only the account named superadmin, compared after lowercasing, may reset passwords;
            // any other signed-in user gets a message and nothing changes.
            if (User.Identity.Name.ToLower() != "superadmin") {
                ViewBag.msg = "You are not authorized to use this";
                return View();
            }
            if (!string.IsNullOrEmpty(id)) 
            {
                try {
                    MembershipUser usr = Membership.GetUser(id);
                    if (usr == null) {
                        ViewBag.msg = "User not found";
                        return View();
                    }
                    // The user is unlocked first so an account locked by failed attempts can sign
                    // in with the generated password that ResetPassword returns and the message
                    // shows.
                    usr.UnlockUser();
                    String resetPwd = usr.ResetPassword();
                    ViewBag.msg = "Change Successful. New password: " + resetPwd;
                } 
                catch (Exception ex)
                {
                    // Provider exceptions are caught and their text is shown in the message
                    // instead of failing the request.
                    ViewBag.msg = "Error resetting password:\n\n" + ex.Message;
                }
            } 
            else
            {
                ViewBag.msg = "You must enter a username";
            }

            return View();
        }

        // **************************************
        // URL: /Accounts/ChangePassword
        // **************************************

        [Authorize]
        [HttpPost]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            if (ModelState.IsValid)
            {

                // ChangePassword will throw an exception rather
                // than return false in certain failure scenarios.
                bool changePasswordSucceeded;
                try
                {
                    // Passing true marks the user as online. A missing user or any provider
                    // exception counts as a failed change, so every failure reaches the same model
                    // error below.
                    MembershipUser currentUser = Membership.GetUser(User.Identity.Name, true /* userIsOnline */);
                    changePasswordSucceeded = currentUser.ChangePassword(model.OldPassword, model.NewPassword);
                }
                catch (Exception)
                {
                    changePasswordSucceeded = false;
                }

                if (changePasswordSucceeded)
                {
                    return RedirectToAction("ChangePasswordSuccess");
                }
                else
                {
                    ModelState.AddModelError("", "The current password is incorrect or the new password is invalid.");
                }
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        // **************************************
        // URL: /Accounts/ChangePasswordSuccess
        // **************************************

        [Authorize]
        public ActionResult ChangePasswordSuccess()
        {
        	return View();
        }

        // **************************************
        // URL: /Accounts/Index
        // **************************************

        [Authorize(Roles="Admin")]
        public ActionResult Index(string message)
        {
            // Index asks for the list with false; if loading throws, the empty model built here is
            // still rendered, carrying the exception text as its message.
            ClientListModel model = new ClientListModel();
            try
            {
                model = AccountFactory.GetClientListModel(false);
                if (!String.IsNullOrEmpty(message))
                {
                    model.Message = message;
                }
            } catch (Exception ex){
                model.Message = "(" + ERROR_INDEX.ToString() + ") An Exception has occurred: " + ex.ToString();
            }
            return View(model);
        }

        // **************************************
        // URL: /Accounts/Deleted
        // **************************************

        [Authorize(Roles = "Admin")]
        public ActionResult Deleted(string message)
        {
            ClientListModel model = new ClientListModel();
            try {
                // Deleted passes true where Index passes false, and renders through the Index
                // view.
                model = AccountFactory.GetClientListModel(true);
                if (!String.IsNullOrEmpty(message)) {
                    model.Message = message;
                }
            } catch (Exception ex){
                model.Message = "(" + ERROR_INDEX.ToString() + ") An Exception has occurred: " + ex.ToString();
            }
            return View("Index", model);
        }

        // **************************************
        // URL: /Accounts/Create
        // **************************************

        [Authorize(Roles = "Admin")]
        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// Creation runs in two steps. The first stores the Membership user, creates the Admin,
        /// User and Client roles if missing, and adds the user to the role chosen on the form; a
        /// non-success status becomes a model error through GetMembershipCreateStatusString. The
        /// second step makes the matching client record.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Admin")]
        public ActionResult Create(RegisterModel model)
        {
            MembershipUser membershipUser = null;
            try
            {
                if (ModelState.IsValid)
                {

                    // Attempt to register the user
                    MembershipCreateStatus createStatus;
                    // Try member create
                    membershipUser = Membership.CreateUser(model.UserName, model.Password, model.Email, null, null, true, null, out createStatus);

                    if (createStatus == MembershipCreateStatus.Success)
                    {
                        if (!Roles.RoleExists("Admin"))
                        {
                            Roles.CreateRole("Admin");
                        }
                        if (!Roles.RoleExists("User"))
                        {
                            Roles.CreateRole("User");
                        }
                        if (!Roles.RoleExists("Client"))
                        {
                            Roles.CreateRole("Client");
                        }
                        Roles.AddUserToRole(model.UserName, model.role);
                    }
                    else
                    {
                        ModelState.AddModelError("Membership_Error", GetMembershipCreateStatusString(createStatus));
                        return View(model);
                    }
                }
                else
                {
                    return View(model);
                }
            }
            catch (Exception ex)
            {
                // If the first step throws after the Membership user was stored, that user is
                // deleted so the same name can be used on the next attempt.
                ModelState.AddModelError("Exception", "(" + ERROR_CREATE_POST_MEMBER.ToString() + ") An Exception has occurred: " + ex.ToString());
                // if membership user works but post fails must delete membership user
                if (Membership.GetUser(model.UserName) != null)
                {
                    Membership.DeleteUser(model.UserName);
                }

                return View(model);
            }

            try
            {
                // The client record gets the ProviderUserKey as text and the user name; clearing
                // CLIENT_LIST makes the next cached read include the new account.
                AccountFactory.CreateClient(membershipUser.ProviderUserKey.ToString(), membershipUser.UserName);
                CacheClass.DeleteItem(CacheClass.CLIENT_LIST);
                return RedirectToAction("Index", new { message = "Account Created Successfully!" });

            } catch (Exception ex){
                // A failed client record removes the Membership user made in the first step, so
                // the attempt leaves no half-created account.
                Membership.DeleteUser(membershipUser.UserName);
                ModelState.AddModelError("Exception", "(" + ERROR_CREATE_POST_CLIENT.ToString() + ") An Exception has occurred: " + ex.ToString());
                return View(model);
            }
        }

        // **************************************
        // URL: /Accounts/Edit
        // **************************************

        [Authorize(Roles="Admin")]
        public ActionResult Edit(Guid id)
        {
            try
            {
                // The id is the Membership ProviderUserKey. Only the first role fills the form,
                // matching the single role Create and the Edit POST assign; a user with no role,
                // or an unknown id, throws and is sent to Index with an ERROR_UPDATE message.
                MembershipUser membershipUser = Membership.GetUser(id);
                var model = new RegisterModel
                {
                    UserId = membershipUser.ProviderUserKey.ToString(),
                    UserName = membershipUser.UserName,
                    Email = membershipUser.Email,
                    role = Roles.GetRolesForUser(membershipUser.UserName)[0]
                };
                return View(model);

            } catch (Exception ex){
                return RedirectToAction("Index", new { message = "(" + ERROR_UPDATE.ToString() + ") An Exception has occurred: " + ex.ToString() });
            }
        }

        [HttpPost]
        [Authorize(Roles="Admin")]
        public ActionResult Edit(RegisterModel model)
        {
            try
            {
                // *** only update email and role ***
                ModelState pwdModelState;

                // The edit form does not change the password, so errors the Password field
                // collected are cleared before IsValid is read; the other fields still validate.
                ModelState.TryGetValue("Password", out pwdModelState );
                pwdModelState.Errors.Clear();

                if (ModelState.IsValid)
                {
                    // The user is found by the posted UserName, not UserId, and only Email and
                    // role change. All current roles are removed before the chosen one is added,
                    // so the user ends with exactly one role.
                    MembershipUser membershipUser = Membership.GetUser(model.UserName);
                    membershipUser.Email = model.Email;
                    Membership.UpdateUser(membershipUser);

                    Roles.RemoveUserFromRoles(membershipUser.UserName, Roles.GetRolesForUser(membershipUser.UserName));
                    Roles.AddUserToRole(membershipUser.UserName, model.role);
                    CacheClass.DeleteItem(CacheClass.CLIENT_LIST);

                    // Editing one's own account signs the editor out through LogOff, so they sign
                    // in again under the changed role.
                    if (model.UserName == User.Identity.Name)
                    {
                        return RedirectToAction("LogOff");
                    }
                    return RedirectToAction("Index", new { message = "The user has been successfully updated" });
                }
                return View(model);

            } catch (Exception ex){
                ModelState.AddModelError("Exception", "(" + ERROR_UPDATE_POST.ToString() + ") An Exception has occurred: " + ex.ToString());
                return View(model);
            }
        }

        // **************************************
        // URL: /Accounts/Delete
        // **************************************

        [Authorize(Roles="Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
            	// Deletion is soft: only a count above zero from DeleteClient marks the Membership
            	// user unapproved, which makes Membership.ValidateUser reject it at logon. A zero
            	// count leaves the Membership user as it was.
            	int clientDelete = AccountFactory.DeleteClient(id);
                if (clientDelete > 0) {
                    MembershipUser membershipUser = Membership.GetUser(id);
                    membershipUser.IsApproved = false;
                    Membership.UpdateUser(membershipUser);
                    CacheClass.DeleteItem(CacheClass.CLIENT_LIST);
                    return RedirectToAction("Index", new { message = "Account has been successfully deleted" });
                } else {
                    return RedirectToAction("Index", new { message = "Account was not deleted" });
                }
           	} catch (Exception ex){
            	return RedirectToAction("Index", new { message = "(" + ERROR_DELETE.ToString() + ") An Exception has occurred: " + ex.ToString() });
            }
        }

        // **************************************
        // URL: /Accounts/UnDelete
        // **************************************

        [Authorize(Roles = "Admin")]
        public ActionResult UnDelete(Guid id) {
            try {
                // Mirrors Delete: a positive count re-approves the Membership user so it can log
                // on again, and every outcome returns to the Deleted list.
                int clientDelete = AccountFactory.UnDeleteClient(id);
                if (clientDelete > 0) {
                    MembershipUser membershipUser = Membership.GetUser(id);
                    membershipUser.IsApproved = true;
                    Membership.UpdateUser(membershipUser);
                    CacheClass.DeleteItem(CacheClass.CLIENT_LIST);
                    return RedirectToAction("Deleted", new { message = "Account has been successfully undeleted" });
                }
                else {
                    return RedirectToAction("Deleted", new { message = "Account was not undeleted" });
                }
            }
            catch (Exception ex) {
                return RedirectToAction("Deleted", new { message = "(" + ERROR_DELETE.ToString() + ") An Exception has occurred: " + ex.ToString() });
            }
        }

        // **************************************
        // ERROR HANDLING
        // **************************************

        private static string GetMembershipCreateStatusString(MembershipCreateStatus createStatus)
        {
            // Turns a CreateUser failure status into text for the form; any status not listed
            // falls to the default message.
            switch (createStatus)
            {
                case MembershipCreateStatus.DuplicateUserName:
                    return "Account name already exists. Please enter a different user name.";

                case MembershipCreateStatus.DuplicateEmail:
                    return "An account name for that e-mail address already exists. Please enter a different e-mail address.";

                case MembershipCreateStatus.InvalidPassword:
                    return "The password provided is invalid. Please enter a valid password value.";

                case MembershipCreateStatus.InvalidEmail:
                    return "The e-mail address provided is invalid. Please check the value and try again.";

                case MembershipCreateStatus.InvalidAnswer:
                    return "The password retrieval answer provided is invalid. Please check the value and try again.";

                case MembershipCreateStatus.InvalidQuestion:
                    return "The password retrieval question provided is invalid. Please check the value and try again.";

                case MembershipCreateStatus.InvalidUserName:
                    return "The account name provided is invalid. Please check the value and try again.";

                case MembershipCreateStatus.ProviderError:
                    return "The authentication provider returned an error. Please verify your entry and try again. If the problem persists, please contact your system administrator.";

                case MembershipCreateStatus.UserRejected:
                    return "The account creation request has been canceled. Please verify your entry and try again. If the problem persists, please contact your system administrator.";

                default:
                    return "An unknown error occurred. Please verify your entry and try again. If the problem persists, please contact your system administrator.";
            }
        }
    }
}
