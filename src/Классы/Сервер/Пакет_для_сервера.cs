/*
 * Serializable package of an Id plus a list of named numeric parameters.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Классы.Сервер
{
    [Serializable]
    public class Пакет_для_сервера
    {
        public String Id
        {
            get;
            set;
        }
        public List<Параметр_для_сервера> Параметры
        {
            get;
            set;
        }
    }
}
