/*
 * The cells of one parsed line, one per option of the matching pattern.
 */
using System.Collections.Generic;

namespace MViewer.Конструктор.Models;

public class ParserRow : List<ParserCell>
{
}
