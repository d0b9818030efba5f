/*
 * Renders a view to a string of markup instead of the response: the photo list becomes the
 * controller's ViewData model, the view writes into a StringWriter, and its text is returned. The
 * controller's model is replaced as a side effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using ca.PriveRen.BraleRix.Common;

namespace ca.PriveRen.BraleRix.Website.Helpers
{
    public class RawHtmlHelpers
    {
        public static string RenderPartialViewToString(Controller controller, ViewEngineResult viewResult, List<PhotoListItem> model)
        {
            controller.ViewData.Model = model;

            using (StringWriter sw = new StringWriter())
            {
                var viewContext = new ViewContext(controller.ControllerContext, viewResult.View, controller.ViewData, controller.TempData, sw);

                // Render the view into the String Builder
                viewResult.View.Render(viewContext, sw);

                // return the rendered view
                return sw.ToString();
            }
        }
    }
}
