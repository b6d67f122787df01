/*
 * Holds a set of response privileges that can be granted, revoked and checked, with each privilege
 * present at most once.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SelfEvaluation.Domain.Entities
{
    public class ResponsePrivileges : IEntity
    {
        /// <summary>
        /// Membership follows the equality of ResponsePrivilege, so adding an equal privilege twice
        /// leaves one entry and removing one that is absent changes nothing.
        /// </summary>
        private HashSet<ResponsePrivilege> _permissionList = new HashSet<ResponsePrivilege>();

        public void Add(ResponsePrivilege privilege)
        {
            if (!_permissionList.Contains(privilege))
            {
                _permissionList.Add(privilege);
            }
        }

        public void Remove(ResponsePrivilege privilege)
        {
            if (_permissionList.Contains(privilege))
            {
                _permissionList.Remove(privilege);
            }
        }

        /// <summary>
        /// A new instance starts with an empty set, so this is false until Add is called.
        /// </summary>
        public bool Has(ResponsePrivilege privilege)
        {
            return _permissionList.Contains(privilege);
        }

        public void Save(SqlCommand command)
        {
        }

        public void Delete(SqlCommand command)
        {
        }
    }
}
