/*
 * Asks a device for its information while Данные.Запрос_информации_об_устройстве is raised: it
 * gets an ID array from the device connection, continues with Первая_версия_11_команды only when
 * the first byte is 1, and logs a warning for any other byte or for no answer. The flag is cleared
 * in finally, so it drops after errors too.
 */
using MViewer.Классы.Приложение;
using MViewer.LogService;
using System;

namespace MViewer
{

    public partial class MainWindow
    {
        /// <summary>
        /// Метод для запроса информации об устройстве.
        /// Проверяет наличие подключения, получает ID устройства и отправляет команду для получения данных.
        /// </summary>
        public void Запрос_информации_устройства(MViewer.Классы.Устройство.Устройство текущее_устройство)
        {
            // Errors are logged, not rethrown; the finally block also runs after the early return
            // for a null device and clears the flag.
            try
            {
                if (текущее_устройство is null)
                    return;

                Данные.Запрос_информации_об_устройстве = true;

                byte[] массив_ID = Массив_ID(текущее_устройство?.Connection);

                if (массив_ID != null)
                {
                    Logger.Debug($"Запрос информации устройства");
                    if(массив_ID.Length > 0)
                    {
                        if (массив_ID[0] == 1) Первая_версия_11_команды(массив_ID, текущее_устройство);
                        else
                        {
                            Logger.Warn($"Журнал отсутствует");
                        }
                    }
                    else Logger.Warn($"Нет ответа на запрос");
                }
                else Logger.Warn($"Нет ответа на запрос");

                return;

            }
            catch (Exception ex)
            {
                Logger.Error($"Ошибка запроса информации: {ex}");
            }
            finally
            {
                Данные.Запрос_информации_об_устройстве = false;
            }
        }
    }
}
