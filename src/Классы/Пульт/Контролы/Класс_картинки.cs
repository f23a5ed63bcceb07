/*
 * Holds one frame of an animated image: encoded bytes with their format, a display name, a
 * one-based Индекс and the key time at which the frame appears. Индекс, Название and Время raise
 * PropertyChanged. Байты and Формат are plain fields without notification.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace MViewer.Классы.Пульт.Контролы
{
    public class Класс_картинки : INotifyPropertyChanged
    {
        private int индекс;
        public int Индекс
        {
            get
            {
                return индекс;
            }
            set
            {
                индекс = value;
                NotifyPropertyChanged("Индекс");
            }
        }
        private string название;
        public string Название
        {
            get
            {
                return название;
            }
            set
            {
                название = value;
                NotifyPropertyChanged("Название");
            }
        }
        /// <summary>
        /// Serves as the one-way binding source of a key frame's KeyTime, so assigning it moves
        /// that frame. The owning animation rewrites it to reverse playback.
        /// </summary>
        private KeyTime время;
        public KeyTime Время
        {
            get
            {
                return время;
            }
            set
            {
                время = value;
                NotifyPropertyChanged("Время");
            }
        }
        public byte[] Байты;
        public string Формат;

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
