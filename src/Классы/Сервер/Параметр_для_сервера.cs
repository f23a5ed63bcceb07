/*
 * Serializable name and numeric value pair, the item type of Пакет_для_сервера.Параметры.
 */
using System;

namespace MViewer.Классы.Сервер
{
    [Serializable]
    public class Параметр_для_сервера
    {
        public string Название
        {
            get;
            set;
        }
        public double Значение
        {
            get;
            set;
        }
    }
}
