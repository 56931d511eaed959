/*
 * Wraps a Service for display. The private constructor copies its name, platform, labels and icon
 * once, and CreateService is the only way to build an instance. The capability flags and IsCache
 * read straight through to the service, so they need a non-null one.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;

using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM
{
	public class ServiceViewModel : ServiceBaseViewModel
	{
		public Service Service
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether the underlying service supports upload.
		/// </summary>
		/// <value>
		/// <c>true</c> if [enable upload]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableUpload
		{
			get { return Service.EnableUpload; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can manual join.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can manual join; otherwise, <c>false</c>.
		/// </value>
		public bool CanManualJoin
		{
			get { return Service.CanManualJoin; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can use upload to manual join.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can use upload to manual join; otherwise, <c>false</c>.
		/// </value>
		public bool CanUploadManualJoin
		{
			get { return Service.CanUploadManualJoin; }
		}

		public DataPlatform DataPlatform
		{
			get;
		}

		private string GetServiceLabel()
		{
			if (Service != null)
			{
				return Service.InstanceName;
			}

			return "(No service)";
		}

		/// <summary>
		/// When no description is registered for the platform, the label names the raw platform
		/// value instead.
		/// </summary>
		private string GetDataPlatformLabel()
		{
			string description;
			if (Service != null)
			{
				if (!DataPlatforms.DataPlatformDescription.TryGetValue(Service.DataPlatform, out description))
				{
					description = $"Unknown platform : {Service.DataPlatform}";
				}
			}
			else description = "(No service)";

			return description;
		}

		public NewDataConnection CreateNewDataConnection()
		{
			var nc = NewDataConnection.Create(this);

			return nc;
		}

		/// <summary>
		/// Cache has its own icon. Every other platform is mapped through its display group, and
		/// that group must be present in the table, or the dictionary indexer throws
		/// KeyNotFoundException.
		/// </summary>
		private static DataPlatformTypeIcon GetPlatformIcon(DataPlatform dataPlatform)
        {
			if (dataPlatform == DataPlatform.Cache)
            {
				return DataPlatformTypeIcon.Cache;
			}
			return _dataPlatformGroupIcon[DataPlatforms.DataPlatformDisplayGroup(dataPlatform)];
		}

		#region Static Members

		/// <summary>
		/// Holds only the AX group, so AX-group platforms are the only non-cache platforms that get
		/// an icon.
		/// </summary>
		private static readonly Dictionary<DataPlatformDisplayGroup, DataPlatformTypeIcon> _dataPlatformGroupIcon =
			new Dictionary<DataPlatformDisplayGroup, DataPlatformTypeIcon>
			{
				{DataPlatformDisplayGroup.AX, DataPlatformTypeIcon.Ax}
			};

		public static ServiceViewModel CreateService(Service service)
		{
			return new ServiceViewModel(service);
		}

		#endregion

		/// <summary>
		/// With a null service only the icon is set, to Unknown; Name, both labels and DataPlatform
		/// keep their default values.
		/// </summary>
		private ServiceViewModel(Service service)
		{
			Service = service;
			if (Service != null)
			{
				Name = Service.InstanceName;
				DataPlatform = Service.DataPlatform;
				DataPlatformLabel = GetDataPlatformLabel();
				Label = GetServiceLabel();
				DataPlatformIcon = GetPlatformIcon(DataPlatform);
			}
			else DataPlatformIcon = DataPlatformTypeIcon.Unknown;
		}


		public bool IsCache => Service.DataPlatform == DataPlatform.Cache;
	}
}
