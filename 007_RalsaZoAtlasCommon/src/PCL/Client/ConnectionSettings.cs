namespace RalsaZo.Atlas.Common.PCL.Client
{
    using System;
    using System.Linq;
    using RalsaZo.Atlas.Common.PCL.Serialization;
    using global::System.Runtime.Serialization;

    /// <summary>
    /// Setters on the timeouts and on two size limits clamp values to minimums, so deserialized or
    /// user values below the floor are raised rather than rejected.
    /// </summary>
    [DataContract(Namespace = XmlNamespaces.JetUploader10)]
	public class ConnectionSettings
	{

		#region Defaults

		/// <summary>
		/// Specifies the default amount of time the client will wait when attempting to Close a connection before aborting.
		/// </summary>
		public static readonly TimeSpan DefaultCloseTimeout = new TimeSpan(0, 5, 0);

		/// <summary>
		/// Specifies the default amount of time the client will wait when attempting to Open a connection before aborting.
		/// </summary>
		public static readonly TimeSpan DefaultOpenTimeout = new TimeSpan(0, 5, 0);

		/// <summary>
		/// Specifies the default amount of time the client will wait when attempting to Send something before aborting.
		/// </summary>
		public static readonly TimeSpan DefaultSendTimeout = new TimeSpan(0, 5, 0);

		/// <summary>
		/// Specifies the default amount of time the client will wait when attempting to receive something before aborting.
		/// </summary>
		public static readonly TimeSpan DefaultReceiveTimeout = new TimeSpan(23, 59, 0);

		/// <summary>
		/// Specifies the default amount of time the client will wait for an upload before aborting.
		/// </summary>
		public static readonly TimeSpan DefaultUploadTimeout = new TimeSpan(1, 0, 0);

		/// <summary>
		/// Thirty seconds. The setter raises anything smaller to this, for example 10 s becomes 30
		/// s.
		/// </summary>
		public static readonly TimeSpan MinimumCloseTimeout = new TimeSpan(0, 0, 30);

		public static readonly TimeSpan MinimumOpenTimeout = new TimeSpan(0, 0, 30);

		public static readonly TimeSpan MinimumSendTimeout = new TimeSpan(0, 0, 30);

		public static readonly TimeSpan MinimumReceiveTimeout = new TimeSpan(0, 0, 30);


		//MaxBufferPoolSize
		public static readonly long DefaultMaxBufferPoolSize = 0x6400000; // 100mb

		/// <summary>
		/// Specifies the default maximum size for any incoming message buffer.
		/// </summary>
		public static readonly int DefaultMaxBufferSize = 0x6400000; //100mb

		/// <summary>
		/// Specifies the default maximum size for a received message.
		/// </summary>
		public static readonly long DefaultMaxReceivedMessageSize = 0x6400000; //100mb

		/// <summary>
		/// Specifies the default maximum depth allowed while reading any XML file. 
		/// This is also to combat any memory issues.
		/// </summary>
		public static readonly int DefaultReaderQuotasMaxDepth = 0x6400000;

		/// <summary>
		/// Specifies the default maximum content length while accepting an xml string. 
		/// This is also to combat any memory issues.
		/// </summary>
		public static readonly int DefaultReaderQuotasMaxStringContentLength = 0x6400000; //100mb

		/// <summary>
		/// Specifies the default maximum array length accepted while reading an Xml File. 
		/// This is also to combat any memory issues.
		/// </summary>
		public static readonly int DefaultReaderQuotasMaxArrayLength = 0x6400000; //100mb

		/// <summary>
		/// Specifies the default maxiumum bytes that will be read per read of an Xml file.
		/// This is also to combat any memory issues.
		/// </summary>
		public static readonly int DefaultReaderQuotasMaxBytesPerRead = 0x6400000; //100mb

		/// <summary>
		/// Same 0x6400000 value, used as a character count.
		/// </summary>
		public static readonly int DefaultReaderQuotasMaxNameTableCharCount = 0x6400000;

		#endregion

		#region Minimums

		/// <summary>
		/// 1024 × 1024 = 1,048,576 bytes (1 MB). The setters raise smaller values to this, for
		/// example 0 becomes 1,048,576.
		/// </summary>
		public static readonly long MinimumMaxReceivedMessageSize = 1024 * 1024;
		public static readonly long MinimumMaxBufferPoolSize = 1024 * 1024;

		#endregion

		/// <summary>
		/// Values are assigned through the setters, so the defaults also pass through the minimum
		/// clamps.
		/// </summary>
		public ConnectionSettings()
		{
			ReceiveTimeout = DefaultReceiveTimeout;
			SendTimeout = DefaultSendTimeout;
			OpenTimeout = DefaultOpenTimeout;
			CloseTimeout = DefaultCloseTimeout;
			UploadTimeout = DefaultUploadTimeout;

			MaxBufferPoolSize = DefaultMaxBufferPoolSize;
			MaxBufferSize = DefaultMaxBufferSize;
			MaxReceivedMessageSize = DefaultMaxReceivedMessageSize;

			ReaderQuotasMaxDepth = DefaultReaderQuotasMaxDepth;
			ReaderQuotasMaxStringContentLength = DefaultReaderQuotasMaxStringContentLength;
			ReaderQuotasMaxArrayLength = DefaultReaderQuotasMaxArrayLength;
			ReaderQuotasMaxBytesPerRead = DefaultReaderQuotasMaxBytesPerRead;
			ReaderQuotasMaxNameTableCharCount = DefaultReaderQuotasMaxNameTableCharCount;
		}

		[DataMember]
		public TimeSpan CloseTimeout
		{
			get
			{
				return _closeTimeout;
			}
			set
			{
				// Math.Max on ticks clamps to the floor; a negative or zero span becomes 30 s.
				_closeTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumCloseTimeout.Ticks));
			}
		}
		[DataMember]
		public TimeSpan OpenTimeout
		{
			get
			{
				return _openTimeout;
			}
			set
			{
				_openTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumOpenTimeout.Ticks));
			}
		}
		[DataMember]
		public TimeSpan SendTimeout
		{
			get
			{
				return _sendTimeout;
			}
			set
			{
				_sendTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumSendTimeout.Ticks));
			}
		}
		[DataMember]
		public TimeSpan ReceiveTimeout
		{
			get
			{
				return _receiveTimeout;
			}
			set
			{
				_receiveTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumReceiveTimeout.Ticks));
			}
		}

		[DataMember]
		public TimeSpan UploadTimeout { get; set; }

		[DataMember]
		public long MaxBufferPoolSize
		{
			get { return _maxBufferPoolSize; }
			set
			{
				// Values below 1 MB are raised to 1 MB.
				_maxBufferPoolSize = Math.Max(value, MinimumMaxBufferPoolSize);
			}
		}

		[DataMember]
		public int MaxBufferSize { get; set; }



		[DataMember]
		public long MaxReceivedMessageSize
		{
			get { return _maxReceivedMessageSize; }
			set
			{
				_maxReceivedMessageSize = Math.Max(value, MinimumMaxReceivedMessageSize);
			}
		}

		[DataMember]
		public int ReaderQuotasMaxDepth { get; set; }

		[DataMember]
		public int ReaderQuotasMaxStringContentLength { get; set; }

		[DataMember]
		public int ReaderQuotasMaxArrayLength { get; set; }

		[DataMember]
		public int ReaderQuotasMaxBytesPerRead { get; set; }

		[DataMember]
		public int ReaderQuotasMaxNameTableCharCount { get; set; }

		/// <summary>
		/// With the defaults this is 23 h 59 m, the receive timeout.
		/// </summary>
		public TimeSpan MaxOperationTimeout
		{
			get
			{
				return new[] { ReceiveTimeout, SendTimeout, OpenTimeout, CloseTimeout, UploadTimeout }.Max();
			}
		}


		private TimeSpan _closeTimeout;

		private TimeSpan _openTimeout;

		private TimeSpan _receiveTimeout;

		private TimeSpan _sendTimeout;

		private long _maxReceivedMessageSize;

		private long _maxBufferPoolSize;
	}
}
