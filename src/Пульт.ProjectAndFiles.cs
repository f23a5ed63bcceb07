/*
 * Exports the dashboard after a chain of checks. The export click needs an administrator account,
 * at least one device and one control, and a file name from the save dialog. The MSBuild tools and
 * the .NET Framework 4.7.2 reference assemblies are then located on any drive, and
 * SaveControlPanel is called with MSBuild's Bin folder. If either tool is missing, the user is
 * asked whether to open its download page in the default browser. Errors during the check or the
 * save are logged and shown in a message box rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using MViewer.Классы.Приложение;
using MViewer.LogService;
using MessageBox = System.Windows.MessageBox;

namespace MViewer
{
    public partial class Пульт
    {

        
        /// <summary>
        /// Скачивание MSBuild с сайта Microsoft
        /// </summary>
        private void Загрузка_MSBuild()
        {
            try
            {
                // Starting a process with a web address opens it in the default browser; the
                // install hint is shown only if that start did not throw.
                Logger.Info($"Попытка скачать MSBuild");
                Process.Start("https://visualstudio.microsoft.com/ru/thank-you-downloading-visual-studio/?sku=BuildTools&rel=16");
                MessageBox.Show(this, "При появлении окна Visual Studio Installer нажмите \"Установить\" в правом нижнем углу.", "Пульт", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Logger.Error($"Ошибка загрузки MSBuild https://visualstudio.microsoft.com/ru/thank-you-downloading-visual-studio/?sku=BuildTools&rel=16. Ошибка: {ex}");
                MessageBox.Show(this, "Произошла ошибка", "Пульт", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void Загрузка_Framework()
        {
            try
            {
                // Unlike the MSBuild download, no follow-up hint is shown; a failure shows the
                // exception message to the user.
                Logger.Info($"Попытка скачать пакет разработчика .Net Framework 4.7.2");
                Process.Start("https://dotnet.microsoft.com/download/dotnet-framework/thank-you/net472-developer-pack-offline-installer");
            }
            catch (Exception ex)
            {
                Logger.Warn($"Ошибка загрузки .Net Framework https://visualstudio.microsoft.com/ru/thank-you-downloading-visual-studio/?sku=BuildTools&rel=16. Ошибка {ex}");
                MessageBox.Show(this, $"Произошла ошибка: {ex.Message}", "Пульт", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void Отсутствует_Framework()
        {
            Logger.Warn($"Отсутствует пакет разработчика .Net Framework 4.7.2");
            // The download page opens only if the user answers Yes.
            if (MessageBox.Show(this, $"На Вашем компьютере отсутствует пакет разработчика .NET Framework 4.7.2, необходимый для компиляции пульта.\n\nСкачать пакет установки с сайта Microsoft?", "Пульт", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                Загрузка_Framework();
            }
        }


        private void Отсутствует_MSBuild()
        {
            Logger.Warn($"Отсутствует MSBuild");
            if (MessageBox.Show(this, $"На Вашем компьютере отсутствует MSBuild, необходимый для компиляции пульта.\n\nСкачать пакет установки с сайта Microsoft?", "Пульт", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                Загрузка_MSBuild();
            }
        }


        /// <summary>
        /// Проверка установлены ли .Net Framework и MSBuild
        /// </summary>
        private void Проверка_наличия_MSBuild(string fileName)
        {
            try
            {
                // Both paths start from the Program Files (x86) folder of the system drive, e.g.
                // one beginning with "C:\".
                string path_MSBuild = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) 
                                      + @"\Microsoft Visual Studio\2019\BuildTools\MSBuild\Current\Bin\MSBuild.exe";
                string path_Framework = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                                        + @"\Reference Assemblies\Microsoft\Framework\.NETFramework\v4.7.2";

                // Ищем на других дисках
                foreach (var d in DriveInfo.GetDrives())
                {
                    string diskName = d.Name;
                    // The leading drive characters are replaced by each drive's name, e.g. "C:\"
                    // becomes "D:\". Each drive where the file exists overwrites the path, so the
                    // last such drive in GetDrives order wins, and if none has it the system-drive
                    // path stays.
                    string programFilesX86OtherDisk = path_MSBuild.Remove(0, diskName.Length).Insert(0, diskName);
                    if (File.Exists(programFilesX86OtherDisk))
                    {
                        path_MSBuild = programFilesX86OtherDisk;
                    }

                    string programFilesX86OtherDiskFramework =
                        path_Framework.Remove(0, diskName.Length).Insert(0, diskName);
                    if (Directory.Exists(programFilesX86OtherDiskFramework))
                    {
                        path_Framework = programFilesX86OtherDiskFramework;
                    }
                }

                // The Framework is checked first, so when both tools are missing only the
                // Framework prompt appears.
                if (Directory.Exists(path_Framework))
                {
                    if (File.Exists(path_MSBuild))
                    {
                        // Определяем папку Bin, необходимую для полной компиляции (в ней есть Csc.exe)
                        string b = @"Bin";
                        // Cuts the path after the last "Bin", e.g.
                        // "D:\…\MSBuild\Current\Bin\MSBuild.exe" becomes
                        // "D:\…\MSBuild\Current\Bin".
                        string bin = path_MSBuild.Remove(path_MSBuild.LastIndexOf(b) + b.Length); // Срезать строку до конца слова
                        SaveControlPanel(fileName, bin);
                    }
                    else
                    {
                        Отсутствует_MSBuild();
                    }
                }
                else
                {
                    Отсутствует_Framework();
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by SaveControlPanel also end up here.
                Logger.Warn("Ошибка экспорта пульта: " + ex);
                MessageBox.Show("Не удалось сохранить пульт", "Пульт", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Диалог_Сохранить_пульт()
        {
            using SaveFileDialog s = Новый_диалог_сохранения_пульта();
            // Cancel or closing the dialog returns quietly; the using declaration disposes the
            // dialog when the method ends.
            if (s?.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Logger.Info("Попытка экспорта пульта");

            if (string.IsNullOrWhiteSpace(s.FileName))
            {
                Logger.Warn("Имя файла пульта не задано");
                MessageBox.Show(this, "Имя файла не задано", "Пульт", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Проверка_наличия_MSBuild(s.FileName);

        }

        private bool CheckAdminRights()
        {
            // Returns false for a non-administrator whatever the answer; answering Yes also shuts
            // down the application.
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                if (MessageBox.Show("Для сохранения пульта вы должны запустить приложение от имени администратора. Завершить работу?", "Пульт", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                {
                    System.Windows.Application.Current.Shutdown();
                }
                return false;
            }
            return true;
        }

        public void Кнопка_экспорт_пульта_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckAdminRights())
                return;

            // Devices are checked before controls, so when both are missing the message asks for
            // devices.
            if (Данные.Устройства == null || Данные.Устройства.Count == 0 
                                          || Данные.Контролы_пульта == null || Данные.Контролы_пульта.Count == 0)
            {
                var message = Данные.Устройства == null || Данные.Устройства.Count == 0 ? "Добавьте устройства в проект" : "Добавьте элементы на пульт";
                MessageBox.Show(this, message, "Пульт", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Диалог_Сохранить_пульт();

        }
    }
}
