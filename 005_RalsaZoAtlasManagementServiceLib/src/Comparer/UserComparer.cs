/*
 * Treats two User objects as equal when their UserNameWithDomain values match case-insensitively
 * under the invariant culture, for use in hashed collections and set operations. A null on either
 * side makes Equals return false, and GetHashCode throws ArgumentNullException on null.
 */
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Comparer
{
    public class UserComparer : IEqualityComparer<User>
    {
        public bool Equals(User x, User y)
        {
            bool result = false;

            if (x != null && y != null)
            {
                result = x.UserNameWithDomain.Equals(y.UserNameWithDomain,StringComparison.InvariantCultureIgnoreCase);
            }

            return result;
        }

        public int GetHashCode(User obj)
        {
            if (ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.UserName);
        }
    }
}
