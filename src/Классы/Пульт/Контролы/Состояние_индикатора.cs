/*
 * Describes one state of an indicator: whether it is active, its text and color, plus an optional
 * MP3 sound that can loop. Включить_проигрыватель first stops any earlier playback. It then reads
 * Байты_звука through a memory stream and an MP3 reader, wraps the reader for looping when Повтор
 * is set, and plays it through WaveOut. The player and its streams stay in fields until
 * Остановить_проигрыватель stops and disposes them.
 */
using MViewer.LogService;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Media;



namespace MViewer.Классы.Пульт.Контролы
{
    [Serializable]
    public class Состояние_индикатора:INotifyPropertyChanged
    {
        private bool активно;
        public bool Активно
        {
            get
            {
                return активно;
            }
            set
            {
                активно = value;
                NotifyPropertyChanged("Активно");
            }
        }
        private string текст;
        public string Текст
        {
            get
            {
                return текст;
            }
            set
            {
                текст = value;
                NotifyPropertyChanged("Текст");
            }
        }
        private Color цвет;
        public Color Цвет
        {
            get
            {
                return цвет;
            }
            set
            {
                цвет = value;
                NotifyPropertyChanged("Цвет");
            }
        }

        /// <summary>
        /// Copies the settings and shares, rather than duplicates, the sound bytes, player and
        /// streams. Stopping playback through either instance therefore disposes objects that both
        /// refer to.
        /// </summary>
        public Состояние_индикатора Копия()
        {
            return new Состояние_индикатора()
            {
                Активно = Активно,
                Текст = Текст,
                Цвет = Цвет,
                Проигрыватель = Проигрыватель,
                Поток_проигрывателя = Поток_проигрывателя,
                Поток_файла = Поток_файла,
                Байты_звука = Байты_звука,
                Повтор = Повтор
            };
        }

        /// <summary>
        /// Raw MP3 data from which a new reader and player are built on every start.
        /// </summary>
        public byte[] Байты_звука;
        [XmlIgnore]        public WaveOut Проигрыватель;
        [XmlIgnore]        private WaveStream Поток_проигрывателя;
        [XmlIgnore]        private MemoryStream Поток_файла;

        private bool повтор;

        public bool Повтор
        {
            get
            {
                return повтор;
            }
            set
            {
                // Changing looping stops current playback. The new value takes effect at the next
                // Включить_проигрыватель.
                повтор = value;
                Остановить_проигрыватель();
                NotifyPropertyChanged("Повтор");
            }
        }

        /// <summary>
        /// Stops playback, turns looping off and disposes the reader, memory stream and player.
        /// Errors are logged, not thrown. The fields keep the disposed objects until the next start
        /// replaces them.
        /// </summary>
        public void Остановить_проигрыватель()
        {
            try
            {
                Проигрыватель?.Stop();
                if (Поток_проигрывателя is LoopStream stream)
                    stream.EnableLooping = false;
                Поток_проигрывателя?.Dispose();
                Поток_файла?.Dispose();
                Проигрыватель?.Dispose();
            }
            catch (Exception e)
            {
                MViewer.LogService.Logger.Error(String.Format("Не удалось остановить проигрыватель. Ошибка: {0}", e));
            }
        }

        public void Включить_проигрыватель()
        {
            try
            {
                Остановить_проигрыватель();
                // With no sound data, playback stays stopped. Data that is not valid MP3 makes
                // Mp3FileReader throw, and the error is logged.
                if(Байты_звука == null || Байты_звука.Length == 0)return;
                Поток_файла = new MemoryStream (Байты_звука);
                Поток_проигрывателя = new Mp3FileReader(Поток_файла);
                Проигрыватель = new WaveOut();
                if (Повтор)
                {
                    // Wrapping happens before Init, so the player reads through the wrapper. The
                    // field then holds the wrapper instead of the reader.
                    Поток_проигрывателя = new LoopStream(Поток_проигрывателя);
                }
                Проигрыватель.Init(Поток_проигрывателя);
                Проигрыватель.Play();
            }
            catch (Exception e)
            {
                MViewer.LogService.Logger.Error(String.Format("Не удалось включить проигрыватель. Ошибка: {0}", e));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
