/*
 * Wraps the application settings and the dialogs that the constructor window needs. It makes sure
 * both stored path collections exist, and it reduces the stored Keil project folders to distinct
 * folders that still exist. It also lets the user pick a Keil project folder or a MexBIOS .xls
 * table, and writes the Keil path list back to settings. The view model calls
 * EnsureConstructorSettings first, so the later methods normally find KeilProjectPath and
 * MexBiosProjectPath already created. SaveKeilPaths still does nothing, and CreateMexBiosDialog
 * skips the starting folder, when a collection is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using MViewer.Классы.Конструктор;
using Ookii.Dialogs.Wpf;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;


namespace MViewer.Constructor.Services
{
    internal sealed class ConstructorService
    {
        /// <summary>
        /// Replaces null path collections with empty ones so SaveKeilPaths and CreateMexBiosDialog
        /// have a collection to use; Save is called even when nothing was replaced.
        /// </summary>
        public void EnsureConstructorSettings()
        {
            var settings = global::MViewer.Properties.Settings.Default;
            if (settings == null)
            {
                return;
            }

            if (settings.KeilProjectPath == null)
            {
                settings.KeilProjectPath = new StringCollection();
            }

            if (settings.MexBiosProjectPath == null)
            {
                settings.MexBiosProjectPath = new StringCollection();
            }

            settings.Save();
        }

        public IReadOnlyList<string> GetStoredKeilPaths(StringCollection storedPaths)
        {
            if (storedPaths == null || storedPaths.Count == 0)
            {
                return Array.Empty<string>();
            }

            // Blank entries and folders no longer on disk are dropped, and duplicates keep their
            // first position, so stored {A, A, "", deleted B} gives {A}.
            return storedPaths.Cast<string>()
                .Where(path => !string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
                .Distinct()
                .ToList();
        }

        public string BrowseKeilProject()
        {
            var dialog = new VistaFolderBrowserDialog
            {
                Description = "Выберите папку с проектом Кейл",
                UseDescriptionForTitle = true
            };

            // ShowDialog returns a nullable bool; cancel gives false or null, and both end the
            // browse with null.
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return null;
            }

            var folder = new DirectoryInfo(dialog.SelectedPath);
            // The folder is accepted only if menu_config.c or core_MenuParams.h occurs anywhere
            // beneath it, searching every subfolder; otherwise the user sees a message and null is
            // returned.
            bool hasMenuConfig = folder.GetFiles("menu_config.c", SearchOption.AllDirectories).Any()
                || folder.GetFiles("core_MenuParams.h", SearchOption.AllDirectories).Any();

            if (!hasMenuConfig)
            {
                MessageBox.Show("Файл с описанием меню не найден в указанной директории.");
                return null;
            }

            return folder.FullName;
        }

        public string BrowseMexBiosFile()
        {
            using (OpenFileDialog dialog = CreateMexBiosDialog())
            {
                // The file name is read before the using block disposes the dialog; any result
                // other than OK gives null.
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK
                    ? dialog.FileName
                    : null;
            }
        }

        public void SaveKeilPaths(IEnumerable<string> paths)
        {
            // With no settings or no stored collection, nothing is written.
            var storedPaths = global::MViewer.Properties.Settings.Default?.KeilProjectPath;
            if (storedPaths == null)
            {
                return;
            }

            // The stored list is rebuilt in the given order, so the first path passed in becomes
            // the first stored entry; blanks are skipped here but duplicates are not.
            storedPaths.Clear();
            foreach (string path in paths.Where(path => !string.IsNullOrWhiteSpace(path)))
            {
                storedPaths.Add(path);
            }

            global::MViewer.Properties.Settings.Default.Save();
        }

        private static OpenFileDialog CreateMexBiosDialog()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Открыть таблицу",
                Filter = "|*.xls",
                AddExtension = true
            };

            var storedPaths = global::MViewer.Properties.Settings.Default?.MexBiosProjectPath;
            if (storedPaths != null && storedPaths.Count > 0)
            {
                // The first stored MexBIOS path becomes the folder the dialog opens in.
                dialog.InitialDirectory = storedPaths[0];
            }

            return dialog;
        }
    }
}
