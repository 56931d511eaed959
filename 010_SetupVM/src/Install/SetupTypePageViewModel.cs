/*
 * Lets the user choose a client, server or demonstration setup, the upgrade flag, and the
 * management service host and port, and publishes each change over the messenger. The constructor
 * seeds the page from Setup through the same handlers the messages use. It then registers for
 * those messages, so values the wizard broadcasts, such as saved ini values, update the page.
 * Validity depends on the type: server and demonstration are enough on their own, while a client
 * also needs a host name and a nonzero port.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.ServiceConfig;
using Setup_M;
using System;
using static Setup_VM.Messages;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;

namespace Setup_VM.Install
{
    public class SetupTypePageViewModel : WizardPageViewModelBase
    {
        bool _setupTypeClient;
        bool _setupTypeServer;
        bool _setupTypeDemonstration;

        bool _setupUpgrade;

        int _port;
        string _hostName;

        Setup Setup { get; }

        public RelayCommand SetupUpgradeCommandClick { get; set; }

        public SetupTypePageViewModel(GalaSoft.MvvmLight.Messaging.IMessenger messengerInstance, Setup setup) : base(messengerInstance)
        {
            Setup = setup;

            // These assignments go through the property setters, so each changed value is also
            // sent out as a message.
            HostName = Setup.ManagementServiceHostName;
            Port = setup.ManagementServicePort;

            // Applying the saved type and upgrade flag before registering means the messages these
            // calls send are not delivered back to this page's own handlers.
            SelectedSetupTypeChanged(Setup.SelectedSetupType);
            SetupUpgradeChanged(Setup.SetupUpgrade);

            SetupUpgradeCommandClick = new RelayCommand(() => { SetupUpgrade = !SetupUpgrade; }, () => true);

            Messenger.Default.Register<bool>(this, Message.SetupUpgradeChanged, SetupUpgradeChanged);
            Messenger.Default.Register<SetupType>(this, Message.SelectedSetupTypeChanged, SelectedSetupTypeChanged);
            Messenger.Default.Register<string>(this, Message.ManagementServiceHostNameChanged, ManagementServiceHostNameChanged);
            Messenger.Default.Register<int>(this, Message.ManagementServicePortChanged, ManagementServicePortChanged);
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<bool>(this, Message.SetupUpgradeChanged, SetupUpgradeChanged);
            Messenger.Default.Unregister<SetupType>(this, Message.SelectedSetupTypeChanged, SelectedSetupTypeChanged);
            Messenger.Default.Unregister<string>(this, Message.ManagementServiceHostNameChanged, ManagementServiceHostNameChanged);
            Messenger.Default.Unregister<int>(this, Message.ManagementServicePortChanged, ManagementServicePortChanged);

            base.Cleanup();
        }

        void SetupUpgradeChanged(bool value)
        {
            SetupUpgrade = value;
        }

        void ManagementServicePortChanged(int managementServicePort)
        {
            Port = managementServicePort;
        }

        void ManagementServiceHostNameChanged(string managementServiceHostName)
        {
            HostName = managementServiceHostName;
        }

        void SelectedSetupTypeChanged(SetupType setupType)
        {
            // The flag setters raise no change notices of their own. The notices for all three
            // flags, PortIsEnabled and IsValid are raised after this switch, even for an unknown
            // type that changes nothing.
            switch (setupType)
            {
                case SetupType.Client:

                    SetupTypeClient = true;

                    // A missing host, or one equal to this machine's COMPUTERNAME after
                    // upper-casing, is blanked. For example, "pc01" on machine PC01 becomes empty,
                    // leaving the page invalid until a host is typed.
                    if (HostName == null || HostName.ToUpper().Equals(Environment.GetEnvironmentVariable("COMPUTERNAME")))
                    {
                        HostName = string.Empty;
                    }

                    break;
                case SetupType.Demonstration:

                    SetupTypeDemonstration = true;

                    SetDefaultHostNamePort();

                    break;
                case SetupType.Server:

                    SetupTypeServer = true;

                    SetDefaultHostNamePort();

                    break;
                default:
                    break;
            }

            RaisePropertyChanged(nameof(SetupTypeClient));
            RaisePropertyChanged(nameof(SetupTypeServer));
            RaisePropertyChanged(nameof(SetupTypeDemonstration));
            RaisePropertyChanged(nameof(PortIsEnabled));
            RaisePropertyChanged(nameof(IsValid));
        }

        private void SetDefaultHostNamePort()
        {
            HostName = ServiceConfigManagement.DefaultHost;
            // The host is always reset to the default, but a port that is already set is kept;
            // only 0 is replaced by the default port.
            Port = Port.Equals(0) ? ServiceConfigManagement.DefaultPort : Port;
        }

        public override string DisplayName => Labels.SetupType;

        /// <summary>
        /// Overrides the base IsValid so a page only counts as valid once a complete setup type is
        /// chosen.
        /// </summary>
        public override bool IsValid
        {
            get => base.IsValid && SetupTypeSelected;
            set => base.IsValid = value;
        }

        public SetupTypePageViewModel ViewModel => this;

        public bool SetupUpgrade
        {
            get => _setupUpgrade;
            set
            {
                if (_setupUpgrade != value)
                {
                    _setupUpgrade = value;

                    // The new value is sent out before the property change notice is raised.
                    MessengerInstance.Send(SetupUpgrade, Message.SetupUpgradeChanged);

                    RaisePropertyChanged(nameof(SetupUpgrade));
                }
            }
        }

        public bool SetupTypeClient
        {
            get => _setupTypeClient;
            set
            {
                if (_setupTypeClient != value)
                {
                    _setupTypeClient = value;

                    // Setting one flag writes the other two backing fields directly, bypassing
                    // their setters, so no further messages go out. A message is sent only when a
                    // flag becomes true.
                    _setupTypeServer = _setupTypeDemonstration = !SetupTypeClient;

                    if (SetupTypeClient)
                    {
                        MessengerInstance.Send(SetupType.Client, Message.SelectedSetupTypeChanged);
                    }
                }
            }
        }

        public bool SetupTypeServer
        {
            get => _setupTypeServer;
            set
            {
                if (_setupTypeServer != value)
                {
                    _setupTypeServer = value;

                    _setupTypeClient = _setupTypeDemonstration = !SetupTypeServer;

                    if (SetupTypeServer)
                    {
                        MessengerInstance.Send(SetupType.Server, Message.SelectedSetupTypeChanged);
                    }
                }
            }
        }

        public bool SetupTypeDemonstration
        {
            get => _setupTypeDemonstration;
            set
            {
                if (_setupTypeDemonstration != value)
                {
                    _setupTypeDemonstration = value;

                    _setupTypeServer = _setupTypeClient = !SetupTypeDemonstration;

                    if (SetupTypeDemonstration)
                    {
                        MessengerInstance.Send(SetupType.Demonstration, Message.SelectedSetupTypeChanged);
                    }
                }
            }
        }

        /// <summary>
        /// The port can be edited for a client, or on a new installation, which here means no setup
        /// ini file exists.
        /// </summary>
        public bool PortIsEnabled => SetupTypeClient || NewInstallation;

        bool NewInstallation => !Setup.AtlasSetupIniFileExists;

        public bool SetupTypeSelected
        {
            get
            {
                // A client with host "srv" and port 0 is not selected, but it becomes selected
                // once the port is nonzero. Server or demonstration count as selected whatever the
                // host and port hold.
                return (SetupTypeClient && !string.IsNullOrEmpty(HostName) && !Port.Equals(0)) || SetupTypeServer || SetupTypeDemonstration;
            }
        }

        public int Port
        {
            get => _port;
            set
            {
                // Only a changed port is broadcast and re-validated; setting the same value again
                // sends nothing.
                if (!_port.Equals(value))
                {
                    _port = value;

                    MessengerInstance.Send(Port, Message.ManagementServicePortChanged);
                    RaisePropertyChanged(nameof(Port));
                    RaisePropertyChanged(nameof(IsValid));
                }
            }
        }

        public string HostName
        {
            get => _hostName;
            set
            {
                // While the stored name is null, any assignment passes the guard, so the first
                // one, even null, is always broadcast; after that, only a different value is.
                if (_hostName == null || !_hostName.Equals(value))
                {
                    _hostName = value;

                    MessengerInstance.Send(HostName, Message.ManagementServiceHostNameChanged);
                    RaisePropertyChanged(nameof(HostName));
                    RaisePropertyChanged(nameof(IsValid));
                }
            }
        }
    }
}
