using System.Windows.Forms;

namespace update
{
    /// <summary>
    /// A form that can host UCWait overlays.
    /// </summary>
    public interface IMainForm
    {
        Form MainForm { get; }
        void DisableMenu();
        void EnableMenu();
        void RemoveWaitControl(UCWait uc);
    }

    public enum WaitWindowKind
    {
        Wait,
        Progress
    }

    public delegate void ProgressHandler(int max, int current);
}
