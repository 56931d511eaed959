/*
 * Records the outcome of one execution: state, start and end times, error and warning messages,
 * upload status and free-form key-value data, serialized as a data contract.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch
{
	using System;
	using global::System.Collections.Generic;

	using RalsaZo.Atlas.Common.PCL.Batch.Statements;
	using global::System.Runtime.Serialization;

	[DataContract(Namespace = XmlNamespaces.JetUploader10)]
	public class ExecutionStatus
	{
		private TimeSpan _elapsedTime;
		public Dictionary<string, string> GetData()
		{
			return Data ?? (Data = new Dictionary<string, string>());
		}

		[DataMember]
		public TimeSpan ElapsedTime
		{
			get
			{
				// When both times are known, the elapsed time is recomputed and cached. For
				// example, start 10:00:00 and end 10:00:05 give 5 seconds, overwriting any value
				// set earlier.
				if (EndTime.HasValue && StartTime.HasValue)
				{
					_elapsedTime = EndTime.Value - StartTime.Value;
				}
				return _elapsedTime;
			}

			set
			{
				_elapsedTime = value;
			}
		}

		[DataMember]
		public DateTime? StartTime { get; set; }

		[DataMember]
		public DateTime? EndTime { get; set; }

		[DataMember]
		public List<string> ErrorMessages
		{
			get
			{
				return _errorMessages ?? (_errorMessages = new List<string>());
			}
			set
			{
				_errorMessages = value;
			}
		}

		[DataMember]
		public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();

		[DataMember]
		public ExecutionState State { get; set; }

		[DataMember]
		public string SuccessMessage { get; set; }

		[DataMember]
		public UploadExecutionStatus UploadStatus { get; set; }

		[DataMember]
		public List<string> WarningMessages
		{
			get
			{
				return _warningMessages ?? (_warningMessages = new List<string>());
			}
			set
			{
				_warningMessages = value;
			}
		}

		public override string ToString()
		{
			return $"{State}";
		}

		public void ClearMessages()
		{
			// The getters create missing lists, so clearing never fails on null.
			ErrorMessages.Clear();
			WarningMessages.Clear();
			GetData().Clear();
		}

		public void Reset()
		{
			// Times are cleared before ElapsedTime is zeroed, so the getter has nothing to
			// recompute from and returns zero.
			ClearMessages();
			StartTime = null;
			EndTime = null;
			ElapsedTime = TimeSpan.Zero;
		}

		private List<string> _errorMessages = new List<string>();
		private List<string> _warningMessages = new List<string>();

	}
}
