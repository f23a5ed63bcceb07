/*
 * Device row with a required name and the services that reference it through DeviceId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MViewer.Bluetooth.Services.Database.Models;

[Table("devices")]
public class Devices
{
    [Key]
    [Column("id")]
    public int Id { get; set; }

    [Required]
    [Column("name")]
    public string Name { get; set; }
    public ICollection<DbServices> Services { get; set; }
}
