/*
 * Equates UserGroup objects by Id, so separately built instances of one group still match in
 * hashed collections. A null argument makes Equals return false, including null against null, and
 * makes GetHashCode throw ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Comparer
{
    public class UserGroupComparer : IEqualityComparer<UserGroup>
    {
        public bool Equals(UserGroup x, UserGroup y)
        {
            bool result = false;

            if (x != null && y != null)
            {
                result = x.Id.Equals(y.Id);
            }

            return result;
        }

        public int GetHashCode(UserGroup obj)
        {
            if (ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            return obj.Id.GetHashCode();
        }
    }
}
