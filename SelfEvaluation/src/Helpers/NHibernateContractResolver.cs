/*
 * Camel-cases property names and, for an NHibernate proxy type, lists the members of the entity
 * class the proxy derives from, so serialized proxies show only the entity's own properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NHibernate.Proxy;
using System.Reflection;

namespace SelfEvaluation.Helpers
{
    public class NHibernateContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (typeof(INHibernateProxy).IsAssignableFrom(objectType))
            {
                // deal with NH proxies
                return base.GetSerializableMembers(
                   objectType.BaseType);
            }

            return base.GetSerializableMembers(objectType);
        }
    }
}
