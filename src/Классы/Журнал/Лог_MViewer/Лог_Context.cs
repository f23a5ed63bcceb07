/*
 * Entity Framework context over one SQLite log file that holds keyless Строка_лога rows. The file
 * path is either passed in or, by default, built for today's date. In the default case the year
 * and month folders are created and a missing file is seeded from the embedded LogBase template
 * before the path is stored.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using MViewer.Core.Helpers;

namespace MViewer.Классы.Журнал.Лог_MViewer;

public class Лог_Context : DbContext
{
    /// <summary>
    /// путь к файлу лога
    /// </summary>
    private readonly string Путь_к_файлу;

    /// <summary>
    /// Строки лога
    /// </summary>
    public DbSet<Строка_лога> LogData { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder?.Entity<Строка_лога>()?.HasNoKey();
    }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
    {
        options?.UseSqlite($"Data Source={Путь_к_файлу}");
    }

    public Лог_Context(string путь)
    {
        Путь_к_файлу = путь;
    }

    public Лог_Context()
    {
        var текущее_время = DateTime.Now;
        // The folder is MyLogsDirectory, then the four-digit year, then the month name in the
        // current culture; the file is named yyyy-MM-dd.db inside it.
        string папка = $@"{ProjectInformationHelper.MyLogsDirectory}\{текущее_время:yyyy}\{текущее_время:MMMM}";
        string файл = $@"{папка}\{текущее_время:yyyy-MM-dd}.db";
        if (!Directory.Exists(папка))
        {
            Directory.CreateDirectory(папка);
        }

        if (!File.Exists(файл))
        {
            if (MViewer.Properties.Resources.LogBase != null)
            {
                File.WriteAllBytes(файл, MViewer.Properties.Resources.LogBase);
            }
        }
        Путь_к_файлу = файл;
    }
}
