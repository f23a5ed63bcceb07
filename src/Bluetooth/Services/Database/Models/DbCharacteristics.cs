/*
 * Entity for a characteristic row, tied to its service by ServiceId and optionally to a pattern by
 * PatternName.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MViewer.Bluetooth.Services.Database.Models;

[Table("characteristics")]
public class DbCharacteristics
{
    [Key]
    [Column("id")]
    public int Id { get; set; }

    [Required]
    [Column("name")]
    public string Name { get; set; }

    [Required]
    [Column("uuid")]
    public string Uuid { get; set; }

    [ForeignKey(nameof(Service))]
    [Column("service_id")]
    public int ServiceId { get; set; }
    public DbServices Service { get; set; }

    /// <summary>
    /// Matches DbPatterns.Name and by naming convention backs Pattern; null means no pattern.
    /// </summary>
    [Column("pattern_name")]
    public string PatternName { get; set; }
    public DbPatterns Pattern { get; set; }
}
