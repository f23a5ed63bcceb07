// Test code only, not part of the program: a load context in which the classes that hold WPF
// types can run under .NET on Linux. The net481 reference assemblies of WPF and Windows Forms are
// copied with Mono.Cecil, without their ReferenceAssembly attribute and with every method body
// returning default, and loaded here with the program and this test assembly (in the default
// context the runtime's own WindowsBase facade would win). No WPF member does anything here, so a
// test checks only logic that does not rest on a WPF member's result.
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MViewer.Tests;

public sealed class WpfLoadContext : AssemblyLoadContext
{
    // The runtime holds facades of these names that lack the types; other Framework assemblies
    // the runtime does not hold at all are copied too.
    private static readonly string[] Wpf = { "WindowsBase", "PresentationCore", "PresentationFramework", "System.Xaml", "System.Windows.Forms", "System.Drawing" };
    private static readonly string[] Runtime = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator).Select(Path.GetFileNameWithoutExtension).ToArray()!;
    private static readonly string Reference = typeof(WpfLoadContext).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Net481ReferenceAssemblies").Value!;
    // Taken from the default context: xunit, ReactiveUI, which finds its platform assembly among
    // all loaded ones and so must be loaded once, and ConfigurationManager, to which the runtime's
    // System.Configuration facade there forwards the program's settings classes.
    private static readonly string[] Shared = { "xunit", "ReactiveUI", "Splat", "System.Reactive", "DynamicData", "System.Configuration.ConfigurationManager" };
    private static readonly Lazy<WpfLoadContext> Instance = new(() => new WpfLoadContext());
    private readonly string _output = AppContext.BaseDirectory;
    private readonly string _copies = Path.Combine(Path.GetTempPath(), "mviewer-wpf-" + typeof(WpfLoadContext).Assembly.ManifestModule.ModuleVersionId);

    private WpfLoadContext() : base("MViewer with WPF") { }

    /// <summary>Runs the static method <paramref name="name"/> of <paramref name="type"/> inside the context.</summary>
    public static void Run(Type type, string name)
    {
        var context = Instance.Value;
        using var scope = context.EnterContextualReflection();
        var copy = context.LoadFromAssemblyName(type.Assembly.GetName()).GetType(type.FullName!, true)!;
        try
        {
            var result = copy.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, null);
            (result as Task)?.GetAwaiter().GetResult();
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException!).Throw();
        }
    }

    protected override Assembly Load(AssemblyName name)
    {
        string own = Path.Combine(_output, name.Name == "MViewer" ? "MViewer.exe" : name.Name + ".dll");
        if (Array.IndexOf(Wpf, name.Name) < 0 && File.Exists(own)) return Shared.Any(name.Name!.StartsWith) ? null : LoadFromAssemblyPath(own);
        bool copied = Array.IndexOf(Wpf, name.Name) >= 0 || Array.IndexOf(Runtime, name.Name) < 0 && File.Exists(Path.Combine(Reference, name.Name + ".dll"));
        return copied ? LoadFromAssemblyPath(Copy(name.Name!)) : null;
    }

    private string Copy(string name)
    {
        string target = Path.Combine(_copies, name + ".dll");
        if (File.Exists(target)) return target;
        Directory.CreateDirectory(_copies);
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Reference);
        using var module = ModuleDefinition.ReadModule(Path.Combine(Reference, name + ".dll"), new ReaderParameters { AssemblyResolver = resolver });
        module.Assembly.Name.Attributes &= ~(AssemblyAttributes)0x70; // the "no platform" mark of a reference assembly
        var attributes = module.Assembly.CustomAttributes;
        foreach (var attribute in attributes.Where(a => a.AttributeType.Name == "ReferenceAssemblyAttribute").ToList()) attributes.Remove(attribute);
        foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody))
        {
            var body = method.Body = new Mono.Cecil.Cil.MethodBody(method) { InitLocals = true };
            if (method.ReturnType.MetadataType != MetadataType.Void)
            {
                body.Variables.Add(new VariableDefinition(method.ReturnType));
                body.Instructions.Add(Instruction.Create(OpCodes.Ldloc_0));
            }
            body.Instructions.Add(Instruction.Create(OpCodes.Ret));
        }
        // File dialogs answer with the file a test sets as AppContext data "WpfLoadContext.FileName".
        foreach (var method in module.GetTypes().Where(t => t.FullName is "Microsoft.Win32.CommonDialog" or "Microsoft.Win32.FileDialog")
                     .SelectMany(t => t.Methods).Where(m => m.HasBody && m.Name is "ShowDialog" or "get_FileName"))
        {
            var il = method.Body.Instructions;
            il.Clear();
            il.Add(Instruction.Create(OpCodes.Ldstr, "WpfLoadContext.FileName"));
            il.Add(Instruction.Create(OpCodes.Call, module.ImportReference(typeof(AppContext).GetMethod(nameof(AppContext.GetData)))));
            il.Add(method.Name == "get_FileName" ? Instruction.Create(OpCodes.Isinst, module.TypeSystem.String) : Instruction.Create(OpCodes.Ldnull));
            if (method.Name == "ShowDialog")
            {
                il.Add(Instruction.Create(OpCodes.Cgt_Un));
                il.Add(Instruction.Create(OpCodes.Newobj, module.ImportReference(typeof(bool?).GetConstructor(new[] { typeof(bool) }))));
            }
            il.Add(Instruction.Create(OpCodes.Ret));
        }
        string temporary = target + "." + Guid.NewGuid();
        module.Write(temporary);
        File.Move(temporary, target, true);
        return target;
    }
}
