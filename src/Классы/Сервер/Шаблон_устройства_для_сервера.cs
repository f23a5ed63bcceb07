/*
 * Serializable device number, device name and parameter tree, grouped for the server.
 */
using System;
using MViewer.Классы.Дерево;

namespace MViewer.Классы.Сервер
{
    [Serializable]
    public class Шаблон_устройства_для_сервера
    {
        public int Номер_устройства;
        public string Название_устройства;
        public Нод_коллекция Дерево_параметров;
    }
}
