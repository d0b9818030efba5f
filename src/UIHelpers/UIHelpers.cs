using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace ca.PriveRen.BraleRix.Website.UIHelpers{
    public static class UIHelpers{
        public static MvcHtmlString Message(this HtmlHelper helper, string msg){
            return MvcHtmlString.Create(string.Format("<div class=\"message\"><div class=\"message_inner\">{0}</div><div class=\"clear_both\"></div></div>", msg));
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
