/*
 * Collects the exceptions of one or more query runs together with a completion flag. Errors are
 * added one at a time or merged from another result, and RaiseException later rethrows them.
 * IsCompleted starts true, and within this class it only ever moves to false, through AddError,
 * Merge or Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class AddInRunQueryResult
    {
        private List<Exception> Exceptions { get; } = new List<Exception>();
        public bool IsCompleted { get; set; } = true;

        public void AddError(Exception e)
        {
            if (e != null)
            {
                IsCompleted = false;
                Exceptions.Add(e);
            }
        }

        public bool HasErrors => Exceptions.Any();

        public void Merge(AddInRunQueryResult result)
        {
            if (result != null)
            {
                Exceptions.AddRange(result.Exceptions);

                // Merge only downgrades: an incomplete result makes this one incomplete, but a
                // completed one never sets it back to true.
                if (!result.IsCompleted)
                {
                    IsCompleted = result.IsCompleted;
                }
            }
        }

        public string GetError()
        {
            return Exceptions.FirstOrDefault()?.Message??string.Empty;
        }

        public void RaiseException()
        {
            if (Exceptions.Any())
            {
                if (Exceptions.Count == 1)
                {
                    throw Exceptions.First();
                }
                if (Exceptions.Count > 1)
                {
                    throw  new AggregateException(Exceptions.ToArray());
                }
            }
        }

        public void Cancel()
        {
            IsCompleted = false;
        }
    }
}
