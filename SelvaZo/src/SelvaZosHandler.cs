/*
 * Refreshes the stored applications with a single FQL query and stores newly reported ones.
 * handleApps reads every app from the repository and builds one query that matches each app by
 * app_id, or by canvas name when it has no id. It loads the XML results keyed by app_id, updates
 * each app found through updateAppFields, and deletes each app that is not found. updateAppFields
 * copies the fields present in a result row, marks the app resolved, stores it, appends its
 * policy, and passes its icon and logo urls to FacebookUtils.handleImage. handleApp stores an
 * unresolved app built from an app_info record. Failures are logged through Tracer.Debug.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.XPath;

using Facebook;
using Facebook.Rest;

namespace SelvaZo
{
    public class SelvaZosHandler
    {
        public static void handleApps(Api api)
        {
            try
            {
                // Blocked apps are refreshed too.
                bool includeBlocked = true;
                List<SelvaZolication> appList = FacebookThread.repository.getApps(includeBlocked);

                // Nothing is queried when the repository has no apps.
                if (appList.Count == 0) {    return; }


                // Only these columns are kept from each result row; they match the select list
                // below.
                HashSet<string> relevantKeys = new HashSet<string>(new string[] { "app_id", "canvas_name", 
                    "display_name", "description", "iphone_icon", "logo_url", "monthly_active_users", "category",
                    "subcategory", "company_name"});
                string query = @"SELECT app_id, iphone_icon, canvas_name, display_name, description, company_name, " +
                                    "monthly_active_users, category, subcategory, logo_url" + Environment.NewLine + " FROM application WHERE ";

                string whereCondition = string.Empty;
                // An app with no positive id and no canvas name adds no condition.
                foreach (SelvaZolication facebookApp in appList)
                {                        
                    // The " or " joiner goes before a condition that follows another one.
                    string joiner = (whereCondition != string.Empty) ? " or " : string.Empty;

                    // Two apps, one with id 12 and one with only the canvas name foo, give the
                    // condition app_id=12 or canvas_name="foo".
                    if ((facebookApp.appID <= 0) && (!string.IsNullOrEmpty(facebookApp.canvasName)))
                    {
                        // Backslashes are doubled before quotes are escaped, so a name a"b becomes
                        // a\"b inside the quoted literal and the added backslash is not doubled
                        // again.
                        string safeCanvasName = facebookApp.canvasName.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        whereCondition += joiner + "canvas_name=" + @"""" + safeCanvasName + @"""";
                    }
                    else if (facebookApp.appID > 0)
                    {
                        whereCondition += joiner + "app_id=" + facebookApp.appID;                            
                    }
                }

                query += whereCondition;

                // Results are requested as XML, which loadResultsByKey parses.
                api.Fql.UseJson = false;

                string strResults = api.Fql.Query(query);

                Dictionary<string, Dictionary<string, string>> results;

                // Results are keyed by app_id, so an app queried only by canvas name is looked up
                // below by the canvas name of each row. Each row is an "application" element.
                if (!FacebookUtils.loadResultsByKey(strResults, "application", "app_id", relevantKeys, out results))
                {
                    // A failed parse, like an empty result below, returns before the loop, so no
                    // app is updated or deleted in that case.
                    return;
                }

                if ((results == null) || (results.Count == 0))
                {
                    return;
                }


                // An app found neither by its id nor by its canvas name is deleted. An app queried by
                // canvas name leaves its entry without an id and, once found, is stored under its id.
                foreach (SelvaZolication facebookApp in appList)
                {
                    // An app with an id is looked up by that id as text, so 12 is looked up as
                    // "12".
                    string appIDAsString = facebookApp.appID.ToString();
                    if ((facebookApp.appID <= 0) && (!string.IsNullOrEmpty(facebookApp.canvasName)))
                    {
                        // The id-less entry is deleted before the search, so the app comes back
                        // only through updateAppFields; if several rows share the canvas name, the
                        // last one wins.
                        FacebookThread.repository.deleteApp(facebookApp);
                        foreach (KeyValuePair<string, Dictionary<string, string>> row in results)
                            if (row.Value.ContainsKey("canvas_name") && row.Value["canvas_name"] == facebookApp.canvasName)
                                appIDAsString = row.Key;
                    }

                    if (results.ContainsKey(appIDAsString))
                    {
                        updateAppFields(facebookApp, results[appIDAsString]);
                    }
                    else
                    {
                        FacebookThread.repository.deleteApp(facebookApp);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
         }


        /// <summary>
        /// Skips a null record and copies each field only when it is present (a positive number or
        /// a non-empty string), so the rest keep the defaults of a new SelvaZolication.
        /// </summary>
        public static void handleApp(Facebook.Schema.app_info app)
        {
            
            SelvaZolication newSelvaZo = new SelvaZolication();

            if (app == null) { return; }

            if (app.app_id > 0)
            {
                newSelvaZo.appID = app.app_id;
            }
            
            if (!string.IsNullOrEmpty(app.canvas_name))
            {
                newSelvaZo.canvasName = app.canvas_name;
            }

            if (!string.IsNullOrEmpty(app.company_name)) 
            {
                newSelvaZo.company = app.company_name;
            }

            if (!string.IsNullOrEmpty(app.description))
            {
                newSelvaZo.description.text = app.description;
            }

            if (app.monthly_active_users > 0)
            {
                newSelvaZo.monthlyActiveUsers = app.monthly_active_users;
            }

            if (!string.IsNullOrEmpty(app.display_name))
            {
                newSelvaZo.name.text = app.display_name;
            }

            // updateAppFields is the code here that later sets this flag to true.
            newSelvaZo.isResolved = false;
            FacebookThread.repository.appendApp(newSelvaZo);
        }

        private static void updateAppFields(SelvaZolication changingApp, Dictionary<string, string> resultField)
        {
            try
            {
                
                // TryParse writes 0 to appID when the text is not a number.
                if (resultField.ContainsKey("app_id"))
                    long.TryParse(resultField["app_id"], out changingApp.appID);

                // An existing canvas name is kept; only an empty one is filled from the row.
                if ( (changingApp.canvasName == string.Empty) && (resultField.ContainsKey("canvas_name")))
                    changingApp.canvasName = resultField["canvas_name"];

                if (resultField.ContainsKey("display_name"))
                    changingApp.name.text = resultField["display_name"];

                if (resultField.ContainsKey("description"))
                    changingApp.description.text = resultField["description"];

                if (resultField.ContainsKey("company_name"))
                    changingApp.company = resultField["company_name"];

                if (resultField.ContainsKey("monthly_active_users"))
                    long.TryParse(resultField["monthly_active_users"], out changingApp.monthlyActiveUsers);

                if (resultField.ContainsKey("category"))
                    changingApp.category= resultField["category"];

                if (resultField.ContainsKey("subcategory"))
                    changingApp.subcategory = resultField["subcategory"];
                
                // The app is stored and its policy appended only after its fields are filled, so
                // both see the updated id and name.
                changingApp.isResolved = true;

                FacebookThread.repository.appendApp(changingApp);

                FacebookThread.policyManager.appanedAppPolicy(changingApp);


                string srcIconURL = string.Empty;
                string srcLogoURL = string.Empty;
                   
                if (resultField.ContainsKey("iphone_icon"))
                    srcIconURL = resultField["iphone_icon"];

                if (resultField.ContainsKey("logo_url"))
                    srcLogoURL = resultField["logo_url"];

                // The icon and the logo go to handleImage with false and true as the third
                // argument, each only when its url is non-empty.
                if (srcIconURL != string.Empty)
                {
                    FacebookUtils.handleImage(changingApp.appID, eObjectType.APP, false, srcIconURL);
                }

                if (srcLogoURL != string.Empty)
                {
                    FacebookUtils.handleImage(changingApp.appID, eObjectType.APP, true, srcLogoURL);
                }
                
            }
            catch (Exception ex)
            {
                // An exception after appendApp leaves the app stored but its images not handled.
                Tracer.Debug(ex);
            }
        }
        
    }
}
