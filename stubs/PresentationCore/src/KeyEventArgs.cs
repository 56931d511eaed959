// STAND-IN: run-time only (see Visibility.cs). ShowDialogParameter (009) names this type in a
// member signature, so Mono cannot load that class without it; nothing here raises key events.
namespace System.Windows.Input
{
    public class KeyEventArgs : EventArgs
    {
    }
}
