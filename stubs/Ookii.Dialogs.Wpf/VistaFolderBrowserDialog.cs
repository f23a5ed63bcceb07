// Stand-in for the Ookii.Dialogs.Wpf package, which is not served by any registry here: the folder
// dialog MViewer opens, handed on to the Windows Forms FolderBrowserDialog.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>The text shown to the user above the folder tree.</summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>Asks for the description as the title; the Windows Forms dialog of .NET Framework
        /// has a fixed title, so the description shows in its body either way.</summary>
        public bool UseDescriptionForTitle { get; set; }

        /// <summary>The folder shown first, and after an OK the folder chosen.</summary>
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>Shows the dialog; true when the user chose a folder.</summary>
        public bool? ShowDialog()
        {
            using var dialog = new FolderBrowserDialog
            {
                Description = Description,
                SelectedPath = SelectedPath,
                ShowNewFolderButton = true
            };
            if (dialog.ShowDialog() != DialogResult.OK) return false;
            SelectedPath = dialog.SelectedPath;
            return true;
        }
    }
}
