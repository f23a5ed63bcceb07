/*
 * Two themes: Dark is 0 and Light is 1.
 */
namespace MViewer.Settings.Models;

internal enum Themes
{
    Dark,
    Light
}
