/*
 * Constructs the chart window and shares one static lock through ChartLockObject, which
 * Обновить_оси locks on.
 */
namespace MViewer
{
    public partial class График
    {
        public График()
        {
            SourceInitialized += Window_SourceInitialized;

            Инициализация_окна();
            WindowDragRestoreBehavior.Attach(this, 40);
        }

        public static readonly object ChartLock = new();
        public readonly object ChartLockObject = ChartLock;
    }
}
