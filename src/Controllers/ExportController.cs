#region

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Web.Security;
using ca.PriveRen.BraleRix.Common;
using ca.PriveRen.BraleRix.BusinessLogic;
using System.IO;

#endregion



namespace ca.PriveRen.BraleRix.Website.Controllers
{
    public class ExportController : Controller
    {

        #region [ DATA REPORTS Controller functions ]

        [Authorize(Roles = "Admin,Client")]
        public ActionResult DataReports()
        {
            DataReportsModel drm = RecordFactory.GetDataReportsModel(this.User);
            return View(drm);
        }

        [HttpPost()]
        [Authorize(Roles = "Admin,Client")]
        public ActionResult DoReport(List<int> recIdList, DateTime startDate, DateTime endDate, string filterCategory, string filterClient, string repName)
        {
            if (recIdList == null || recIdList.Count == 0)
            {
                ModelState.AddModelError("Reports", "Please select at least one item to report on.");
                DataReportsModel drm = RecordFactory.GetDataReportsModel(this.User);
                drm.StartDate = startDate;
                drm.EndDate = endDate;
                drm.recIdList = recIdList;
                drm.filterCategory = filterCategory;
                drm.filterClient = filterClient;
                return View("DataReports", drm);
            }

            //redirect accordingly if user chooses 'Customer Report' otherwise default to the report's default settings
            if (repName.Equals("Customer Report"))
            {
                return CustomerReport(new CustomerReportModel(repName, recIdList, startDate, endDate, filterCategory, filterClient));
            }

            return GenerateReport(recIdList, startDate, endDate, filterCategory, filterClient, repName);
        }

        [Authorize(Roles = "Admin,Client")]
        public ActionResult CustomerReport(CustomerReportModel model)
        {
            if (model == null || model.RecIdList == null || model.RecIdList.Count == 0)
            {
                return RedirectToAction("DataReports");
            }

            //build columns and show the model
            model.Columns = ColumnHelper.buildCustomerColumns();

            //fill seedlot names
            model.RecNames = RecordFactory.GetSeedLotsForRecordIds(model.RecIdList);
            
            return View("CustomerReport", model);
        }

        [HttpPost()]
        [Authorize(Roles = "Admin,Client")]
        public ActionResult CustomerReport(string repName, List<int> recIdList, DateTime startDate, DateTime endDate, string filterCategory, string filterClient, List<int> columns)
        {
            //Error checking - if there's no RecordIDs we still need to return it to reports page
            //w/error message
            if (recIdList == null || recIdList.Count() == 0)
            {
                ModelState.AddModelError("Reports", "Please select at least one item to report on.");
                DataReportsModel drm = RecordFactory.GetDataReportsModel(this.User);
                drm.StartDate = startDate;
                drm.EndDate = endDate;
                drm.recIdList = recIdList;
                drm.filterCategory = filterCategory;
                drm.filterClient = filterClient;
                return View("DataReports", drm);
            }

            //error checking - if there's no selected columns we need to return it back to the 
            //customer report page w/error message
            if (columns == null || columns.Count() == 0)
            {
                ModelState.AddModelError("Reports", "Please select at least one column to show");
                return CustomerReport(new CustomerReportModel(repName, recIdList, startDate, endDate, filterCategory, filterClient));
            }

            //build columns and select the ones the user wants
            var cols = ColumnHelper.buildCustomerColumns();
            ColumnHelper.selectColumns(cols, columns);

            return GenerateReport(recIdList, startDate, endDate, filterCategory, filterClient, repName, cols);
        }

        /// <summary>
        /// Generates and returns a report
        /// </summary>
        /// <param name="recIdList">list of seedlot item IDs</param>
        /// <param name="startDate">start date for the report</param>
        /// <param name="endDate">end date for the report</param>
        /// <param name="repName">name of the report</param>
        /// <param name="columns">list of columns from customerReport</param>
        /// <returns>Report CSV file</returns>
        private ActionResult GenerateReport(List<int> recIdList, DateTime startDate, DateTime endDate,
            string filterCategory, string filterClient, string repName, List<ColumnModel> columns = null)
        {
            try
            {
                //get csv content from report building factory
                string result = ExportFactory.GetReport(this.User, recIdList, repName, startDate, endDate, columns);

                //check for emptiness
                if (String.IsNullOrEmpty(result))
                {
                    ModelState.AddModelError("Reports", "No results found. Please adjust the date range.");
                    DataReportsModel drm = RecordFactory.GetDataReportsModel(this.User);
                    drm.StartDate = startDate;
                    drm.EndDate = endDate;
                    drm.recIdList = recIdList;
                    drm.filterCategory = filterCategory;
                    drm.filterClient = filterClient;
                    return View("DataReports", drm);
                }

                return ReturnCSV(result, repName);
            }
            catch (Exception err)
            {
                return ReturnCSV(err.ToString(), "error");
            }
        }

