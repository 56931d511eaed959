// STAND-IN: replaces WPF's PresentationFramework at run time under Mono, which has no WPF. The add-in's
// view contract (009 IAddInView.ShowMessage) carries these message-box enums, so a host implementing it
// cannot load without them. Code compiles against the real reference assembly; this one is only copied
// beside the programs that host the add-in (the host example and the tests). Same members and values as WPF.
namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Hand = 16,
        Stop = 16,
        Error = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64,
        Information = 64
    }
}

namespace System.Windows
{
    // 008's assembly carries [ThemeInfo]; without the type Mono reports the attribute on every load.
    public enum ResourceDictionaryLocation
    {
        None = 0,
        SourceAssembly = 1,
        ExternalAssembly = 2
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }
}
