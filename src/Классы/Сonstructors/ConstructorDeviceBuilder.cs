/*
 * Creates a new device from the name and version held in Данные.Конструктор and stores it there as
 * Новое_устройство. It returns null when no constructor state exists, and logs an error and
 * returns null when the name is blank.
 */
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Сonstructors;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Фильтр;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Устройство.Реле;
using MViewer.Классы.Устройство.Уставка;
using MViewer.Константы;
using MViewer.LogService;


namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Объявление устройства
    /// </summary>
    static class ConstructorDeviceBuilder
    {
        /// <summary>
        /// Получение устройства
        /// </summary>
        public static MViewer.Классы.Устройство.Устройство InitializeNewDevice()
        {
            if (Данные.Конструктор == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(Данные.Конструктор.Название))
            {
                Logger.Error("Не удалось добавить устройство. Не задано название.");
                return null;
            }

            MViewer.Классы.Устройство.Устройство device = new MViewer.Классы.Устройство.Устройство(Данные.Конструктор.Название);

            if (!string.IsNullOrEmpty(Данные.Конструктор.Версия))
            {
                // A non-empty version is appended, so name dev with version 1.2 gives dev_v1.2; an
                // empty version leaves the name unchanged.
                device.Название += "_v" + Данные.Конструктор.Версия;
            }

            // The device starts with an empty branch collection.
            device.Ветви = new Нод_коллекция();
            Данные.Конструктор.Новое_устройство = device;

            return device;
        }
    }
}
