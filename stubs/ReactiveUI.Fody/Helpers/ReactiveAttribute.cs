// Stand-in for ReactiveUI.Fody (not served here): the attribute that marks an auto-property whose
// setter the ReactiveUI weaver (stubs/ReactiveUI.Fody/Weaver) rewrites to raise change notifications.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
