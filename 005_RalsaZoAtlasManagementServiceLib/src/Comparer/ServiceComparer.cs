/*
 * Compares Service objects by Id alone, so two instances with the same Id count as one in hashed
 * collections and set operations. A null on either side makes Equals return false, even when both
 * are null.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Comparer
{
    public class ServiceComparer : IEqualityComparer<Service>
    {
        public bool Equals(Service x, Service y)
        {
            bool result = false;

            if (!ReferenceEquals(x, null) && !ReferenceEquals(y, null))
            {
                result = x.Id.Equals(y.Id);
            }

            return result;
        }

        public int GetHashCode(Service obj)
        {
            if (ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            return obj.Id.GetHashCode();
        }
    }
}
