using System.Web;
using System.Xml.Serialization;
using System.Data.SqlClient;
using FluentNHibernate.Mapping;

using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// A column of a table form object.
    /// </summary>
    public class TableObjectColumn
    {
        // private variables

        private int _id = 0;
        private string _title;

        // public properties

        public int Id
        {
            // Id stays 0 and Title stays null until they are assigned.
            get { return _id; }
            set { _id = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }
}
