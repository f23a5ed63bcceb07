/*
 * Entity Framework context over a bundled SQLite file opened read-only, exposed as one lazily
 * built shared instance; the four sets map the device, service, characteristic and pattern tables.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using MViewer.Bluetooth.Services.Database.Models;
using System;
using System.IO;

namespace MViewer.Bluetooth.Services.Database;

public class BluetoothDbContext : DbContext
{
    #region Constructors

    /// <summary>
    /// Private so Instance is the only way to get a context.
    /// </summary>
    private BluetoothDbContext(DbContextOptions<BluetoothDbContext> options) : base(options) { }

    #endregion

    #region Properties

    public static BluetoothDbContext Instance => InstanceLazy.Value;
    public DbSet<Devices> Devices { get; set; }
    public DbSet<DbServices> Services { get; set; }
    public DbSet<DbCharacteristics> Characteristics { get; set; }
    public DbSet<DbPatterns> Patterns { get; set; }

    #endregion

    #region Static

    private static readonly Lazy<BluetoothDbContext> InstanceLazy = new(() =>
    {
        // Relative path Resources/bluetooth.db; ReadOnly mode makes any write through this context
        // fail at the database.
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine("Resources", "bluetooth.db"),
            Mode = SqliteOpenMode.ReadOnly
        }.ToString();

        var optionsBuilder = new DbContextOptionsBuilder<BluetoothDbContext>();
        optionsBuilder.UseSqlite(connectionString);

        return new BluetoothDbContext(optionsBuilder.Options);
    });

    #endregion
}
