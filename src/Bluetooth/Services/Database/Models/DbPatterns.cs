/*
 * Pattern row keyed by its name string, with the characteristics whose PatternName refers to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MViewer.Bluetooth.Services.Database.Models;

[Table("patterns")]
public class DbPatterns
{
    [Key]
    [Column("name")]
    public string Name { get; set; }
    public ICollection<DbCharacteristics> Characteristics { get; set; }
}
