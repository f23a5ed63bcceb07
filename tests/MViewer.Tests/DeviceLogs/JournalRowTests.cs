/*
 * Checks that JournalRow.DateTime is the date plus the time of day whichever of Data and Time is
 * set last. Both orders give the same date at 1 h 30 min 250 ms.
 */
using MViewer.DeviceLogs.Models;
using Xunit;

namespace MViewer.Tests.DeviceLogs;

public class JournalRowTests
{
    [Fact]
    public void RowTimeIsTheDatePlusTheTimeWhicheverIsSetFirst()
    {
        var timeFirst = new JournalRow { Time = new TimeSpan(0, 1, 30, 0, 250) };
        timeFirst.Data = new DateTime(2026, 1, 10);

        var dateFirst = new JournalRow { Data = new DateTime(2026, 1, 10) };
        dateFirst.Time = new TimeSpan(0, 1, 30, 0, 250);

        var expected = new DateTime(2026, 1, 10, 1, 30, 0, 250);
        Assert.Equal(expected, timeFirst.DateTime);
        Assert.Equal(expected, dateFirst.DateTime);
    }
}
