/*
 * Represents a user with identity, name, title and organizational placement fields, and derives
 * display strings from them. AliasOrSelf and Aliases resolve lazily, through repository queries
 * chosen by UserType, which users this one acts for. They cache the result on the instance, so
 * each lookup happens once per object. The purview checks decide department-wide access from
 * administrator assignments, and faculty-administrator reach by loading that administrator's
 * users.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Iesi.Collections.Generic;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Domain.Entities
{
    public class User : IEntity
    {
        /// <summary>
        /// Caches for AliasOrSelf and Aliases; null means not yet resolved. Nothing resets them, so
        /// later changes to UserType, Department or PrimaryDivision do not take effect on the same
        /// instance.
        /// </summary>
        private User alias = null;
        private List<User> aliases = null;

        public User()
        {
            // Defaults: included in workflow, and both collections start empty rather than null.
            this.ExcludeFromWorkflow = false;
            this.AdministratorAssignments = new List<AdministratorAssignment>();
            this.WorkflowSteps = new List<WorkflowStep>();
        }

        public virtual int Id { get; set; }
        public virtual string Login { get; set; }
        public virtual string PartnersUser { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string MiddleName { get; set; }
        public virtual string LastName { get; set; }
        public virtual string EmployeeNumber { get; set; }
        public virtual string DisplayName
        {
            // Built from first and last name only; MiddleName is not used. For example "Ann" and
            // "Lee" give "Lee, Ann".
            get { return User.ParseDisplayName(this.FirstName, this.LastName); }
        }
        public virtual string Email { get; set; }
        public virtual string UserType { get; set; }
        public virtual bool CanBeLinkedUser { get; set; }
        public virtual bool CanAssumeDelegateRole { get; set; }
        public virtual bool AbbreviatedReview { get; set; }
        public virtual string EvaluationRequired { get; set; }
        public virtual string EvaluationNotRequiredReason { get; set; }
        public virtual string EvaluationNotRequiredOther { get; set; }
        public virtual string SecondaryEvaluationRequired { get; set; }
        public virtual string SecondaryEvaluationNotRequiredReason { get; set; }
        public virtual string SecondaryEvaluationNotRequiredOther { get; set; }
        public virtual bool ExcludeFromWorkflow { get; set; }
        public virtual bool ExcludeFromReminders { get; set; }
        public virtual string HospitalTitlePrefix { get; set; }
        public virtual string HospitalTitle { get; set; }
        public virtual string ElrerexTitle { get; set; }
        public virtual string TorrelioRank { get; set; }
        public virtual string HmsRank { get; set; }
        public virtual string FullHospitalTitle
        {
            // With prefix "Associate" and title "Professor" this yields "Associate Professor"; a
            // null or empty prefix returns the title unchanged.
            get { return ParseFullTitle(HospitalTitlePrefix, HospitalTitle); }
        }
        public virtual DateTime? HospitalEffectiveDate { get; set; }
        public virtual DateTime? HospitalInactiveDate { get; set; }
        public virtual string MedicalSchoolTitlePrefix { get; set; }
        public virtual string MedicalSchoolTitle { get; set; }
        public virtual string FullMedicalSchoolTitle
        {
            get { return ParseFullTitle(MedicalSchoolTitlePrefix, MedicalSchoolTitle); }
        }
        public virtual DateTime? MedicalSchoolEffectiveDate { get; set; }
        public virtual DateTime? MedicalSchoolInactiveDate { get; set; }
        public virtual int? YearsInRank { get; set; }
        public virtual Department Department { get; set; }
        public virtual Division PrimaryDivision { get; set; }
        public virtual Subdivision PrimarySubdivision { get; set; }
        public virtual User PrimaryDelegate { get; set; }
        public virtual Division SecondaryDivision { get; set; }
        public virtual Subdivision SecondarySubdivision { get; set; }
        public virtual User SecondaryDelegate { get; set; }
        public virtual Division ClinicalDivision { get; set; }
        public virtual bool ResearchOnly { get; set; }
        public virtual User AlterEgo { get; set; }

        public virtual IList<AdministratorAssignment> AdministratorAssignments { get; set; }
        public virtual IList<WorkflowStep> WorkflowSteps { get; set; }

        public virtual User AliasOrSelf
        {
            get
            {
                if (this.alias == null)
                {
                    // Only department and division administrators are looked up; every other
                    // UserType falls straight through to the self fallback.
                    var xrepository = new EntityRepository<User>();

                    if (this.UserType == "Department Administrator")
                    {
                        // Requires Department to be set for this user type; a null Department
                        // throws here.
                        this.alias = xrepository.GetOne(new DepartmentChairForDepartmentQuery(this.Department.Id));
                    }
                    else if (this.UserType == "Division Administrator")
                    {
                        // Same for PrimaryDivision; the chief of that division becomes the alias.
                        this.alias = xrepository.GetOne(new DivisionChiefForDivisionQuery(this.PrimaryDivision.Id));
                    }

                    if (this.alias == null)
                    {
                        // Caching this user as its own alias means the property never returns null
                        // and a failed lookup is not repeated.
                        this.alias = this;
                    }
                }

                return this.alias;
            }
        }

        public virtual List<User> Aliases
        {
            get
            {
                if (this.aliases == null)
                {
                    // Faculty administrators get their alias list from the repository; any other
                    // user gets a one-item list holding itself.
                    if (this.UserType == "Faculty Administrator")
                    {
                        Repositories.UserRepository xrepository = new Repositories.UserRepository();

                        this.aliases = xrepository.GetAliasesForFacultyAdministrator(this.Id);
                    }
                    else
                    {
                        this.aliases = new List<User>();
                        this.aliases.Add(this);
                    }
                }

                // The cached list itself is returned, so a caller that adds or removes items
                // changes what later calls see.
                return this.aliases;
            }
        }

        public virtual Boolean HasDepartmentLevelPurview(List<AdministratorAssignment> assignments)
        {
            // Counts only assignments scoped to a whole department, meaning a Department with
            // neither Division nor Subdivision; a null list throws.
            int xdepartmentRoleCount = assignments.Count(x => x.Department != null && x.Division == null && x.Subdivision == null);

            // System administrators pass regardless of the assignments supplied.
            return this.UserType == "System Administrator" || xdepartmentRoleCount > 0;
        }

        public virtual bool HasFacultyAdministratorPurview(User user)
        {
            Repositories.UserRepository xrepository = new Repositories.UserRepository();

            // Loads this administrator's full purview list on every call, without caching, and
            // matches by Id; a null user throws.
            return xrepository.GetUsersInFacultyAdministratorPurview(this.Id).Any(x => x.Id == user.Id);
        }

        #region IEntity Members

        /// <summary>
        /// Saves the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public virtual void Save(SqlCommand command)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public virtual void Delete(SqlCommand command)
        {
            throw new NotImplementedException();
        }

        #endregion

        public static string ParseDisplayName(string firstName, string lastName)
        {
            // Both names give "Last, First"; with only one present that name is returned alone,
            // and with neither an empty string.
            if (!String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName))
                return String.Format("{0}, {1}", lastName, firstName);

            else if (!String.IsNullOrEmpty(lastName))
                return lastName;

            else if (!String.IsNullOrEmpty(firstName))
                return firstName;

            else
                return String.Empty;
        }

        private string ParseFullTitle(string titlePrefix, string title)
        {
            if (String.IsNullOrEmpty(titlePrefix))
            {
                return title;
            }
            else
            {
                return String.Format("{0} {1}", titlePrefix, title);
            }
        }
    }
}
