using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Security.Cryptography;
using System.Data;
using System.Windows.Controls;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace MViewer.Классы.Пользователи
{
    /// <summary>
    /// Класс учётной записи пользователя (хранится в .db)
    /// </summary>
    [Serializable()]
    public class Аккаунт
    {
        /// <summary>
        /// ID записи (ключ для SQLite запросов)
        /// </summary>
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string Имя { get; set; }
        /// <summary>
        /// Пароль
        /// </summary>
        public string Пароль { get; set; }

        /// <summary>
        /// Фамилия пользователя
        /// </summary>
        public string Фамилия { get; set; }
        /// <summary>
        /// Отчество пользователя
        /// </summary>
        public string Отчество { get; set; }
        /// <summary>
        /// Должность пользователя
        /// </summary>
        public string Должность { get; set; }
        /// <summary>
        /// Дата создания аккаунта
        /// </summary>
        public string Дата_создания { get; set; }
        /// <summary>
        /// ФИО создателя аккаунта
        /// </summary>
        public string ФИО_создателя { get; set; }
        /// <summary>
        /// Название доступных вкладок приложения
        /// </summary>
        [NotMapped]
        public string Названия_вкладок { get; set; }
        private int _админ;
        /// <summary>
        /// Администратор (0 - нет, 1 - да)
        /// </summary>
        public int Админ
        {
            get => _админ;
            set
            {
                _админ = value;
                Обновить_статус_админа();
            }
        }
        private string _вкладки;
        /// <summary>
        /// ID доступных вкладок приложения
        /// </summary>
        public string Вкладки
        {
            get => _вкладки;
            set
            {
                _вкладки = value;
                Личный_кабинет_ViewModel.Восстановить_названия_вкладок(this);
            }
        }
        private bool _администратор;
        /// <summary>
        /// Администратор?
        /// </summary>
        [NotMapped]
        public bool Администратор
        {
            get => _администратор;
            set
            {
                _администратор = value;
                _админ = _администратор ? 1 : 0;
            }
        }
        private string _строка_пароля;
        /// <summary>
        /// Пароль (для отображения в интерфейсе пользователя, нет связки с БД)
        /// </summary>
        [NotMapped]
        public string Строка_пароля
        {
            get => _строка_пароля;
            set
            {
                _строка_пароля = value;
                Пароль = Зашифрованный_пароль(_строка_пароля);
            }
        }
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Аккаунт() { }
        /// <summary>
        /// Базовый конструктор
        /// </summary>
        public Аккаунт(string фамилия, string имя, string отчество, string должность,
                      List<int> вкладки)
        {
            Заполнить_ФИО_должность_и_вкладки(фамилия, имя, отчество, должность,
                                                        вкладки);
            Администратор = false;
        }
        /// <summary>
        /// Конструктор нового аккаунта (создаётся администратором, панель "Управление доступом")
        /// </summary>
        public Аккаунт(string фамилия, string имя,
                       string отчество, string должность, bool администратор,
                       List<int> вкладки, Аккаунт создатель, string пароль)
        {
            Заполнить_ФИО_должность_и_вкладки(фамилия, имя, отчество, должность,
                                              вкладки);
            Дата_создания = DateTime.Now.ToString("dd.MM.yyyy");
            Пароль = пароль;
            if (создатель != null)
            {
                ФИО_создателя = создатель.Фамилия + " " + создатель.Имя + " " + создатель.Отчество;
            }
            Администратор = администратор;
        }
        /// <summary>
        /// Заполнение свойств фамилии, имени, отчества, должности и строки с названиями вкладок
        /// </summary>
        private void Заполнить_ФИО_должность_и_вкладки(string фамилия, string имя,
                                          string отчество, string должность,
                                          List<int> вкладки)
        {
            Фамилия = фамилия;
            Имя = имя;
            Отчество = отчество;
            Должность = должность;
            if (вкладки != null && вкладки.Count > 0)
            {
                Вкладки = string.Join(",", вкладки);
            }
        }
        /// <summary>
        /// Обновление статуса администратора из свойства "Админ"
        /// </summary>
        public void Обновить_статус_админа()
        {
            if (_админ == 1)
            {
                Администратор = true;
            }
        }
        /// <summary>
        /// Метод для кодирования пароля
        /// </summary>
        private string Зашифрованный_пароль(string пароль)
        {
            if (string.IsNullOrWhiteSpace(пароль))
            {
                return "";
            }

            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.Mode = CipherMode.CBC;
            RijndaelCipher.Padding = PaddingMode.PKCS7;
            RijndaelCipher.Key = Encoding.UTF8.GetBytes(("KEY_PLACEHOLDER").PadLeft(16));
            RijndaelCipher.IV = new byte[16];
            ICryptoTransform cTransform = RijndaelCipher.CreateEncryptor();
            byte[] теск = Encoding.UTF8.GetBytes(пароль);
            byte[] result = cTransform.TransformFinalBlock(теск, 0, теск.Length);
            return Convert.ToBase64String(result, 0, result.Length);
        }
        /// <summary>
        /// Копирование аккаунта для дальнейшей записи в БД
        /// </summary>
        public Аккаунт Copy(Аккаунт создатель,
                            List<int> вкладки)
        {
            return new Аккаунт(Фамилия, Имя, Отчество,
                               Должность, Администратор, вкладки, создатель, Пароль);
        }
    }
}
