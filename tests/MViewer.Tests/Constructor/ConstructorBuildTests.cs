using MViewer.Constructor.Service.DeviceParser;
using MViewer.Устройства.Models;
using Xunit;

namespace MViewer.Tests.Constructor;

/// <summary>
/// A Keil project is parsed and built into an .mvd as the constructor window does it, and the device
/// file is read back as the window reads it to add the device.
/// </summary>
public class ConstructorBuildTests
{
    /// <summary> A screen whose second signal has no name still writes its third signal to the DFI file. </summary>
    [Fact]
    public void Dfi_пишет_все_названные_сигналы() => WpfLoadContext.Run(typeof(ConstructorBuildTests), nameof(Запись_dfi));

    private static void Запись_dfi()
    {
        var сохранение = ConstructorItemsBuilderHelper.InitializeSaveObject();
        var устройство = сохранение.Устройства[0];
        устройство.Название = "ПЧ";
        устройство.Осцилл = new MViewer.Классы.Осциллограф.Класс_осциллографа { Кейсы = [new MViewer.Классы.Осциллограф.Класс_кейса(3, ["U", "", "I"])] };
        var путь = Path.GetTempFileName();
        try
        {
            Assert.True(DfiWriterService.WriteDfi(путь, сохранение, "1"));
            Assert.Equal(new[] { "Scr[3.0] = U", "Scr[3.2] = I" }, File.ReadAllLines(путь).Where(строка => строка.StartsWith("Scr[")));
        }
        finally
        {
            File.Delete(путь);
        }
    }

    [Fact]
    public void Проект_Keil_собирается_в_mvd_и_читается_обратно() => WpfLoadContext.Run(typeof(ConstructorBuildTests), nameof(Сборка_и_чтение));

    private static async Task Сборка_и_чтение()
    {
        var проект = Directory.CreateTempSubdirectory("keil");
        var исходники = проект.CreateSubdirectory("App").FullName;
        File.WriteAllText(Path.Combine(исходники, "project_Version.h"), "#define FW_REVISION 142\n");
        File.WriteAllText(Path.Combine(исходники, "menu_config.c"), """
            /**< A. Общие */
                SET_PARAM(p0, 0, 1000, 500, DT_INT16|M_PREC(1), 3), /**< Скорость {U}об/мин */
                SET_PARAM(p1, 0, 10, 0, DT_UINT16|M_HIDE, 4), /**< Служебный */
                SET_PARAM(p2, 0, 100, 7, DT_UINT32|M_RONLY, 5), /**< Ток {U}А */
            """);
        string? папка_устройства = null;
        try
        {
            // As ConstructorViewModel: the parser found for the folder, then the builder on its one file.
            var парсер = DeviceParserFactory.CreateDeviceParser(проект.FullName);
            var builder = new ConstructorFluentBuilder();
            string имя = await builder.WithParser(парсер, проект.FullName).WithOscilloscope().WithSaveAsTable(false)
                .ParseAsync(парсер.TryParse(проект.FullName).files.Single());
            папка_устройства = Path.GetDirectoryName(builder.SavedMvdPath);

            var устройство = ViewerDeviceFileParser.Instance.ParseFileDevice(new FileInfo(builder.SavedMvdPath!));
            Assert.NotNull(устройство);
            Assert.Equal(проект.Name + "_142", имя);
            Assert.Equal(имя, устройство.Название);
            var группа = Assert.Single(устройство.Ветви);
            Assert.Equal("A. Общие", группа.Параметр.Название);
            var (скорость, ток) = (группа.Nodes[0].Параметр, группа.Nodes[1].Параметр);
            Assert.Equal(2, группа.Nodes.Count);
            Assert.Equal(("0.0", "Скорость", "об/мин", "3", true), (скорость.Тэг, скорость.Название, скорость.Единица_измерения, скорость.Адрес, скорость.Запись));
            Assert.Equal((0.0, 100.0, 50.0), (скорость.Мин, скорость.Макс, скорость.Заводские));
            Assert.Equal(("INT16", "2"), (скорость.Значение_и_формат.Формат.Текущий_элемент, скорость.Размер.Текущий_элемент));
            Assert.Equal(("0.2", "Ток", false, "UINT32", "4"), (ток.Тэг, ток.Название, ток.Запись, ток.Значение_и_формат.Формат.Текущий_элемент, ток.Размер.Текущий_элемент));
        }
        finally
        {
            проект.Delete(true);
            if (папка_устройства != null) Directory.Delete(папка_устройства, true);
        }
    }
}
