/*
 * Serial port name, parity, baud rate and stop bits, using System.IO.Ports enums.
 */
using System;
using System.IO.Ports;

namespace MViewer.Классы.Сохраняемые_данные
{
    [Serializable]
    public class Класс_настроек_порта
    {
        public string Имя;
        public Parity Чётность;
        public int Скорость;
        public StopBits Стоповые_биты;
    }
}
