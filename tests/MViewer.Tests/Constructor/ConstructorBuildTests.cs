using MViewer.Constructor.Service.DeviceParser;
using MViewer.Constructor.Service.DeviceParser.Strategy;
using MViewer.Устройства.Models;
using NPOI.HSSF.UserModel;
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
        // Expected: p1 is hidden and left out, M_PREC(1) scales 0, 1000 and 500 to 0.0, 100.0 and
        // 50.0, and M_RONLY clears Запись.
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
            // The .mvd is written outside the project folder, so finally deletes its folder
            // separately. It stays null if the build throws first.
            папка_устройства = Path.GetDirectoryName(builder.SavedMvdPath);

            var устройство = ViewerDeviceFileParser.Instance.ParseFileDevice(new FileInfo(builder.SavedMvdPath!));
            Assert.NotNull(устройство);
            // The name is the folder name joined to FW_REVISION by an underscore.
            Assert.Equal(проект.Name + "_142", имя);
            Assert.Equal(имя, устройство.Название);
            var группа = Assert.Single(устройство.Ветви);
            Assert.Equal("A. Общие", группа.Параметр.Название);
            var (скорость, ток) = (группа.Nodes[0].Параметр, группа.Nodes[1].Параметр);
            Assert.Equal(2, группа.Nodes.Count);
            Assert.Equal(("0.0", "Скорость", "об/мин", "3", true), (скорость.Тэг, скорость.Название, скорость.Единица_измерения, скорость.Адрес, скорость.Запись));
            Assert.Equal((0.0, 100.0, 50.0), (скорость.Мин, скорость.Макс, скорость.Заводские));
            Assert.Equal(("INT16", "2"), (скорость.Значение_и_формат.Формат.Текущий_элемент, скорость.Размер.Текущий_элемент));
            // The hidden p1 still holds index 1, so the current parameter gets tag 0.2, not 0.1.
            Assert.Equal(("0.2", "Ток", false, "UINT32", "4"), (ток.Тэг, ток.Название, ток.Запись, ток.Значение_и_формат.Формат.Текущий_элемент, ток.Размер.Текущий_элемент));
        }
        finally
        {
            проект.Delete(true);
            if (папка_устройства != null) Directory.Delete(папка_устройства, true);
        }
    }

    /// <summary>
    /// A MexBios table is found beside an xls with an empty sheet, its loose parameter and its group
    /// get distinct tags, and "1,5" is read as one and a half.
    /// </summary>
    [Fact]
    public void Таблица_MexBios_читается() => WpfLoadContext.Run(typeof(ConstructorBuildTests), nameof(Чтение_MexBios));

    private static async Task Чтение_MexBios()
    {
        var проект = Directory.CreateTempSubdirectory("mexbios");
        try
        {
            // a.xls has only an empty sheet. The parser must pass over it and report b.xls alone.
            var пустая = new HSSFWorkbook();
            пустая.CreateSheet();
            using (var поток = File.Create(Path.Combine(проект.FullName, "a.xls"))) пустая.Write(поток);
            var книга = new HSSFWorkbook();
            var лист = книга.CreateSheet();
            string[][] строки =
            [
                ["Имя", "Значение", "Ед.изм.", "Формат", "Точность", "Минимум", "Максимум", "Адрес", "Группа", "Свойства"],
                ["Скорость", "1,5", "", "Float", "", "", "", "3", "", ""],
                ["Ток", "2", "", "Integer", "", "", "", "4", "Г", ""],
            ];
            for (var i = 0; i < строки.Length; i++)
            {
                var строка = лист.CreateRow(i);
                for (var j = 0; j < строки[i].Length; j++) строка.CreateCell(j).SetCellValue(строки[i][j]);
            }
            var путь = Path.Combine(проект.FullName, "b.xls");
            using (var поток = File.Create(путь)) книга.Write(поток);

            var парсер = new MexBiosParser();
            var (найдено, файлы) = парсер.TryParse(проект.FullName);
            Assert.True(найдено);
            Assert.Equal(путь, Assert.Single(файлы));

            var ветви = (await парсер.ParseAsync(путь)).Устройство.Ветви;
            // The loose parameter becomes branch 0 itself. The group Г becomes branch 1, and its
            // first node has tag 1.0.
            Assert.Equal(new[] { "0", "1" }, ветви.Select(ветвь => ветвь.Параметр.Тэг));
            Assert.Equal("1.0", ветви[1].Nodes[0].Параметр.Тэг);
            Assert.Equal(1.5, ветви[0].Параметр.Заводские);
        }
        finally
        {
            проект.Delete(true);
        }
    }
}
