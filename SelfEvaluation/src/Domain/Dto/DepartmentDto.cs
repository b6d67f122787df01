using System.Linq;
using System.Web;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto
{
    /// <summary>
    /// A representation of the Department object that should be used when exchanging data
    /// with the front-end.
    /// </summary>
    public class DepartmentDto
    {
        // private variables

        private int _id = 0;
        private string _name;

        // public properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        // constructors

        /// <summary>
        /// Initialization constructor
        /// </summary>
        /// <param name="department">A Department object to construct this instance from.</param>
        public DepartmentDto(Department department)
        {
            // Copies only Id and Name. A null department throws a NullReferenceException here.
            this.Id = department.Id;
            this.Name = department.Name;
        }
    }
}
