/*
 * Collects error and warning messages per record index for an operation on a data set, plus
 * insert, update and delete counts and a header query result, all marked for data contract
 * serialization. Each index gets its message list on first use, new messages always append, and
 * Merge folds another log's messages into this one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// A log object with all errors and warnings related to operations on a data set
    /// </summary>
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10")]
    public class TransactionLog
    {
        /// <summary>
        /// Keyed by record index; each list is created with the first message for that index, so
        /// one index can hold several messages.
        /// </summary>
        [DataMember] private readonly Dictionary<int, List<string>> _errorMessages = new Dictionary<int, List<string>>();
        [DataMember] private readonly Dictionary<int, List<string>> _warningMessages = new Dictionary<int, List<string>>();

        [DataMember] public int DeletedRecords { get; set; }
        [DataMember] public int InsertedRecords { get; set; }
        [DataMember] public int UpdatedRecords { get; set; }

        [DataMember] public IQueryResult HeaderQueryResult { get; set; }

        public Dictionary<int, List<string>> ErrorMessages
        {
            get { return _errorMessages; }
        }

        public void AddErrorMessage(int recordIndex, string message)
        {
            if (!_errorMessages.ContainsKey(recordIndex))
            {
                _errorMessages.Add(recordIndex, new List<string>());
            }

            _errorMessages[recordIndex].Add(message);
        }

        /// <summary>
        /// The list overload copies the given messages into the stored list rather than keeping the
        /// caller's list.
        /// </summary>
        public void AddErrorMessage(int recordIndex, List<string> message)
        {
            if (!_errorMessages.ContainsKey(recordIndex))
            {
                _errorMessages.Add(recordIndex, new List<string>());
            }

            _errorMessages[recordIndex].AddRange(message);
        }

        public Dictionary<int, List<string>> WarningMessages
        {
            get { return _warningMessages; }
        }

        public void AddWarningMessage(int recordIndex, string message)
        {
            if (!_warningMessages.ContainsKey(recordIndex))
            {
                _warningMessages.Add(recordIndex, new List<string>());
            }

            _warningMessages[recordIndex].Add(message);
        }

        public void AddWarningMessage(int recordIndex, List<string> message)
        {
            if (!_warningMessages.ContainsKey(recordIndex))
            {
                _warningMessages.Add(recordIndex, new List<string>());
            }

            _warningMessages[recordIndex].AddRange(message);
        }

        public void Merge(TransactionLog log)
        {
            // Merging only appends and never removes duplicates, so merging the same log twice
            // doubles its messages.
            foreach (var errors in log.ErrorMessages)
                AddErrorMessage(errors.Key, errors.Value);

            foreach (var warnings in log.WarningMessages)
                AddWarningMessage(warnings.Key, warnings.Value);
        }

        public bool ContainsError(int index)
        {
            var hasError = false;
            List<string> messages;
            ErrorMessages.TryGetValue(index, out messages);
            // An index that is present with an empty list, as after adding an empty message list,
            // still counts as having no error.
            if (messages != null)
                hasError = messages.Count > 0;

            return hasError;
        }
    }
}
