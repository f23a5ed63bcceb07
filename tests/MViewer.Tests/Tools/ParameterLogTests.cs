using EFCore.BulkExtensions;
using MViewer.Properties;
using MViewer.Классы.Журнал.Лог_MViewer;
using Xunit;

namespace MViewer.Tests.Tools;

/// <summary>
/// The parameter log writes a day's rows into a copy of the LogBase template and reads them back
/// for its table (Лог_Context, Строка_лога).
/// </summary>
public class ParameterLogTests
{
    [Fact]
    public void Строки_дня_пишутся_в_копию_шаблона_LogBase_и_читаются_обратно()
    {
        string файл = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        File.WriteAllBytes(файл, Resources.LogBase);
        try
        {
            var правка = new Строка_лога { Дата = "06.05.2024", Время = "14:05:09.123", Событие = "Редактирование", Параметр = "Ток", Значение = "5" };
            var конец = Строка_лога.Новая_строка_завершения_логирования(new DateTime(2024, 5, 6, 14, 5, 10, 7));
            using (var db = new Лог_Context(файл))
                db.BulkInsert(new List<Строка_лога> { правка, конец });

            using (var db = new Лог_Context(файл))
            {
                var строки = db.LogData.ToList();
                Assert.Equal(2, строки.Count);
                Assert.Equal(("06.05.2024", "14:05:09.123", "Редактирование", "Ток", "5"),
                    (строки[0].Дата, строки[0].Время, строки[0].Событие, строки[0].Параметр, строки[0].Значение));
                Assert.False(строки[0].Это_завершение_логирования);
                Assert.True(строки[1].Это_завершение_логирования);
                Assert.Equal("14:05:10.007", строки[1].Время);
            }
        }
        finally
        {
            File.Delete(файл);
        }
    }
}
