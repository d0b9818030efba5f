/*
 * Prepares the web application at start: the database is created if missing, then areas, a global
 * error filter, the routes and a custom model metadata provider are registered.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ca.PriveRen.BraleRix.Website
{
    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters) {
            filters.Add(new HandleErrorAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes) {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Record routes are tried before Default and require a recordId after controller and
            // action, with isFromEdit defaulting to false. Any URL of four to six segments
            // starting with records matches this route first, so TentRecordDetails is reached only
            // with seven or eight.
            routes.MapRoute("RecordTables", "records/{controller}/{action}/{recordId}/{isFromEdit}/{id}", new { controller = "Records", action = "Index", isFromEdit = false, id = UrlParameter.Optional} );

            routes.MapRoute("TentRecordDetails", "records/{controller}/{action}/{recordId}/{isFromEdit}/{isFromCurrent}/{tentId}/{id}", new { controller = "Records", action = "Index", isFromEdit = false, isFromCurrent = false, id = UrlParameter.Optional, tentId = UrlParameter.Optional} );

            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional } // Parameter defaults
            );
        }

        protected void Application_Start() {
            DataAccess.Database.CreateIfMissing();
            AreaRegistration.RegisterAllAreas();
            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);

            //Overrides the default metadata provider with our own
            ModelMetadataProviders.Current = new DisplayNameMetaDataProvider();
        }
    }
}
