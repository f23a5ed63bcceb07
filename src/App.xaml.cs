/*
 * Starts the WPF application from a custom Main, which first checks the installed .NET Framework
 * release in the registry, then sets the log folder and registers the SQLite native provider
 * before running the App. OnStartup validates the user settings file, makes sure the data
 * directories exist and then checks for updates. StartupSettings opens the main window either
 * directly or from the download-completed callback, which is why the startup arguments are kept in
 * a field. StartupSettings also hooks the unhandled-exception and power-mode handlers; the first
 * of these logs the full exception chain and can email a report and append it to a dated error log
 * trimmed to six months. OnExit stops the project, releases device, bootloader and transport
 * connections, and shuts down logging last.
 */
using MViewer.Bootloader.ViewModels.Controls;
using MViewer.Core.Helpers;
using MViewer.LogService;
using MViewer.Properties;
using MViewer.Protocols.Common.Transport;
using MViewer.Классы.Приложение;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Claims;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using System.Net.Mail;
using System.Net.Http;
using System.Windows.Controls;
using SQLitePCL;
using System.Diagnostics.CodeAnalysis;

namespace MViewer;

/// <summary>
/// Логика взаимодействия для App.xaml
/// </summary>
public partial class App
{
    /// <summary>
    /// Startup arguments are saved in OnStartup so that StartupSettings can still read them when it
    /// is reached later from DownloadStringCompleted, outside the OnStartup call.
    /// </summary>
    StartupEventArgs arguments;
    [STAThread]
    //С этого момента начинается выполнение программы
    public static void Main()
    {
        // If the framework check fails, CheckFrameworkAvailability has already shown its message,
        // so Main just returns and the process ends without creating the App.
        if (!CheckFrameworkAvailability()) return;

        //Получение пути к логам
        Logger.Задать_папку_логов(
	        Path.Combine(ProjectInformationHelper.LocalDirectory.ToString() ?? "", "Logs"));
        //Регистрация провайдера
        try
        {
            // Register SQLite provider
            SQLitePCL.SQLite3Provider_dynamic_cdecl.Setup("e_sqlite3", new ModuleGetFunctionPointer("e_sqlite3"));

            // The dynamic provider is set up for the e_sqlite3 native library and then installed
            // as the global SQLitePCL provider. A failure here is only logged and startup
            // continues, so later SQLite use may fail instead.
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_dynamic_cdecl());
        }
        catch (Exception Ex)
        {
            Logger.Error($"Ошибка подключения SQLite. Ошибка: {Ex}");
        }
        // The App is created and run by hand because Main is written explicitly.
        // InitializeComponent loads the App.xaml resources before Run starts the dispatcher loop
        // and raises OnStartup.
        App App = new App();
        App.InitializeComponent();
        App.Run();
    }

    //Метод выходящий за обычный жизненный цикл программы
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        arguments = e;

        //Инициализация пути к пользовательским настройкам программы
        try
        {
            // Reading any setting forces the user configuration file to load, so a corrupted file
            // shows up here as a ConfigurationErrorsException rather than later at an arbitrary
            // point.
            _ = MViewer.Properties.Settings.Default.DefaultSettingsConfigPath;
        }
        catch (ConfigurationErrorsException Ex)
        {
            // The broken file is deleted so that the restarted process falls back to default
            // settings. If the path is empty, File.Exists returns false and nothing is deleted.
            string CorruptedPath = GetCorruptedUserConfigPath(Ex);
            if (File.Exists(CorruptedPath))
                File.Delete(CorruptedPath);

            MessageBox.Show("Настройки были повреждены и восстановлены по умолчанию.", "MViewer");
            // Restart launches a new instance, and Shutdown plus return end this one before the
            // directories, the update check or the main window are touched.
            System.Windows.Forms.Application.Restart();
            Shutdown();
            return;
        }
        
        // Проверяем директории MViewer на их существование и создаем, если их нет
        try
        {
	        // The directories must exist before the update check, which can lead to
	        // StartupSettings and the main window. Any exception from either call shuts the
	        // application down without a message.
	        CheckMViewerDirectories();
	        CheckMViewerVersion();
        }
        catch
        {
	        Shutdown();
        }

        // Forces software rendering for every WPF window in this process, which turns off hardware
        // acceleration.
        RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
    }

    private static bool CheckFrameworkAvailability()
    {
	    bool FrameworkVersion;
	    try
	    {
		    // Any exception while reading the registry is treated as an undetectable framework and
		    // blocks startup.
		    FrameworkVersion = CheckFrameworkVersion();
	    }
	    catch (Exception Ex)
	    {
		    Logger.Error($"Ошибка обнаружения установленной версии Net.Framework. Исключение: {Ex}");
		    MessageBox.Show("Ошибка обнаружения установленной версии Net.Framework", "MViewer", MessageBoxButton.OK, MessageBoxImage.Error);
		    return false;
	    }

	    if (FrameworkVersion == true)
		    return true;

	    Logger.Warn("Отсутствует Framework 4.8.1 или новее");
	    // False is returned whether or not the user chooses to download, so Main stops and the
	    // program does not run without the required framework.
	    MessageBoxResult MessageBoxResult_ = MessageBox.Show("На Вашем компьютере не обнаружена версия Net.Framework, необходимая для работы MViewer.\n\nСкачать пакет установки с сайта Microsoft?", "MViewer", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
	    if (MessageBoxResult_ == MessageBoxResult.Yes)
		    InstallFramework();
		    
	    return false;
    }

    private static bool CheckFrameworkVersion()
    {
	    using RegistryKey HKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
	    using RegistryKey Key = HKLM.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
    
	    // A missing key gives null through Key?, and a non-integer value fails the is int test, so
	    // both count as not installed. For example, Release 533320 passes and 533319 does not.
	    var Release = Key?.GetValue("Release");

	    // Framework 4.8.1 = 533320
	    // Net.Framework 4.8.1 Targeting Pack = 533325
	    return Release is int && (int)Release >= 533320;
    }

    /// <summary>
    /// Загружает Framework 4.8.1
    /// </summary>
    private static void InstallFramework()
    {
	    // Opens the offline installer page in the default browser. The program still exits
	    // afterwards, so it has to be started again after installing.
	    Process.Start("https://dotnet.microsoft.com/ru-ru/download/dotnet-framework/thank-you/net481-offline-installer");
    }

    /// <summary>
    /// Проверка директорий MViewer на их существование
    /// </summary>
    private static void CheckMViewerDirectories()
    {
        // Only these two directories are created; CreateDirectory also builds any missing parent
        // folders.
        if (!Directory.Exists(ProjectInformationHelper.MyBinFilesDirectory))
                Directory.CreateDirectory(ProjectInformationHelper.MyBinFilesDirectory);
        if (!Directory.Exists(ProjectInformationHelper.MyDevicesDirectory))
                Directory.CreateDirectory(ProjectInformationHelper.MyDevicesDirectory);
    }

    /// <summary>
    /// Проверка версии программы среди обновлений
    /// </summary>
    void CheckMViewerVersion()
    {
        Обновление_Model Updater;
        try
        {
            // If constructing the update model throws, the settings are reset and saved as
            // defaults and construction is tried once more. A second failure propagates to
            // OnStartup, which shuts the application down.
            Updater = new Обновление_Model();
        }
        catch (Exception ex)
        {
            Logger.Error($"{ex}");
        
            MViewer.Properties.Settings.Default.Reset();
            MViewer.Properties.Settings.Default.Save();
        
            Updater = new Обновление_Model();
        }

        var тек = Assembly.GetExecutingAssembly().GetName().Version;

        Logger.Info($"Текущая версия: {Convert.ToString(тек)}");

        var updaterServerAddress = Updater.GetServerAddress();

        // With no update model present, the method returns before the download is started. No
        // completion callback then runs, so StartupSettings is called directly along this path.
        if (Данные.Обновление_программы == null)
        {
            StartupSettings(arguments);
            return;
        }
        
        // A fresh WebClient is attached to the shared update data. The request is asynchronous, so
        // OnStartup returns and the main window appears only when DownloadStringCompleted runs.
        Данные.Обновление_программы.Клиент = new WebClient();
        Данные.Обновление_программы.Клиент.DownloadStringCompleted += DownloadStringCompleted;
        // The server address is joined to Last.txt by plain concatenation, so it is expected to
        // end with a separator.
        Данные.Обновление_программы.Клиент.DownloadStringAsync(new Uri(updaterServerAddress + "Last.txt"));
    }

    private static string GetCorruptedUserConfigPath(ConfigurationErrorsException ex)
    {
        // The file name from the inner exception is preferred. If that is blank, the outer
        // exception's file name is used, and an empty string is returned when neither names a
        // file.
        if (ex.InnerException is ConfigurationErrorsException InnerException &&
            !string.IsNullOrWhiteSpace(InnerException.Filename))
            return InnerException.Filename;

        return ex.Filename ?? string.Empty;
    }

    public void DownloadStringCompleted(object? sender, DownloadStringCompletedEventArgs? e)
    {
        int Exeption = 0;
        // Only a successful, non-blank response is parsed, and the parsed integer is written
        // straight into the shared update data.
        if (e?.Error == null && !string.IsNullOrWhiteSpace(e?.Result))
        {
            if (Данные.Обновление_программы != null && int.TryParse(e.Result, out Данные.Обновление_программы.Обнаруженное_число))
            {
                if (Данные.Обновление_программы.Обнаруженное_число.ToString().Length >= 3 && Данные.Обновление_программы.Клиент != null)
                {
                    // Dots are inserted before the last two digits and before the last digit. For
                    // 1234, Insert at 2 gives 12.34, then Insert at the original length 4 gives
                    // 12.3.4; 123 becomes 1.2.3. Numbers shorter than three digits leave the
                    // detected version unchanged.
                    Данные.Обновление_программы.Обнаруженная_версия = $"{Данные.Обновление_программы.Обнаруженное_число.ToString().Insert(Данные.Обновление_программы.Обнаруженное_число.ToString().Length - 2, ".").Insert(Данные.Обновление_программы.Обнаруженное_число.ToString().Length, ".")}";
                }
            }
        }
        // The main window is opened on every path through this handler, whether the check
        // succeeded, failed or returned text that does not parse.
        if (Exeption == 0)
            StartupSettings(arguments);
    }

    private void StartupSettings(StartupEventArgs? e)
    {
        Logger.Info("Программа запущена");
        Logger.Info($"Текущий пользователь: {WindowsIdentity.GetCurrent().Name}");

        // This handler is registered only here, so exceptions raised before this point are not
        // reported through it.
        AppDomain.CurrentDomain.UnhandledException+= CurrentDomain_UnhandledException;

        // Обрабатываем путь к файлу проекта
        var filePath = e?.Args.FirstOrDefault();

        // Subscribed here and removed again in OnExit.
        SystemEvents.PowerModeChanged += OnPowerModeChanged;

        // Открытие главного окна
        if (!string.IsNullOrWhiteSpace(filePath))
        {
            // The first command-line argument is passed to MainWindow as a project file path;
            // without one, a window with no file is opened.
            Данные.Главное_окно = new MainWindow(filePath);
            Данные.Главное_окно.Show();
            return;
        }
        Данные.Главное_окно = new MainWindow();

        Данные.Главное_окно.Show();
    }

    private void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs? e)
    {
	    string MViewerVersion = "";
        // A current version of zero is treated as unknown and leaves the prefix empty.
        if(Данные.Обновление_программы != null && Данные.Обновление_программы.Текущая_версия != 0)
            MViewerVersion = $"Версия {Данные.Обновление_программы.Текущая_версия.ToString()} ";

		// Thrown objects that are not Exception instances are ignored without logging.
		if (!(e?.ExceptionObject is Exception Ex))
			return;

        string exceptionString = $"НЕОБРАБОТАННОЕ ИСКЛЮЧЕНИЕ. СООБЩЕНИЕ:\r\n {Ex.Message}\r\n МЕТОД: {Ex.TargetSite}\r\n СТРОКА: {Ex.StackTrace}";

        Exception? InnerException = Ex.InnerException;
        // Walks the whole inner-exception chain and appends the message, method and stack trace
        // for each level, so the log and the report contain every cause.
        while (InnerException != null)
        {
            exceptionString += $"\r\nПОДРАЗДЕЛ. СООБЩЕНИЕ: {InnerException.Message}\r\n МЕТОД: {InnerException.TargetSite}\r\n СТРОКА: {InnerException.StackTrace}";

            InnerException = InnerException.InnerException;
        } 

        exceptionString = MViewerVersion + exceptionString;

        Logger.Fatal(exceptionString);

        try
        {
            // The error log is written only when the user agrees to send a report.
            // SendReportConstruction catches its own failures, so the log is written even when
            // sending fails.
            if (MessageBox.Show("Возникло необработанное исключение.\r\n\r\nОтправить отчёт об ошибке?", "MViewer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
	            // Отправляем отчет разработчику
                SendReportConstruction(exceptionString);
                WriteErrorLog(exceptionString);
            }
            else
                Logger.Warn("Отказ от отправки отчёта об ошибке");
        }
        catch (Exception ez)
        {
            // Отправляем отчет разработчику
            SendReport(exceptionString);
            // This path sends the report without asking, for any exception thrown inside the try,
            // including one from the dialog or from WriteErrorLog.
            Logger.Warn($"Отправлен отчёт об ошибке: {ez}");
        }
    }

    private void WriteErrorLog(string ex)
    {
        string PATH = ProjectInformationHelper.LocalDirectory.ToString() ?? "";
        // This is the same path that CreateLogsFileToDirrectory reads from, so both must be
        // changed together.
        string FileName = Path.Combine(PATH,"Logs", "Debug", "ErrorLogs", "errorLog.log");
        string Directory = Path.GetDirectoryName(FileName);

        if (!System.IO.Directory.Exists(Directory))
        {
	        // Создаем директорию, если она не существует
	        System.IO.Directory.CreateDirectory(Directory);
        }

        // An empty file is created first so that ClearOldErrorLog can read it without a
        // missing-file error. Each entry is written as a blank line pair followed by [dd.MM.yyyy
        // HH:mm:ss] on its own line, which is exactly the shape IsMessageWithinSixMonths looks
        // for.
        if (!File.Exists(FileName))
	        using (File.Create(FileName)) { }

        // Очистка лог файла ошибок от сообщений старше 6 месяцев
        ClearOldErrorLog(FileName);

        //Чтение имеющихся ошибок в файле
        string fileText = ReadFileText(FileName);

        //Добавление новой ошибки
        fileText += "\r\n\r\n[" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "]" + "\r\n" + ex;

        // Перезаписываем файл
        File.WriteAllText(FileName, fileText);
    }

    public static string CreateLogsFileToDirrectory(string filePath)
    {
        string PATH = ProjectInformationHelper.LocalDirectory.ToString() ?? "";
        // An empty target path returns an empty string instead of a message, so the caller gets no
        // status text.
        if (filePath == string.Empty)
			return string.Empty;

        string path = Path.Combine(PATH, "Logs", "Debug", "ErrorLogs", "errorLog.log");

        if (!File.Exists(path))
			return "Не удалось выгрузить лог. Не найден лог-файл";
        // An empty result here means the file is empty or could not be read, because ReadFileText
        // returns an empty string in both cases.
        string logsString = ReadFileText(path);

        if (logsString == string.Empty)
			return "Не удалось выгрузить лог. Не удалось выгрузить лог-файл";

        try
        {
            File.WriteAllText(filePath, logsString);
            Locator.Logger.Debug("Лог ошибок успешно выгружен по пути: {filePath}", filePath);

            // Each outcome is returned as user-facing text instead of an exception; write failures
            // are logged only at debug level.
            return "Лог ошибок успешно выгружен по пути: " + filePath;
        }
        catch (Exception ex)
        {
            Locator.Logger.Debug("Ошибка при выгрузке лога ошибок: {message}", ex.Message);

            return "Не удалось выгрузить лог ошибок";
        }
    }

    private void ClearOldErrorLog(string filePath)
    {
	    // Список для хранения строк, содержащих сообщения, отправленные в течение последних 6 месяцев
	    var filteredLines = new List<string>();

	    // Чтение всех строк из файла лога
	    var lines = File.ReadAllLines(filePath);

	    // Цикл для фильтрации сообщений, отправленных в течение последних 6 месяцев
	    int i = 0;
	    // Пропуск строк без сообщений
	    while (i < lines.Length && !IsMessageWithinSixMonths(lines[i]))
	    {
		    // Lines are dropped until the first header dated within the last six months, and
		    // everything from there on is kept, including the undated lines of that entry and of
		    // later ones. A header counts only if the line is at least 21 characters long, has [
		    // at index 0 and ] at index 20, and the 19 characters between them parse as dd.MM.yyyy
		    // HH:mm:ss. If no header is recent enough, the whole file is cleared.
		    i++;
	    }
	    // Добавление оставшихся строк в отфильтрованный список
	    while (i < lines.Length)
	    {
		    filteredLines.Add(lines[i]);
		    i++;
	    }

	    // Запись отфильтрованных строк обратно в файл лога
	    File.WriteAllLines(filePath, filteredLines);
	}

	// Метод для проверки, была ли отправлена строка в течение последних 6 месяцев
	private static bool IsMessageWithinSixMonths(string line)
	{
		// Получаем текущую дату
		DateTime now = DateTime.Now;

		// Вычисляем дату шесть месяцев назад от текущей даты
		DateTime sixMonthsAgo = now.AddMonths(-6);

		// Проверяем, что строка содержит дату в формате dd.mm.yyyy hh:mm:ss
		if (line.Length >= 21 && line[0] == '[' && line[20] == ']')
		{
			// Попытка извлечения даты из строки
			if (DateTime.TryParseExact(line.Substring(1, 19), "dd.MM.yyyy HH:mm:ss",
				    System.Globalization.CultureInfo.InvariantCulture,
				    System.Globalization.DateTimeStyles.None, out DateTime messageDateTime))
			{
				// Проверяем, что дата находится в пределах последних 6 месяцев
				return messageDateTime >= sixMonthsAgo;
			}
		}

		// Если не удалось извлечь дату или дата не соответствует условию, возвращаем false
		return false;
	}

	/// <summary>
	/// Returns the whole file text, or an empty string when the file is missing or reading throws,
	/// so callers cannot tell these cases apart from an empty file.
	/// </summary>
	private static string ReadFileText(string filePath)
	{
        try
        {
            if (File.Exists(filePath))
            {
                string logsString = File.ReadAllText(filePath);

                return logsString;
            }
            else
            {
                return string.Empty;
            }
        }
        catch (Exception ex)
        {
            Locator.Logger.Debug("Ошибка при чтении файла: {message}", ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Конструктор AlertWindow для отправки ошибки
    /// </summary>
    private void SendReportConstruction(string exc)
    {
        // Exceptions from SendReport are caught here, so a failed send shows a message instead of
        // escaping from the unhandled-exception handler.
        try
        {
            SendReport(exc);
            MessageBox.Show("Отчёт отправлен", "MViewer", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось отправить отчёт об ошибке. Исключение: {ex}");
            MessageBox.Show("Не удалось отправить отчёт", "MViewer", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Отправка ошибки на e-mail
    /// </summary>
    /// <param name="error">сообщение с ошибкой</param>
    private static void SendReport(string error)
    {
	    string city = "";
	    string regionName = "";
	    string country = "";
	    
	    // Starts as the Windows account name and is replaced by a fuller block only when the
	    // location lookup succeeds.
	    string из_кого = WindowsIdentity.GetCurrent().Name;
	 
	    // Определение региона
	    try
	    {
		    // The location lookup is a synchronous HTTP request to an IP geolocation service. Any
		    // failure, including no network, is only logged and leaves the three fields empty.
		    XElement? xml = XDocument.Parse(new WebClient().DownloadString("http://ip-api.com/xml")).Element("query");

		    XElement? countryElement = xml?.Element("country");
		    if (countryElement != null)
			    country = countryElement.Value;

		    XElement? regionNameElement = xml?.Element("regionName");
		    if (regionNameElement != null)
			    regionName = regionNameElement.Value;

		    XElement? cityElement = xml?.Element("city");
		    if (cityElement != null)
			    city = cityElement.Value;
	    }
	    catch (Exception ex)
	    {
		    Logger.Error($"Не удалось определить регион. Исключение: {ex}");
	    }

	    // Location is included only when both city and country are known; the region may still be
	    // empty.
	    if (!string.IsNullOrWhiteSpace(city) && !string.IsNullOrWhiteSpace(country))
	    {
		    из_кого = $"Country: {country}" +
		              $"\nRegion Name: {regionName}" +
		              $"\nCity: {city}" +
		              $"\n\nUser: {из_кого}" +
		              $"\nUser's time: {DateTime.Now}";
	    }

	    // Конструктор отправки сообщения
	    MailAddress loginFrom = new MailAddress("error.reports@mailer.example", "Служба поддержки");
	    MailAddress loginTo = new MailAddress("error.reports@mailer.example");
	    // The subject carries the city and the account name; if the lookup failed, the city part
	    // is empty.
	    MailMessage mail = new MailMessage(loginFrom, loginTo)
	    {
		    Subject = $"MViewer {ProjectInformationHelper.CurrentProjectVersionFull()} app error ({city}\\{WindowsIdentity.GetCurrent().Name})",
		    Body = $"{из_кого}" +
		           $"\n\n\t\t\t\t# START OF ERROR TEXT #\n" +
		           $"\n{error}" +
		           $"\n\n\t\t\t\t# END OF ERROR TEXT #"
	    };

	    string PATH = ProjectInformationHelper.LocalDirectory.ToString() ?? "";
	    // Attaching the debug log is optional; a missing or unreadable file leaves the mail
	    // without an attachment.
	    string logsFilePath = Path.Combine(PATH,"Logs", "Debug", "debug.log");

	    try
	    {
		    if (File.Exists(logsFilePath))
			    mail.Attachments.Add(new Attachment(logsFilePath));
	    }
		catch (Exception ex)
		{
			Logger.Error($"Не удалось прикрепить файл логов к отчету об ошибке \nИсключение: {ex.Message}");
		}

		// Отправка сообщения на почту
		using SmtpClient smtp = new SmtpClient("mail.mailer.example", 587)
		{
			Credentials = new NetworkCredential(loginFrom.Address, "<SMTP_PASSWORD>"), EnableSsl = true
		};
		// Send is synchronous and throws on failure, and the exception goes to the caller, such as
		// SendReportConstruction.
		smtp.Send(mail);
	}

	/// <summary>
	/// Метод реагирования на спящий режим
	/// </summary>
	private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e == null)
            return;

        switch (e.Mode)
        {
            case PowerModes.Resume:
                Logger.Info("ВЫХОД ИЗ СПЯЩЕГО РЕЖИМА");
                break;

            case PowerModes.Suspend:
                // On suspend, the running project is stopped before the machine sleeps. On resume
                // nothing is restarted; the event is only logged.
                Данные.Главное_окно?.Остановить_работу_проекта();
                Logger.Info("ПЕРЕХОД В СПЯЩИЙ РЕЖИМ");
                break;
        }
    }

    protected override void OnExit(ExitEventArgs? e)
    {
        try
        {
	        // Each cleanup stage has its own try block, so a failure in one does not skip the
	        // later ones. Logging is shut down last so that errors from earlier stages can still
	        // be recorded.
	        Данные.Главное_окно?.Остановить_работу_проекта();

            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }
        catch (Exception Ex)
        {
            Logger.Error($"Не удалось удалить событие OnPowerModeChanged. Ошибка: {Ex}");
        }

        try
        {
            ReleaseDeviceConnectionsOnExit();
            ReleaseBootloaderConnectionsOnExit();
            // Device and bootloader connections are released before the transport manager is
            // cleaned up.
            TransportManager.Instance.Cleanup();
        }
        catch (Exception Ex)
        {
            Logger.Error($"Не удалось освободить COM/USB-подключения при завершении приложения. Ошибка: {Ex}");
        }

        try
        {
            Logger.OnProcessExit();
        }
        catch (Exception Ex)
        {
            Logger.Error($"Не удалось завершить работу логирования при выходе из приложения. Ошибка: {Ex}");
        }
    }

    private static void ReleaseDeviceConnectionsOnExit()
    {
        // A null device list is replaced with an empty collection, so the loop then does nothing.
        foreach (var Device in Данные.Устройства ?? new ObservableCollection<Классы.Устройство.Устройство>())
        {
            try
            {
                var Connection = Device?.Connection;
                if ( Connection == null)
                    continue;
                // Connections that passed a connection check are disconnected; the others are only
                // disposed. Each device has its own try, so one failing device does not stop the
                // rest.
                if (Connection.HasCheckedConnect)
                {
                    Connection.Disconnect();
                    continue;
                }
                Connection.Dispose();
            }
            catch (Exception Ex)
            {
                Logger.Error($"Не удалось освободить COM/USB-подключение при завершении приложения для устройства '{Device?.Название ?? "неизвестное устройство"}'. Ошибка: {Ex}");
            }
        }
    }

    private static void ReleaseBootloaderConnectionsOnExit()
    {
        try
        {
            // GetService returns null when DevicesManager is not registered, and the is pattern
            // then skips the reset.
            if (Locator.ServiceProvider.GetService(typeof(DevicesManager)) is DevicesManager DevicesManager)
                DevicesManager.StopAndReset();
        }
        catch (Exception Ex)
        {
            Logger.Error($"Не удалось освободить bootloader COM/USB-подключения при завершении приложения. Ошибка: {Ex}");
        }
    }
}
