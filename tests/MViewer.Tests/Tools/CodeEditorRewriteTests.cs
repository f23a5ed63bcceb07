/*
 * Runs the code editor's rewrites on small snippets of user code. The expected C# text is compared
 * directly. Event stubs become numbered handlers, subscribed in a generated constructor and
 * unsubscribed in Dispose. Control properties become calls through the control's object. Friendly
 * method names are replaced up to their opening parenthesis. Each rewrite also adds the using
 * lines it needs.
 */
using MViewer.Классы.Редактор_кода;
using Xunit;

namespace MViewer.Tests.Tools;

/// <summary>
/// The code editor turns the friendly forms a user writes (event stubs, control properties, calls)
/// into the C# its compiler runs.
/// </summary>
public class CodeEditorRewriteTests
{
    /// <summary>
    /// A Click event descriptor. The test expects the accessor, the event name, the handler
    /// signature, the using list and the ButtonBase type to appear in the generated subscription
    /// and handler.
    /// </summary>
    private static Класс_события Событие_Click() => new(
        "Click", "OnClick()\r\n{\r\n\r\n}\r\n", "MainWindow.Получить_объект_контрола", ".Click",
        "OnClick([*Имя контрола*]) {здесь пишем обработчик события}", "(object sender, EventArgs e)\r\n{\r\n",
        new List<string> { "System", "System.Windows.Controls.Primitives" }, "ButtonBase");

    [Fact]
    public void Заготовка_события_становится_обработчиком_с_подпиской_и_отпиской()
    {
        string код = "class Program\r\n{\r\nOnClick(Кнопка1)\r\n{\r\n  x = 1;\r\n}\r\n}";

        Событие_Click().Заменить_в_коде(ref код);

        // The handler name is "OnClic_" followed by a number, with 0 for the first stub.
        Assert.Contains("public void OnClic_0(object sender, EventArgs e)\r\n{\r\n", код);
        Assert.Contains("(MainWindow.Получить_объект_контрола<ButtonBase>(Кнопка1) as ButtonBase).Click += OnClic_0;", код);
        Assert.Contains("(MainWindow.Получить_объект_контрола<ButtonBase>(Кнопка1) as ButtonBase).Click -= OnClic_0;", код);
        Assert.Contains(": IDisposable", код);
        Assert.Contains("public void Dispose()", код);
        Assert.Contains("public Program()", код);
        Assert.DoesNotContain("OnClick(", код);
        // The usings are prepended in the reverse of their list order: "System" comes second in
        // the list but ends up first.
        Assert.StartsWith("using System.Windows.Controls.Primitives;\r\nusing System;\r\n", код);

        // The constructor subscribes first and disposes (unsubscribes) last.
        string конструктор = Класс_события.Блок_кода(код.Substring(код.LastIndexOf("Program()")));
        // LastIndexOf lands on the generated "Program()" constructor, not on "class Program".
        // Блок_кода is given the text from there, so the order check runs inside the constructor
        // only.
        Assert.True(конструктор.IndexOf("+= OnClic_0;") < конструктор.IndexOf("this.Dispose();"));
    }

    [Fact]
    public void Две_заготовки_одного_события_получают_разные_номера()
    {
        string код = "class Program\r\n{\r\nOnClick(Кнопка1)\r\n{\r\n}\r\nOnClick(Кнопка2)\r\n{\r\n}\r\n}";

        Событие_Click().Заменить_в_коде(ref код);

        Assert.Contains("(Кнопка1) as ButtonBase).Click += OnClic_", код);
        Assert.Contains("(Кнопка2) as ButtonBase).Click += OnClic_", код);
        Assert.Equal(2, код.Split("public void OnClic_").Length - 1);
        // The first handler's declaration is not the last one, so the second stub got a different
        // number.
        Assert.NotEqual(код.IndexOf("public void OnClic_0("), код.LastIndexOf("public void OnClic_"));
    }

    [Fact]
    public void Без_класса_или_без_аргументов_код_не_меняется()
    {
        string без_класса = "OnClick(Кнопка1)\r\n{\r\n}";
        Событие_Click().Заменить_в_коде(ref без_класса);
        Assert.Equal("OnClick(Кнопка1)\r\n{\r\n}", без_класса);

        var без_аргументов = Событие_Click();
        // With the arguments set to a single space, the stub is left exactly as written.
        без_аргументов.Аргументы = " ";
        string код = "class Program\r\n{\r\nOnClick(Кнопка1)\r\n{\r\n}\r\n}";
        без_аргументов.Заменить_в_коде(ref код);
        Assert.Equal("class Program\r\n{\r\nOnClick(Кнопка1)\r\n{\r\n}\r\n}", код);
    }

    [Fact]
    public void Свойство_контрола_идёт_через_объект_его_типа_а_свойство_без_объекта_напрямую()
    {
        var значение = new Класс_свойства_контрола("double| Значение", "Значение", "Value", "Значение поля",
            new List<string> { "Xceed.Wpf.Toolkit" }, true, new List<Тип_контрола> { Тип_контрола.Число, Тип_контрола.Строка });
        string код = "var a = Поле.Значение;";
        значение.Заменить_в_коде(ref код);
        // The property listed with control types is read through Объект_контрола, with
        // DoubleUpDown as the type. Its using line is added at the top.
        Assert.Equal("using Xceed.Wpf.Toolkit;\r\nvar a = Поле.Объект_контрола<DoubleUpDown>().Value;", код);

        var ширина = new Класс_свойства_контрола("double| Ширина", "Ширина", "Ширина", "Ширина контрола");
        string без_ссылок = "Поле.Ширина = 5; Ширина = 1;";
        ширина.Заменить_в_коде(ref без_ссылок);
        // A property built without control types rewrites nothing: neither "Поле.Ширина" nor a
        // bare "Ширина" is changed.
        Assert.Equal("Поле.Ширина = 5; Ширина = 1;", без_ссылок);
    }

    [Fact]
    public void Метод_заменяется_до_скобки_а_using_добавляется_один_раз()
    {
        var ждать = new Класс_метода("Ждать", "Ждать(мс)", "System.Threading.Thread.Sleep(", "Пауза", new List<string> { "System.Threading", "System.Threading" });
        string код = "using System.Threading;\r\nЖдать(100); Ждать(5);";

        ждать.Заменить_в_коде(ref код);

        // Both calls are replaced up to their parenthesis, and their arguments are kept.
        // "System.Threading" is listed twice and already present, yet no second using line is
        // added.
        Assert.Equal("using System.Threading;\r\nSystem.Threading.Thread.Sleep(100); System.Threading.Thread.Sleep(5);", код);
    }
}
