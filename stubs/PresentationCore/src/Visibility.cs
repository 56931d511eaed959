// STAND-IN: replaces WPF's PresentationCore at run time under Mono, which has no WPF. The setup wizard's
// progress and finished pages hold System.Windows.Visibility values, so their types cannot load without
// it. Code compiles against the real reference assembly; this one is only copied beside the programs
// that run those pages (the setup example and the tests). Same members and values as WPF's enum.
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible,
        Hidden,
        Collapsed
    }
}
