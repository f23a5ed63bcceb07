using MViewer.Классы.Приложение;
using MViewer.Классы.Пользователи;

namespace MViewer
{
    /// <summary>
    /// Учётные записи пульта: доступ пользователя задан номерами вкладок пульта (Аккаунт.Вкладки,
    /// «1,3»); их названия берутся из списка вкладок пульта (Класс_файла.Лист_вкладок).
    /// </summary>
    public class Личный_кабинет_ViewModel
    {
        public static void Восстановить_названия_вкладок(Аккаунт аккаунт)
        {
            if (аккаунт == null) return;
            List<string> вкладки = Данные.Данные_для_пульта?.Лист_вкладок ?? new List<string>();
            аккаунт.Названия_вкладок = string.Join(", ",
                (аккаунт.Вкладки ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(номер => int.TryParse(номер.Trim(), out int i) && i >= 0 && i < вкладки.Count ? вкладки[i] : null)
                    .Where(название => название != null));
        }
    }
}
