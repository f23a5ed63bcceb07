/*
 * Input for TableParser: the file and the pattern groups tried in order on each line; only the
 * constructor rejects null.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Конструктор.Models;

public class ParserParameters(string filename, IEnumerable<RegexPattern[]> patterns)
{
    public string Filename { get; set; } = filename ?? throw new ArgumentNullException(nameof(filename));
    public IEnumerable<RegexPattern[]> Patterns { get; set; } = patterns ?? throw new ArgumentNullException(nameof(patterns));
}
