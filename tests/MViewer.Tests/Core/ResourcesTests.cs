/*
 * Reads the embedded LogBase bytes as UTF-8 text. They must begin with the SQLite file header and
 * contain the CREATE statement for the five-column LogData table.
 */
using System.Text;
using MViewer.Properties;
using Xunit;

namespace MViewer.Tests.Core;

public class ResourcesTests
{
    [Fact]
    public void LogBase_пустая_база_SQLite_с_таблицей_строк_лога()
    {
        byte[] база = Resources.LogBase;
        string текст = Encoding.UTF8.GetString(база);

        Assert.StartsWith("SQLite format 3\0", текст);
        Assert.Contains("CREATE TABLE \"LogData\" (\"Дата\" TEXT NULL, \"Время\" TEXT NULL, \"Событие\" TEXT NULL, \"Параметр\" TEXT NULL, \"Значение\" TEXT NULL)", текст);
    }
}
