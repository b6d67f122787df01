/*
 * Code-behind for the admin page that lists departments and saves or deletes departments,
 * divisions and subdivisions. OnInit sends visitors without a logged-in user to the login page.
 * Each button handler follows the same steps: open a UnitOfWork, load the record named by a hidden
 * id field (or create a new one), copy in the text box values, save or delete, commit, then rebind
 * the repeater. The three hidden fields hfDepartmentId, hfDivisionId and hfSubdivisionId are
 * shared by all handlers. The division save reads its parent from hfDepartmentId, and the
 * subdivision save reads its parent from hfDivisionId.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain;

namespace SelfEvaluation.Admin.Departments
{
    public partial class List : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            // A null LoginUser means nobody is logged in for this session.
            User user = UserSession.Current.LoginUser;
            if (user == null)
            {
                // The current path and query go into the redirect parameter, so the login page can
                // return the user here. The return stops the rest of OnInit if execution continues
                // past the redirect.
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
                return;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // On the first request the list is bound here. Every postback handler rebinds after
            // its own commit instead, so the repeater shows the data as stored after the change.
            if (!this.Page.IsPostBack)
            {
                RefreshDepartmentList();
            }
        }

        /// <summary>
        /// Reads every department through a new repository and binds the list to rptDepartments. No
        /// unit of work is used for this read.
        /// </summary>
        private void RefreshDepartmentList()
        {
            DepartmentRepository departmentRepository = new DepartmentRepository();
            List<Department> departments = departmentRepository.GetAll();
            rptDepartments.DataSource = departments;
            rptDepartments.DataBind();
        }

        protected void btnSaveDepartment_Click(object sender, EventArgs e)
        {
            // Commit is reached only when every step above it finishes without an exception.
            using (UnitOfWork work = UnitOfWork.Start())
            {
                DepartmentRepository departmentRepository = new DepartmentRepository();
                Department department = null;

                // When the hidden field yields an id, that existing department is loaded and
                // updated, for example "12" loads department 12. When it yields no id, a new
                // Department is created and saved.
                if (hfDepartmentId.Value.ToNullableInt().HasValue)
                {
                    department = departmentRepository.GetById(hfDepartmentId.Value.ToNullableInt().Value);
                }
                else
                {
                    department = new Department();
                }
                department.Name = tbDepartmentName.Text;
                // Active is parsed from free text through the ToBool helper rather than taken from
                // a checkbox.
                department.Active = tbDepartmentActive.Text.ToBool();

                departmentRepository.Save(department);

                work.Commit();
            }

            RefreshDepartmentList();
        }

        protected void btnSaveDivision_Click(object sender, EventArgs e)
        {
            using (UnitOfWork work = UnitOfWork.Start())
            {
                DepartmentRepository departmentRepository = new DepartmentRepository();
                DivisionRespository divisionRepository = new DivisionRespository();
                Division division = null;

                if (hfDivisionId.Value.ToNullableInt().HasValue)
                {
                    division = divisionRepository.GetById(hfDivisionId.Value.ToNullableInt().Value);
                }
                else
                {
                    division = new Division();
                }                
                division.Name = tbDivisionName.Text;
                division.Active = tbDivisionActive.Text.ToBool();

                // The parent comes from the department hidden field. If that field yields no id,
                // Department is not touched: an existing division keeps its old parent and a new
                // one gets none.
                if (hfDepartmentId.Value.ToNullableInt().HasValue)
                {
                    division.Department = departmentRepository.GetById(hfDepartmentId.Value.ToNullableInt().Value);
                }

                divisionRepository.Save(division);

                work.Commit();
            }

            RefreshDepartmentList();
        }

        protected void btnSaveSubdivision_Click(object sender, EventArgs e)
        {
            using (UnitOfWork work = UnitOfWork.Start())
            {
                DivisionRespository divisionRepository = new DivisionRespository();
                SubdivisionRespository subdivisionRepository = new SubdivisionRespository();
                Subdivision subdivision = null;

                if (hfSubdivisionId.Value.ToNullableInt().HasValue)
                {
                    subdivision = subdivisionRepository.GetById(hfSubdivisionId.Value.ToNullableInt().Value);
                }
                else
                {
                    subdivision = new Subdivision();
                }
                subdivision.Name = tbSubdivisionName.Text;
                subdivision.Active = tbSubdivisionActive.Text.ToBool();

                // Same rule as the division save, one level down: the parent division comes from
                // hfDivisionId and is left untouched when that field yields no id.
                if (hfDivisionId.Value.ToNullableInt().HasValue)
                {
                    subdivision.Division = divisionRepository.GetById(hfDivisionId.Value.ToNullableInt().Value);
                }

                subdivisionRepository.Save(subdivision);

                work.Commit();
            }

            RefreshDepartmentList();
        }

        protected void btnDeleteDepartment_Click(object sender, EventArgs e)
        {
            using (UnitOfWork work = UnitOfWork.Start())
            {
                DepartmentRepository departmentRepository = new DepartmentRepository();
                Department department = null;

                if (hfDepartmentId.Value.ToNullableInt().HasValue)
                {
                    department = departmentRepository.GetById(hfDepartmentId.Value.ToNullableInt().Value);
                }

                // With no id, or when the lookup returns null, nothing is deleted, but the commit
                // and the rebind still run.
                if (department != null)
                {
                    departmentRepository.Delete(department);
                }

                work.Commit();
            }

            RefreshDepartmentList();
        }

        protected void btnDeleteDivision_Click(object sender, EventArgs e)
        {
            using (UnitOfWork work = UnitOfWork.Start())
            {
                DivisionRespository divisionRepository = new DivisionRespository();
                Division division = null;

                if (hfDivisionId.Value.ToNullableInt().HasValue)
                {
                    division = divisionRepository.GetById(hfDivisionId.Value.ToNullableInt().Value);
                }

                if (division != null)
                {
                    divisionRepository.Delete(division);
                }

                work.Commit();
            }

            RefreshDepartmentList();
        }

        protected void btnDeleteSubdivision_Click(object sender, EventArgs e)
        {
            using (UnitOfWork work = UnitOfWork.Start())
            {
                SubdivisionRespository subdivisionRepository = new SubdivisionRespository();
                Subdivision subdivision = null;

                if (hfSubdivisionId.Value.ToNullableInt().HasValue)
                {
                    subdivision = subdivisionRepository.GetById(hfSubdivisionId.Value.ToNullableInt().Value);
                }

                if (subdivision != null)
                {
                    subdivisionRepository.Delete(subdivision);
                }

                work.Commit();
            }

            RefreshDepartmentList();
        }
    }
}
