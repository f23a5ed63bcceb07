// Stand-in for ReactiveUI.Fody (not served here): the Fody weaver. It rewrites the setter of every
// [Reactive] auto-property of a ReactiveObject to go through ReactiveUI's RaiseAndSetIfChanged, so that
// bindings and WhenAnyValue see the change (changing, changed, nothing when the value is equal).
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace ReactiveUI.Fody
{
    public sealed class ModuleWeaver : BaseModuleWeaver
    {
        public override IEnumerable<string> GetAssembliesForScanning()
        {
            yield return "ReactiveUI";
        }

        /// <summary>
        /// Only [Reactive] properties are rewritten here; the ReactiveUI.Fody weaver also rewrites
        /// [ObservableAsProperty] properties so that their getters read from an
        /// ObservableAsPropertyHelper.
        /// </summary>
        public override void Execute()
        {
            var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
            var raise = ModuleDefinition.ImportReference(extensions.Methods.Single(m => m.Name == "RaiseAndSetIfChanged"
                && m.Parameters.Count == 4 && m.Parameters[1].ParameterType.IsByReference));

            foreach (var type in ModuleDefinition.GetTypes())
            {
                foreach (var property in type.Properties)
                {
                    if (property.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute"))
                    {
                        Weave(type, property, raise);
                    }
                }
            }
        }

        private void Weave(TypeDefinition type, PropertyDefinition property, MethodReference raise)
        {
            var setter = property.SetMethod;
            var store = setter?.Body.Instructions.SingleOrDefault(i => i.OpCode == OpCodes.Stfld);
            var field = store?.Operand as FieldReference;
            if (store == null && setter != null && setter.Body.Instructions.Any(i => i.OpCode == OpCodes.Call || i.OpCode == OpCodes.Callvirt))
            {
                // A hand-written setter (such as one calling RaiseAndSetIfChanged itself) is left as it is.
                return;
            }
            if (field == null || !field.Name.EndsWith("k__BackingField") || setter.IsStatic || !IsReactiveObject(type))
            {
                WriteError($"[Reactive] {type.FullName}.{property.Name}: only an instance auto-property with a setter of a ReactiveObject can be woven");
                return;
            }

            TypeReference self = type;
            if (type.HasGenericParameters)
            {
                self = type.MakeGenericInstanceType(type.GenericParameters.ToArray());
            }

            var call = new GenericInstanceMethod(raise);
            call.GenericArguments.Add(self);
            call.GenericArguments.Add(property.PropertyType);

            // this.RaiseAndSetIfChanged(ref <Property>k__BackingField, value, "Property");
            var points = setter.DebugInformation.SequencePoints.ToList();
            setter.DebugInformation.SequencePoints.Clear();
            setter.Body.Instructions.Clear();
            var il = setter.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            if (points.Count > 0)
            {
                var p = points[0];
                setter.DebugInformation.SequencePoints.Add(new SequencePoint(setter.Body.Instructions[0], p.Document)
                {
                    StartLine = p.StartLine, StartColumn = p.StartColumn, EndLine = p.EndLine, EndColumn = p.EndColumn,
                });
            }
        }

        private static bool IsReactiveObject(TypeDefinition type)
        {
            for (var t = type; t != null; t = t.BaseType?.Resolve())
            {
                if (t.Interfaces.Any(i => i.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
