/*
 * Handles a custom report request. It reads department, division and subdivision ids, an
 * excludeSecondary flag and a JSON list of query expressions from the request parameters. It then
 * asks the administration plugin for the matching report items for the current login user and
 * returns them as JSON with camel-cased property names. When no department id is given, it returns
 * an empty JSON array instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace SelfEvaluation.HttpActions
{
    /// <summary>
    /// HTTP request handler to provide raw data for the requested canned report.
    /// </summary>
    public class GetCustomReportResults: IHttpAction
    {
        /// <summary>
        /// The expressions are parsed before the department check, so malformed expression JSON
        /// throws even when the result would be empty.
        /// </summary>
        public string Execute(NameValueCollection requestParams)
        {
            // Get the user's authorization domain.
            int? departmentId = FormValue.ToNullableInt(requestParams, "departmentId");
            // Division and subdivision stay nullable and are passed on unchanged, so the plugin
            // decides how a missing value narrows the results.
            int? divisionId = FormValue.ToNullableInt(requestParams, "divisionId");
            int? subdivisionId = FormValue.ToNullableInt(requestParams, "subdivisionId");

            // Get excludeSecondary flag 
            bool excludeSecondary = FormValue.ToBool(requestParams, "excludeSecondary");
                                    
            // Get reviewType flag 
            string reviewType = requestParams["reviewType"];
            
          
            // Get the report expressions...
            List<CustomReportQueryExpression> expressions = JsonConvert.DeserializeObject<List<CustomReportQueryExpression>>(requestParams["expressions"], new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

            // Get the raw report data from the database...
            if (!departmentId.HasValue)
                return JsonConvert.SerializeObject(new List<CustomReportItem>(), Formatting.None, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
            // This point is reached only when a department id is present, so departmentId.Value
            // below cannot throw.
            IAdministrationPlugin administrationPlugin = PluginLoader.GetAdministrationPlugin();
            // Results are scoped to UserSession.Current.LoginUser, so the current session must
            // already have a logged-in user.
            List<CustomReportItem> resultList = administrationPlugin.GetCustomReportItems(UserSession.Current.LoginUser, departmentId.Value, divisionId, subdivisionId, excludeSecondary, expressions);
                                                    
            // Convert it to JSON and return it...
            return JsonConvert.SerializeObject(resultList, Formatting.None, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
            
        }
    }
}