        /// <summary>
        /// Get the csv files for one seed lot - ajax call, therefore no authentication needed
        /// </summary>
        /// <param name="id">record id of the chosen seed lot</param>
        /// <returns>CSV file</returns>
        [HttpPost]
        public ActionResult ExportSingleSeedLot(int id)
        {
            try
            {
                var result = ExportFactory.ExportSingleSeedLot(this.User, id);

                // Get the Seed lot name for the reporting CSV file name
                var file = RecordFactory.GetSeedLotForRecordId(id);


                return ReturnCSV(result, file);
            }
            catch (Exception)
            {
                // error occurred, just give me something good
                return ReturnCSV("", "error");
            }
        }

        /// <summary>
        /// Export history log for data reports page
        /// </summary>
        /// <param name="id">record id of seedlot</param>
        /// <returns>csv with contents of the history log define by the history reports generation page</returns>
        [HttpPost]
        public ActionResult ExportHistory(int id)
        {
            try
            {
                if (Session["HistorySettings"] != null)
                {
                    var settings = (HistorySettingsModel)Session["HistorySettings"];
                    var result = ExportFactory.ExportHistory(settings);

                    // Get the Seed lot name for the reporting CSV file name
                    var file = RecordFactory.GetSeedLotForRecordId(id) + "_History";

                    return ReturnCSV(result, file);
                }
                else
                {
                    return ReturnCSV("", "error");
                }
            }
            catch (Exception)
            {
                return ReturnCSV("", "error");
            }
        }

        #endregion

        #region [ EXPORT FUNCTIONS - Accounts, Clients, Scouts]

        /// <summary>
        /// Run the complete export on ACTIVE ACCOUNT table (no reason not to use it all)
        /// </summary>
        /// <returns>List of all accounts as a csv</returns>
        [HttpPost]
        [Authorize(Roles = "Admin")]
        public FileContentResult ExportAccounts()
        {
            try
            {
                var result = ExportFactory.ExportAccounts();
                return ReturnCSV(result, "Accounts");
            }
            catch (Exception)
            {
                // error occurred, just give me something good
                return ReturnCSV("", "error");
            }
        }

        /// <summary>
        /// Run the complete export on a CLIENT 
        /// If you are a client, you can only export your own set of information
        /// If you are an admin, you can export the information of any client
        /// </summary>
        /// <returns>CSV file</returns>
        [HttpPost]
        public FileContentResult ExportClients()
        {
            try
            {
                var result = ExportFactory.ExportClients(this.User);
                return ReturnCSV(result, "Clients");
            }
            catch (Exception)
            {
                // error occurred, just give me something good
                return ReturnCSV("", "error");
            }
        }

        /// <summary>
        /// Run the complete export on SCOUTS
        /// </summary>
        /// <returns>Csv file</returns>
        [HttpPost]
        [Authorize(Roles = "Admin")]
        public FileContentResult ExportScouts()
        {
            try
            {
                var result = ExportFactory.ExportScouts();
                return ReturnCSV(result, "Scouts");
            }
            catch (Exception)
            {
                // error occurred, just give me something good
                return ReturnCSV("", "error");
            }
        }

        /// <summary>
        /// Sends the csv file to the user
        /// </summary>
        /// <param name="csv">the csv</param>
        /// <param name="type">the name of what is being exported (used in file name)</param>
        /// <returns>a csv</returns>
        [Authorize(Roles = "Admin,Client")]
        private FileContentResult ReturnCSV(string csv, string type)
        {
            //ready to send to user
            var result = Encoding.UTF8.GetBytes(csv);

            //filename send back generic file name based on date and time of day
            string role = "";
            if (User.IsInRole("Client"))
            {
                role = "Client-";
            }

            //pull the products name from the app config
            string product = ConfigurationManager.AppSettings["ProductName"];

            string fileName = product + "-" + type.Replace(" ", "_") + "-" + role + DateTime.Now.Ticks.ToString() + ".csv";

            return File(result, "text/csv", fileName);
        }

        #endregion
    }
}
