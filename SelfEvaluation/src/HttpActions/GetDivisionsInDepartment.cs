/*
 * Answers an HTTP request with a JSON string that lists the divisions in the department named by
 * the departmentId request parameter.
 */
using System.Collections.Specialized;
using System.Web;
using Newtonsoft.Json;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.HttpActions
{
    public class GetDivisionsInDepartment : IHttpAction
    {
        public string Execute(NameValueCollection requestParams)
        {
            // If ToNullableInt yields null, .Value throws InvalidOperationException before any
            // query runs.
            var departmentId = FormValue.ToNullableInt(requestParams, "departmentId").Value;

            var divisionRepository = new EntityRepository<Division>();
            var divisions = divisionRepository.GetList(new DivisionsInDepartmentQuery(departmentId));

            return JsonConvert.SerializeObject(divisions);
        }
    }
}
