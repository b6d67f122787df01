/*
 * Imports users from the first worksheet of an uploaded Excel workbook, treating the first row as
 * a header and each later row as one user keyed by the login in column A. A first pass over all
 * rows creates or updates users from columns B through P. A second pass rebuilds each user's
 * "Primary" workflow steps from the approver logins in columns Q through Z. Both passes run inside
 * one unit of work that is committed once at the end, after which the form panel is hidden and the
 * results panel is shown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security; using SelfEvaluation.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ClosedXML.Excel;
using SelfEvaluation.Configuration;
using SelfEvaluation.Configuration;
using SelfEvaluation.Configuration;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Helpers;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Admin.Users
{
    public partial class Import : System.Web.UI.Page
    {
        /// <summary>
        /// Only defers to the base page and adds no setup of its own.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Work happens only when the page's validators pass; otherwise nothing is read or saved.
        /// The repositories are created up front and shared by both passes.
        /// </summary>
        protected void btnImportUsers_Click(object sender, EventArgs e)
        {
            UserRepository userRepository = new UserRepository();
            DepartmentRepository departmentRepository = new DepartmentRepository();
            DivisionRespository divisionRespository = new DivisionRespository();
            SubdivisionRespository subdivisionRespository = new SubdivisionRespository();
            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();

            if (Page.IsValid)
            {
                // The uploaded stream is read directly, and only the first worksheet is imported;
                // any other sheets are ignored.
                var workbook = new XLWorkbook(fuUserFile.FileContent);
                var worksheet = workbook.Worksheets.FirstOrDefault();

                // Loop through the workbook 2x to make our job a little easier. 
                // Loop through worksheet once to save initial users.
                using (UnitOfWork unitOfWork = UnitOfWork.Start())
                {
                    // Skip(1) drops the header row. A user already found by login is updated in
                    // place, so importing the same sheet again overwrites fields rather than
                    // adding duplicate users.
                    foreach (IXLRow row in worksheet.Rows().Skip(1))
                    {
                        string parsedString;
                        string username = row.Cell("A").Value.ToString();
                        User user = userRepository.GetByLogin(username); // Update if exists
                        if (user == null) { user = new User() { Login = username }; } // Save new if doesn't

                        // Each column is applied only when TryGetValue succeeds; otherwise the
                        // user's current value is kept.
                        if (row.Cell("B").TryGetValue(out parsedString))
                            user.Email = parsedString;

                        if (row.Cell("C").TryGetValue(out parsedString))
                            user.EmployeeNumber = parsedString;

                        if (row.Cell("D").TryGetValue(out parsedString))
                            user.FirstName = parsedString;

                        if (row.Cell("E").TryGetValue(out parsedString))
                            user.MiddleName = parsedString;

                        if (row.Cell("F").TryGetValue(out parsedString))
                            user.LastName = parsedString;

                        if (row.Cell("G").TryGetValue(out parsedString))
                        {
                            // Column G sets the user type only if it names a role configured in
                            // RoleSettings; an unknown role name is ignored and the old type is
                            // kept.
                            bool helo = RoleSettings.Current.Roles.Cast<Role>().Any(r => r.Name == parsedString);
                            if (helo)
                            {
                                user.UserType = parsedString;
                            }
                        }

                        if (row.Cell("H").TryGetValue(out parsedString))
                        {
                            // The yes/no columns compare case-insensitively: "Yes" or "YES" gives
                            // true, and any other text, including "Y", gives false.
                            user.CanBeLinkedUser = parsedString.ToLower() == "yes" ? true : false;
                        }

                        if (row.Cell("I").TryGetValue(out parsedString))
                            user.ExcludeFromWorkflow = parsedString.ToLower() == "yes" ? true : false;

                        // Column J is stored as written. The second pass builds workflow steps
                        // only when this value is exactly "Yes", with that capitalisation.
                        if (row.Cell("J").TryGetValue(out parsedString))
                            user.EvaluationRequired = parsedString;

                        if (row.Cell("K").TryGetValue(out parsedString))
                            user.EvaluationNotRequiredReason = parsedString;

                        if (row.Cell("L").TryGetValue(out parsedString))
                            user.EvaluationNotRequiredOther = parsedString;

                        if (row.Cell("M").TryGetValue(out parsedString))
                        {
                            // Department, division and subdivision are looked up by name, and
                            // whatever the lookup returns is assigned, replacing the current
                            // value.
                            var department = departmentRepository.GetByName(parsedString);
                            user.Department = department;
                        }

                        if (row.Cell("N").TryGetValue(out parsedString))
                        {
                            var division = divisionRespository.GetByName(parsedString);
                            user.PrimaryDivision = division;

                        }

                        if (row.Cell("O").TryGetValue(out parsedString))
                        {
                            var subdivision = subdivisionRespository.GetByName(parsedString);
                            user.PrimarySubdivision = subdivision;
                        }

                        if (row.Cell("P").TryGetValue(out parsedString))
                            user.TorrelioRank = parsedString;


                        // A row whose user ends up with no user type, such as a new login with no
                        // valid role in column G, is not saved.
                        if (user.UserType.IsNotNullOrEmpty())
                        {
                            userRepository.Save(user);
                        }
                    }

                    // Loop through worksheet a second time to add the workflow steps.
                    foreach (IXLRow row in worksheet.Rows().Skip(1))
                    {
                        // By now the first pass has saved the users from every row, so approvers
                        // in Q–Z may name users whose rows come later in the sheet. A row whose
                        // login has no saved user is skipped.
                        string username = row.Cell("A").Value.ToString();
                        User user = userRepository.GetByLogin(username);

                        if (user == null)
                            continue;

                        // The role's workflow rights decide whether this user submits responses
                        // and so needs a workflow.
                        Role role = RoleSettings.For(user.UserType);
                        int workflowStepCounter = 1;

                        // Existing Primary steps are deleted for every user found here, even when
                        // no new steps are added below, so an import replaces the Primary workflow
                        // rather than appending to it.
                        workflowStepRepository.DeleteAllForUser(user.Id, "Primary");

                        if (role.WorkflowRights.SubmitsResponse && user.EvaluationRequired == "Yes")
                        {
                            string parsedString;
                            // The user's own step takes position 1, and approvers follow in column
                            // order.
                            user.WorkflowSteps.Add(new WorkflowStep() { WorkflowType = "Primary", WorkflowUser = user, StepUser = user, Position = workflowStepCounter });
                            workflowStepCounter++;

                            // Example: Q holds a known login, R an unknown login and S a known
                            // login, giving positions 1 (the user), 2 (Q) and 3 (S). Unknown or
                            // empty cells are skipped without using up a position.
                            List<string> columns = new List<string> { "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" }; // workflow columns
                            
                            foreach (string column in columns)
                            {
                                parsedString = string.Empty;
                                if (row.Cell(column).TryGetValue(out parsedString) && parsedString.IsNotNullOrEmpty())
                                {
                                    var stepUser = userRepository.GetByLogin(parsedString);
                                    if (stepUser == null)
                                        continue;
                                    user.WorkflowSteps.Add(new WorkflowStep() { WorkflowType = "Primary", WorkflowUser = user, StepUser = stepUser, Position = workflowStepCounter });
                                    workflowStepCounter++;
                                }
                            }
                            userRepository.Save(user);   
                        }
                    }

                    // This is the single commit for both passes; an exception before this point
                    // leaves the unit of work uncommitted.
                    unitOfWork.Commit();
                }

                // Switching panels shows the results view; no per-row outcome is reported.
                pnlInputForm.Visible = false;
                pnlResults.Visible = true;
            }
        }
    }
}
