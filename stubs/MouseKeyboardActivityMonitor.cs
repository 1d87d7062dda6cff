// Stand-in for the MouseKeyboardActivityMonitor library (Windows global keyboard and mouse hooks),
// which no package registry serves. MainWindow only names KeyboardHookListener and the WinApi namespace.
namespace MouseKeyboardActivityMonitor
{
    /// <summary>
    /// Empty in this stub; the library class raises keyboard events.
    /// </summary>
    public class KeyboardHookListener
    {
    }
}

namespace MouseKeyboardActivityMonitor.WinApi
{
}
