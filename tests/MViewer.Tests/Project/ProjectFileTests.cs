/*
 * Saves a project to .mv through MainWindow.SaveData and reopens it through the private static
 * Deserialize. It also checks the binders that map type names in binary project files. SaveData
 * reads the shared Данные collections and reports failure through its ref flag. Deserialize fills
 * Данные.Сохраняемые_данные, which the round trip clears first so the asserts see only the
 * reopened file. The binder tests check that names from the MViewer_2 assembly resolve to current
 * types, while a WPF type name is refused with SerializationException.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using Xunit;

namespace MViewer.Tests.Project;

/// <summary>
/// A project is saved as .mv and opened again through the main window's serializer.
/// </summary>
public class ProjectFileTests
{
    [Fact]
    public void Проект_из_двух_устройств_с_пультом_сохраняется_и_открывается() => WpfLoadContext.Run(typeof(ProjectFileTests), nameof(Сохранение_и_открытие));

    [Fact]
    public void Несохранённый_проект_помечается_ошибкой() => WpfLoadContext.Run(typeof(ProjectFileTests), nameof(Сохранение_в_отсутствующую_папку));

    /// <summary>
    /// Saves to a path under a new GUID folder in temp, which does not exist. SaveData returns
    /// normally with ошибка set to true rather than throwing.
    /// </summary>
    private static void Сохранение_в_отсутствующую_папку()
    {
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        Данные.Устройства = new ObservableCollection<Устройство> { new("Привод") { Параметры = new ObservableCollection<Parameter> { new("Ток", "I", 0) } } };
        // The folder does not exist, so nothing can be written; the flag tells the caller.
        bool ошибка = false;
        окно.SaveData(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Проект.mv"), ref ошибка);
        Assert.True(ошибка);
    }

    [Fact]
    public void Коллекции_проекта_MViewer_2_находят_свой_тип() => WpfLoadContext.Run(typeof(ProjectFileTests), nameof(Коллекции_MViewer_2));

    private static void Коллекции_MViewer_2()
    {
        // Each BindToType call gets an assembly name and a type name as a binary file writes them,
        // and returns the Type to build.
        var binder = new MViewer_2_To_MViewer_DeserializationBinder();
        Assert.Equal(typeof(ObservableCollection<Parameter>), binder.BindToType("MViewer_2, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "MViewer_2.Параметр_коллекция"));
        Assert.Equal(typeof(ObservableCollection<string>), binder.BindToType("MViewer_2, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "MViewer_2.Стринг_коллекция"));
        // A generic's type arguments name the old assembly too.
        Assert.Equal(typeof(List<Класс_вкладки>), binder.BindToType("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
            "System.Collections.Generic.List`1[[MViewer_2.Класс_вкладки, MViewer_2, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]"));
    }

    [Fact]
    public void Двоичный_файл_строит_только_данные_программы() => WpfLoadContext.Run(typeof(ProjectFileTests), nameof(Типы_двоичного_файла));

    private static void Типы_двоичного_файла()
    {
        const string wpf = "PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";
        // Both binders refuse ObjectDataProvider from PresentationFramework with
        // SerializationException, so neither lets the binary reader build that WPF type.
        Assert.Throws<SerializationException>(() => new Binary_DeserializationBinder().BindToType(wpf, "System.Windows.Data.ObjectDataProvider"));
        Assert.Throws<SerializationException>(() => new MViewer_2_To_MViewer_DeserializationBinder().BindToType(wpf, "System.Windows.Data.ObjectDataProvider"));
        // The current binder accepts a generic List whose type argument names a type of the
        // MViewer assembly, even under the short assembly name mscorlib.
        Assert.Equal(typeof(List<Класс_вкладки>), new Binary_DeserializationBinder().BindToType("mscorlib",
            $"System.Collections.Generic.List`1[[{typeof(Класс_вкладки).FullName}, MViewer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]"));
    }

    /// <summary>
    /// Saves two devices, one panel control and a tab list. It then clears the saved-data slot,
    /// deserializes the file and compares what comes back field by field.
    /// </summary>
    private static void Сохранение_и_открытие()
    {
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        var ток = new Parameter("Ток", "I", 0);
        Данные.Устройства = new ObservableCollection<Устройство>
        {
            new("Привод") { Параметры = new ObservableCollection<Parameter> { ток, new("Напряжение", "U", 1) } },
            new("Датчик") { Параметры = new ObservableCollection<Parameter> { new("Температура", "T", 0) } },
        };
        // Позиция_x 40 is checked back as 40.0 together with the name and control type.
        var контрол = new Класс_контрола(Тип_контрола.Число) { Название = "Ток двигателя", Позиция_x = 40 };
        Данные.Контролы_пульта = new ObservableCollection<Класс_контрола> { контрол };
        Данные.Данные_для_пульта = new Класс_файла { Лист_вкладок = new List<string> { "Общая", "Привод" } };
        string файл = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mv");
        try
        {
            bool создание = false;
            окно.SaveData(файл, ref создание);
            // Clearing the slot first means a non-null project after Deserialize can only have
            // come from the file.
            Данные.Сохраняемые_данные = null;
            // Deserialize is static and private, so it is invoked by reflection with a null
            // target.
            typeof(MainWindow).GetMethod("Deserialize", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { файл });

            var проект = Данные.Сохраняемые_данные;
            Assert.NotNull(проект);
            Assert.Equal(new[] { "Привод", "Датчик" }, проект.Устройства.Select(у => у.Название));
            Assert.Equal(new[] { "Ток", "Напряжение" }, проект.Устройства[0].Параметры.Select(п => п.Название));
            // Тэг is the parameter's second constructor argument, so "T" shows that the second
            // device's parameter kept its tag.
            Assert.Equal("T", проект.Устройства[1].Параметры[0].Тэг);
            var открытый = Assert.Single(проект.Контролы_пульта);
            Assert.Equal(("Ток двигателя", Тип_контрола.Число, 40.0), (открытый.Название, открытый.Тип, открытый.Позиция_x));
            Assert.Equal(new[] { "Общая", "Привод" }, проект.Данные_для_пульта.Лист_вкладок);
        }
        finally
        {
            // Removes the .mv file even when an assert above fails.
            File.Delete(файл);
        }
    }
}
