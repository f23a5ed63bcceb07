/*
 * Service row belonging to a device through DeviceId and owning its characteristics.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MViewer.Bluetooth.Services.Database.Models;

[Table("services")]
public class DbServices{

    /// <summary>
    /// No Key attribute; Entity Framework takes Id as the key by convention.
    /// </summary>
    [Column("id")]
    public int Id { get; set; }

    [Column("uuid")]
    public string Uuid { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [ForeignKey(nameof(Device))]
    [Column("device_id")]
    public int DeviceId { get; set; }
    public Devices Device { get; set; }
    public ICollection<DbCharacteristics> Characteristics { get; set; }
}
