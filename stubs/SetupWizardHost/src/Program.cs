// Example host of the setup wizard (part 010). It does the missing WPF view's and App's part and no more:
// creates the ViewModelLocator, takes InstallWizardViewModelStatic, fills in the pages and presses their
// buttons, and sends the messages the view would send, as a user would, on input from its command line:
//   type=Client|Server|Demonstration host=<name> port=<n> upgrade=true folder=<dir> removesettings=true
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Setup_VM;
using Setup_VM.Install;
using Message = Setup_VM.Messages.Message;

namespace SetupWizardHost
{
    static class Program
    {
        static readonly object View = new object();
        static Dictionary<string, string> _args;
        static volatile bool _workerFailed;

        static int Main(string[] args)
        {
            _args = args.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0].ToLowerInvariant(), a => a.Length > 1 ? a[1] : "true");
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                Console.WriteLine("  worker task failed: " + e.Exception.GetBaseException().Message);
                _workerFailed = true;
                e.SetObserved();
            };
            // What the view and App receive: nothing in the view models does.
            Messenger.Default.Register<bool>(View, Message.CancelSetup, c => Console.WriteLine("  cancel requested"));
            Messenger.Default.Register<int>(View, Message.ProgressCurrent, p => Console.WriteLine("  progress " + p));

            var locator = new ViewModelLocator();
            var wizard = locator.InstallWizardViewModelStatic;
            wizard.RequestCloseWizard += result => Console.WriteLine("  close requested: " + result);
            Console.WriteLine($"{locator.Main.Title}: installed={locator.Main.IsCurrentlyInstalled}; pages: {string.Join(", ", wizard.Pages.Select(p => p.DisplayName))}");

            while (true)
            {
                var page = wizard.CurrentPage;
                Console.WriteLine($"[{page.DisplayName}] next button '{wizard.NextCaption}'");
                switch (page)
                {
                    case LicensePageViewModel license:
                        Messenger.Default.Send(true, Message.LicenseScrollToEnd); // the licence text was scrolled to its end
                        license.LicenseAcceptedCommandClick.Execute(null);
                        Console.WriteLine("  licence accepted: " + license.LicenseAccepted);
                        break;
                    case SetupTypePageViewModel setupType:
                        switch (Arg("type", "").ToLowerInvariant())
                        {
                            case "client": setupType.SetupTypeClient = true; break;
                            case "server": setupType.SetupTypeServer = true; break;
                            case "demonstration": setupType.SetupTypeDemonstration = true; break;
                        }
                        if (_args.ContainsKey("host")) setupType.HostName = _args["host"];
                        if (_args.ContainsKey("port")) setupType.Port = int.Parse(_args["port"]);
                        if (bool.Parse(Arg("upgrade", setupType.SetupUpgrade.ToString())) != setupType.SetupUpgrade) setupType.SetupUpgradeCommandClick.Execute(null);
                        Console.WriteLine($"  client={setupType.SetupTypeClient} server={setupType.SetupTypeServer} demonstration={setupType.SetupTypeDemonstration} host='{setupType.HostName}' port={setupType.Port} upgrade={setupType.SetupUpgrade}");
                        break;
                    case DestinationPageViewModel destination:
                        if (_args.ContainsKey("folder")) destination.DestinationFolder = _args["folder"]; // typed into the folder box
                        Console.WriteLine($"  folder '{destination.DestinationFolder}': available {destination.SpaceAvailable} MB, required {destination.SpaceRequired} MB, remaining {destination.SpaceRemaining} MB");
                        break;
                    case WelcomeUninstallPageViewModel welcome:
                        welcome.RemoveSettings = bool.Parse(Arg("removesettings", "false"));
                        Console.WriteLine("  " + welcome.WelcomeMessage2);
                        break;
                    case RunningTasksPageViewModel tasks:
                        Console.WriteLine("  running: " + string.Join(", ", tasks.AtlasTasks));
                        break;
                    case FinishedPageViewModel finished:
                        Console.WriteLine($"  {finished.FinishedMessage2} (launch AMS: {finished.LaunchAMS})");
                        break;
                }

                if (!wizard.NextCommand.CanExecute(null))
                {
                    Console.WriteLine("  next button is disabled: stopped here");
                    return 2;
                }
                try
                {
                    wizard.NextCommand.Execute(null);
                }
                catch (Exception e)
                {
                    // Close, Update and Restart: they shut down through WPF's Application, which Mono lacks.
                    Console.WriteLine("  not runnable under Mono: " + e.GetBaseException().Message);
                    return 0;
                }
                if (page is UninstallPageViewModel)
                {
                    // Its worker uninstalls, relaunches this setup and shuts the App down: no other page follows.
                    for (var waited = 0; waited < 5000 && !_workerFailed && locator.SetupStatic.IsCurrentlyInstalled; waited += 100)
                    {
                        Thread.Sleep(100);
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    Console.WriteLine($"  installed={locator.SetupStatic.IsCurrentlyInstalled}");
                    return 0;
                }
                if (!WaitForOtherPage(wizard, page))
                {
                    Console.WriteLine($"  still on '{page.DisplayName}'; running: {string.Join(", ", locator.SetupStatic.AtlasProcessList())}; installed={locator.SetupStatic.IsCurrentlyInstalled}");
                    return 1;
                }
            }
        }

        /// <summary>The installer and the uninstall run on worker threads; the page moves when they end.</summary>
        static bool WaitForOtherPage(InstallWizardViewModel wizard, WizardPageViewModelBase page)
        {
            for (var waited = 0; waited < 10000 && wizard.CurrentPage == page; waited += 100)
                Thread.Sleep(100);
            return wizard.CurrentPage != page;
        }

        static string Arg(string name, string defaultValue) => _args.TryGetValue(name, out var value) ? value : defaultValue;
    }
}
