/*
 * Lets a system administrator restore one response from an uploaded JSON file, while OnInit sends
 * everyone else away. The restore button reads the file and recreates the response under its
 * original Id if it is gone. It then inserts each listed response value the response does not
 * already have, keeping its Id. Values already present are skipped, so running the same file twice
 * adds nothing the second time.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Commands;
using Newtonsoft.Json.Linq;

namespace SelfEvaluation
{
    public partial class Restore : Page
    {
        private User currentUser;

        protected override void OnInit(EventArgs e)
        {
            currentUser = SelfEvaluation.Helpers.UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                // Redirect ends the request by default, so a missing user never reaches the type
                // check below.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }

            if (currentUser.UserType != "System Administrator")
            {
                Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
        }

        protected void btnRestore_Click(object sender, EventArgs e)
        {
            string responseJson = "";
            using (var reader = new StreamReader(fuResponseJson.PostedFile.InputStream))
            {
                responseJson = reader.ReadToEnd();
            }

            var jObject = JObject.Parse(responseJson);

            var evaluationRepository = new EvaluationRepository();
            var responseRepository = new ResponseRepository();
            // The response must exist before its values can be read and added to, so it is created
            // first and then loaded again by Id.
            if (responseRepository.GetById((int)jObject["Id"]) == null)
            {
                CommandExecutor.Execute(new RecreateResponseCommand((int)jObject["Id"], (int)jObject["EvaluationId"], (int)jObject["UserId"], (string)jObject["CvFileName"]));
            }

            var evaluation = evaluationRepository.GetById((int)jObject["EvaluationId"]);
            var response = responseRepository.GetById((int)jObject["Id"]);

            foreach (var rawResponseValue in jObject["ResponseValues"])
            {
                if (response.ResponseValues.FirstOrDefault(rv => rv.Id == (int)rawResponseValue["Id"]) == null)
                {
                    var responseValueId = (int)rawResponseValue["Id"];
                    var responseId = (int)rawResponseValue["ResponseId"];
                    var formObjectId = (int)rawResponseValue["FormObjectId"];
                    var fieldId = (int)rawResponseValue["FieldId"];
                    var evaluationId = (int)rawResponseValue["EvaluationId"];

                    // These nullable casts give null when the JSON value is null, so empty answers
                    // stay empty.
                    var intValue = (int?)rawResponseValue["IntValue"];
                    var stringValue = (string)rawResponseValue["StringValue"];
                    var boolValue = (bool?)rawResponseValue["BoolValue"];
                    var dateTimeValue = (DateTime?)rawResponseValue["DateTimeValue"];
                    int? choiceId = null;

                    // The form object is looked up in the evaluation named at the top of the file.
                    // If none matches, formObject is null and no choice is set.
                    var formObject = evaluation.FormObjects.FirstOrDefault(fo => fo.Id == formObjectId);
                    if (formObject is DropDownObject) // workaround can't get choice id
                    {
                        // Choices are matched by text: a StringValue of Yes picks the choice whose
                        // Text is Yes and takes its Id. With no match, choiceId stays null.
                        var choice = (formObject as DropDownObject).Field.Choices.FirstOrDefault(c => c.Text == stringValue);
                        if (choice != null)
                        {
                            choiceId = choice.Id;
                        }
                    }

                    CommandExecutor.Execute(new RecreateResponseValueCommand(responseValueId, responseId, fieldId, formObjectId, evaluationId, intValue, stringValue, boolValue, dateTimeValue, choiceId));
                }
            }
        }
    }
}
