using MViewer.Bootloader.Model.Settings;
using MViewer.Connection.Models;
using System.Collections.Generic;

namespace MViewer.Bootloader.Model
{
    /// <summary>
    /// A wrapper for directly-editable lists of devices and program memory sections targeted for bootloaders.
    /// </summary>
    public class ProjectModel : IModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectModel"/> class.
        /// </summary>
        /// <param name="name">The name of the project.</param>
        public ProjectModel(string name)
        {
            Name = name;
            Devices = new List<DeviceModel>();
            // Commands look up these entries by their exact Russian names, so renaming any entry
            // breaks that lookup. Every address starts at zero until it is configured.
            BootAddresses =
            [
                new BootAddressModel("Статус"),
                new BootAddressModel("Ключ"),
                new BootAddressModel("Сдвиг"),
                new BootAddressModel("Максимальный размер файла"),
                new BootAddressModel("Размер файла"),
                new BootAddressModel("Размер посылки"),
                new BootAddressModel("Команды"),
                new BootAddressModel("Версия загрузчика"),
                new BootAddressModel("Буфер на запись"),
                new BootAddressModel("Буфер на чтение"),
                new BootAddressModel("Проверка загрузчика"),
                new BootAddressModel("Переход в режим загрузчика")
            ];
        }

        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets a direcltly-editable list of devices targeted by bootloaders.
        /// </summary>
        public List<DeviceModel> Devices { get; set; }

        /// <summary>
        /// Gets a direcltly-editable list of program memory sections targeted by bootloaders.
        /// </summary>
        public List<BootAddressModel> BootAddresses { get; set; }

    }
}
