using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Журнал.Журнал_устройства;
using System;
using System.Linq;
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
            if (assemblyName.Contains("MViewer")) assemblyName = Assembly.GetExecutingAssembly().FullName;
            if (typeName.Contains("MViewer.Класс_события")) typeName = NewTypeName(typeName);
            Type _typeObject = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            return Допустимый_тип(_typeObject, typeName);
        }

        /// <summary>
        /// Only the program's own types, primitives, enums and the framework's plain data and
        /// collection types may come from a file; any other type, or one not found, stops the
        /// reading, so a file cannot make the formatter build objects of its choosing.
        /// </summary>
        internal static Type Допустимый_тип(Type type, string typeName)
        {
            return type != null && Допустим(type) ? type : throw new SerializationException($"Тип \"{typeName}\" не допускается в файле");
        }

        private static bool Допустим(Type type)
        {
            if (type.IsArray) return Допустим(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return Допустим(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Допустим);
            return type.Assembly == typeof(Binary_DeserializationBinder).Assembly || type.IsPrimitive || type.IsEnum
                || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                || type == typeof(Nullable<>) || type == typeof(ValueTuple<,>) || type == typeof(System.Windows.Point)
                || type.Namespace is "System.Collections.Generic" or "System.Collections.ObjectModel";
        }
    }
}
