using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace ca.PriveRen.BraleRix.Website.UIHelpers{
    public static class UIHelpers{
        public static MvcHtmlString Message(this HtmlHelper helper, string msg){
            return MvcHtmlString.Create(string.Format("<div class=\"message\"><div class=\"message_inner\">{0}</div><div class=\"clear_both\"></div></div>", msg));
        }

        /// <summary>
        /// Html.AntiForgeryToken for a page with a form per row. Mono does not hand a cookie set on the response on to
        /// Request.Cookies, so on a first visit each call would set a cookie token of its own and only the last form's
        /// token would match; handing it on makes every form of the page share one cookie token.
        /// </summary>
        public static MvcHtmlString RowAntiForgeryToken(this HtmlHelper helper)
        {
            MvcHtmlString token = helper.AntiForgeryToken();
            HttpContextBase context = helper.ViewContext.HttpContext;
            foreach (string name in context.Response.Cookies.AllKeys.Where(n => n.StartsWith("__RequestVerificationToken") && context.Request.Cookies[n] == null))
            {
                context.Request.Cookies.Set(context.Response.Cookies[name]);
            }
            return token;
        }

        public static MvcHtmlString MyValidationSummary(this HtmlHelper helper, bool excludePropertyErrors, string msg)
        {
          
            if (!helper.ViewData.ModelState.IsValid)
            {
                return MvcHtmlString.Create(string.Format("<div class=\"message\"><div class=\"message_inner\">{0}</div><div class=\"clear_both\"></div></div>", helper.ValidationSummary(excludePropertyErrors,msg)));
            }
            return MvcHtmlString.Create("");
        }

        public static MvcHtmlString LoginValidationSummary(this HtmlHelper helper, bool excludePropertyErrors, string msg)
        {

            if (!helper.ViewData.ModelState.IsValid)
            {
                return MvcHtmlString.Create(string.Format("<div class=\"message login_msg\"><div class=\"message_inner\">{0}</div><div class=\"clear_both\"></div></div>", helper.ValidationSummary(excludePropertyErrors, msg)));
            }
            return MvcHtmlString.Create("");
        }
    }
}
