/*
 * Names an AsyncObservableCollection of JournalRow and adds no members.
 */
using System.Windows.Threading;
using MViewer.Классы.Приложение;

namespace MViewer.DeviceLogs.Models;

public class JournalRowCollection : AsyncObservableCollection<JournalRow>
{
}
