/*
 * Loads a native library once, at construction, and hands its exported function addresses to the
 * SQLitePCL dynamic provider on request. The constructor prefers the copy under runtimes\win-x64
 * or win-x86\native beside the program, chosen by process bitness. Failing that, it passes the
 * bare file name to LoadLibrary and lets Windows search for it. A zero handle throws.
 */
using System.IO;
using System.Runtime.InteropServices;
using SQLitePCL;

namespace MViewer;

/// <summary>
/// Загружает встроенную библиотеку SQLite (e_sqlite3.dll, лежит в runtimes\win-x64|win-x86\native
/// рядом с программой) и отдаёт динамическому провайдеру SQLitePCL адреса её функций.
/// </summary>
public sealed class ModuleGetFunctionPointer : IGetFunctionPointer
{
    private readonly IntPtr модуль;

    public ModuleGetFunctionPointer(string имя_библиотеки)
    {
        string архитектура = Environment.Is64BitProcess ? "win-x64" : "win-x86";
        string путь = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtimes", архитектура, "native",
            имя_библиотеки + ".dll");

        модуль = LoadLibrary(File.Exists(путь) ? путь : имя_библиотеки + ".dll");
        if (модуль == IntPtr.Zero)
            throw new DllNotFoundException($"Не удалось загрузить {путь} (код ошибки {Marshal.GetLastWin32Error()})");
    }

    public IntPtr GetFunctionPointer(string name) => GetProcAddress(модуль, name);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string путь);

    /// <summary>
    /// Export names are narrow strings and GetProcAddress has no wide variant, hence Ansi with
    /// ExactSpelling.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
    private static extern IntPtr GetProcAddress(IntPtr модуль, string имя);
}
