/*
 * Sends visitors at the site root straight to the Accounts LogOn action and renders a plain
 * Privacy view.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.BusinessLogic;

namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("LogOn", "Accounts");
        }

        public ActionResult Privacy()
        {
            return View();
        }
    }
}
