/*
 * Throws ArgumentNullException with the given parameter name when the argument is null, and
 * otherwise does nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace MViewer.Bootloader.Extensions
{
    public static class ArgumentNullThrowHelper
    {
        public static void ThrowIfNull(object? argument, string? paramName = null)
        {
            if (argument is null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }
}
