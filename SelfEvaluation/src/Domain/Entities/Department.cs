/*
 * Department entity holding a name, an active flag and an insertion-ordered set of divisions, with
 * AddDivision keeping both sides of the department-division link in step.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using Iesi.Collections;
using Iesi.Collections.Generic;

namespace SelfEvaluation.Domain.Entities
{
	public class Department : IEntity
	{
		public Department()
		{
			Divisions = new LinkedHashSet<Division>();
		}

		public virtual int Id { get; set; }
		public virtual string Name { get; set; }
		public virtual Boolean Active { get; set; }
		
		public virtual ISet<Division> Divisions { get; set; }

		public virtual void AddDivision(Division division)
		{
			// Sets the back-reference first, so the division already points at this department
			// when it joins the set.
			division.Department = this;
			this.Divisions.Add(division);
		}

		public virtual void Save(SqlCommand command)
		{
			
		}

		public virtual void Delete(SqlCommand command)
		{
			
		}
	}
}
