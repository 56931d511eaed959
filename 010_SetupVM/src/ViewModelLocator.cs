/*
 * Central registry of the setup program's view models. The static constructor points
 * CommonServiceLocator at SimpleIoc.Default and registers each type once per process. The instance
 * properties resolve through that locator, and SimpleIoc supplies constructor arguments such as
 * Setup and IMessenger from the same container. Cleanup removes every registration.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Setup_M;
using Setup_VM.Install;

namespace Setup_VM
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Runs once, before the first locator is created or Cleanup is called, so later instances
        /// reuse these registrations. After Cleanup, creating a new locator does not register the
        /// types again.
        /// </summary>
        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            //Start Page
            SimpleIoc.Default.Register<MainViewModel>();

            // The factory builds a separate Messenger, not Messenger.Default. The wizard base
            // classes send and register through Messenger.Default, so traffic on this injected
            // instance does not reach them.
            SimpleIoc.Default.Register<GalaSoft.MvvmLight.Messaging.IMessenger>(()=> new GalaSoft.MvvmLight.Messaging.Messenger());
            
            SimpleIoc.Default.Register<InstallWizardViewModel>();

            SimpleIoc.Default.Register<FinishedPageViewModel>();
            SimpleIoc.Default.Register<InstallPageViewModel>();
            SimpleIoc.Default.Register<RestartRequiredPageViewModel>();
            SimpleIoc.Default.Register<RunningTasksPageViewModel>();
            SimpleIoc.Default.Register<Setup>();
            SimpleIoc.Default.Register<UninstallPageViewModel>();
            
        }
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
        }

        /// <summary>
        /// Each getter asks the container for the default instance of its type. SimpleIoc creates
        /// it on first request and returns the same object afterwards, so the pages and the wizard
        /// share one Setup.
        /// </summary>
        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();
        public FinishedPageViewModel InstallFinishedPageViewModelStatic => ServiceLocator.Current.GetInstance<FinishedPageViewModel>();
        public InstallPageViewModel InstallPageViewModelStatic => ServiceLocator.Current.GetInstance<InstallPageViewModel>();
        public RestartRequiredPageViewModel RestartRequiredPageViewModelStatic => ServiceLocator.Current.GetInstance<RestartRequiredPageViewModel>();
        public InstallWizardViewModel InstallWizardViewModelStatic => ServiceLocator.Current.GetInstance<InstallWizardViewModel>();
        public RunningTasksPageViewModel RunningTasksPageViewModelStatic => ServiceLocator.Current.GetInstance<RunningTasksPageViewModel>();
        public Setup SetupStatic => ServiceLocator.Current.GetInstance<Setup>();
        public UninstallPageViewModel UninstallPageViewModelStatic => ServiceLocator.Current.GetInstance<UninstallPageViewModel>();

        public GalaSoft.MvvmLight.Messaging.IMessenger IMessengerStatic => ServiceLocator.Current.GetInstance<GalaSoft.MvvmLight.Messaging.IMessenger>();
        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
            SimpleIoc.Default.Unregister<GalaSoft.MvvmLight.Messaging.IMessenger>();
            SimpleIoc.Default.Unregister<FinishedPageViewModel>();
            SimpleIoc.Default.Unregister<InstallPageViewModel>();
            SimpleIoc.Default.Unregister<RestartRequiredPageViewModel>();
            SimpleIoc.Default.Unregister<InstallWizardViewModel>();
            SimpleIoc.Default.Unregister<RunningTasksPageViewModel>();
            SimpleIoc.Default.Unregister<Setup>();
            SimpleIoc.Default.Unregister<UninstallPageViewModel>();
            SimpleIoc.Default.Unregister<MainViewModel>();
        }
    }
}
