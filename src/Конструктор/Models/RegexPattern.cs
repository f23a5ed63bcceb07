/*
 * A regex and the options naming its capture groups in order; TableParser uses a match only if the
 * counts agree.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Конструктор.Models;

public class RegexPattern(string pattern, ICollection<Enum> options)
{
    public string Pattern { get; set; } = pattern ?? throw new ArgumentNullException(nameof(pattern));
    public ICollection<Enum> Options { get; set; } = options ?? throw new ArgumentNullException(nameof(options));
}
