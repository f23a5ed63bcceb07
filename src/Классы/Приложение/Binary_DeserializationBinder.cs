using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Журнал.Журнал_устройства;
using System;
using System.Reflection;
using System.Runtime.Serialization;
using MViewer.Классы.Устройство;

namespace MViewer.Классы.Приложение
{
    sealed class Binary_DeserializationBinder : SerializationBinder
    {
        private string NewTypeName(string typeName)
        {
            if (String.IsNullOrWhiteSpace(typeName))
            {
                return typeName;
            }
            return typeName.Replace("MViewer.Класс_события", typeof(Класс_события).ToString());
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Any assembly name containing "MViewer" is redirected to the running assembly, so
            // streams written by a build with a different version or identity still resolve here.
            if (assemblyName.Contains("MViewer")) assemblyName = Assembly.GetExecutingAssembly().FullName;
            // Maps the bare name "MViewer.Класс_события" onto the current namespace-qualified
            // name, including where it appears as a generic argument inside the type name.
            if (typeName.Contains("MViewer.Класс_события")) typeName = NewTypeName(typeName);
            Type _typeObject = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            return _typeObject;
        }
    }
}
