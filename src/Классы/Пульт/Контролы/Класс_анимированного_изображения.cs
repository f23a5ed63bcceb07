/*
 * Builds a looping one-second frame animation for a WPF Image from a list of stored pictures and
 * drives it in one of three modes. Each picture becomes a discrete key frame on Image.Source, and
 * that frame's key time is bound one-way to the picture's Время, so rewriting those times moves
 * the frames. The reverse-direction setter does exactly that. A Storyboard holding the key-frame
 * animation is built and started on the UI dispatcher. In Фикс and Частота modes it plays at a
 * speed ratio; in Позиция mode it is seeked to one picture and paused. Pictures come from files or
 * from stored bytes, and a shared flag suppresses overlapping rebuilds.
 */
using MViewer.LogService;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;



namespace MViewer.Классы.Пульт.Контролы
{
    /// <summary>
    /// The members holding WPF objects are excluded from both binary and XML serialization. A
    /// loaded instance therefore has only the constructor's fresh animation, and no image or
    /// storyboard until they are assigned and Обновить_анимацию runs.
    /// </summary>
    [Serializable]
    public class Класс_анимированного_изображения:INotifyPropertyChanged
    {
        /// <summary>
        /// Key-frame animation of Image.Source with one frame per picture. Its target property is
        /// set in the constructor and in Копия, and its target image is set in Обновить_анимацию.
        /// </summary>
        [NonSerialized()][XmlIgnore]        private ObjectAnimationUsingKeyFrames анимация;
        [XmlIgnore]        public ObjectAnimationUsingKeyFrames Анимация
        {
            get
            {
                return анимация;
            }
            set
            {
                анимация = value;
                NotifyPropertyChanged("Анимация");
            }
        }
        /// <summary>
        /// Image the storyboard animates. Every Begin, Pause, Seek and SetSpeedRatio call passes it
        /// as the containing object, so it must stay the same instance across those calls for the
        /// controllable storyboard to respond.
        /// </summary>
        [NonSerialized()][XmlIgnore]        private Image анимированное_изображение;
        [XmlIgnore]        public Image Анимированное_изображение
        {
            get
            {
                return анимированное_изображение;
            }
            set
            {
                анимированное_изображение = value;
                NotifyPropertyChanged("Анимированное_изображение");
            }
        }
        /// <summary>
        /// Direction flag. Changing it while a picture list exists reverses the pictures' key times
        /// and queues a restart of the storyboard.
        /// </summary>
        private bool обратное_направление;
        public bool Обратное_направление
        {
            get
            {
                return обратное_направление;
            }
            set
            {
                if (обратное_направление != value)
                {
                    обратное_направление = value;
                    if (Байты_картинок != null)
                    {
                        Упорядочить_картинки_в_обратном_порядке();
                        Развернуть_анимацию(value);
                    }
                }

                NotifyPropertyChanged("Обратное_направление");
            }
        }
        /// <summary>
        /// Storyboard built by Новое_тело_анимации. It stays null until the queued work of
        /// Обновить_анимацию has run, and the methods that drive it return early while it is null.
        /// </summary>
        [NonSerialized()][XmlIgnore]        private Storyboard тело_анимации;
        [XmlIgnore]        public Storyboard Тело_анимации
        {
            get
            {
                return тело_анимации;
            }
            set
            {
                тело_анимации = value;
                NotifyPropertyChanged("Тело_анимации");
            }
        }
        /// <summary>
        /// Zero-based index into Байты_картинок of the picture held in Позиция mode, unlike the
        /// one-based Индекс. Out-of-range values are stored but ignored by Обновить_позицию.
        /// </summary>
        [NonSerialized()][XmlIgnore]        private int позиция;
        [XmlIgnore]        public int Позиция
        {
            get
            {
                return позиция;
            }
            set
            {
                if (позиция != value)
                {
                    позиция = value;
                    Обновить_позицию();
                }

                NotifyPropertyChanged("Позиция");
            }
        }
        /// <summary>
        /// Re-entrancy flag set while a dispatcher-queued rebuild or reversal is pending.
        /// Обновить_анимацию, Развернуть_анимацию and Обновить_позицию do nothing while it is set.
        /// </summary>
        [NonSerialized()][XmlIgnore]        private bool Обновление_анимации;
        /// <summary>
        /// Selects how the storyboard runs: Фикс plays at Максимальная_частота, Частота plays at
        /// Текущая_частота, and Позиция holds a single picture.
        /// </summary>
        private Режим_анимированного_изображения режим_анимации;
        public Режим_анимированного_изображения Режим_анимации
        {
            get
            {
                return режим_анимации;
            }
            set
            {
                режим_анимации = value;
                // Every assignment, even of the same mode, restarts the storyboard and reapplies
                // speed or position.
                Обновить_анимацию_от_режима();
                NotifyPropertyChanged("Режим_анимации");
            }
        }
        /// <summary>
        /// Speed ratio used in Фикс mode. Outside that mode a new value is only stored.
        /// </summary>
        private double максимальная_частота;
        public double Максимальная_частота
        {
            get
            {
                return максимальная_частота;
            }
            set
            {
                максимальная_частота = value;
                if (режим_анимации == Режим_анимированного_изображения.Фикс) Обновить_частоту_анимации(максимальная_частота);
                NotifyPropertyChanged("Максимальная_частота");
            }
        }

        /// <summary>
        /// Speed ratio last applied by Обновить_частоту_анимации after clamping. It is used by
        /// Частота mode and by the restart after reversal. Setting it directly only stores and
        /// notifies; the running storyboard keeps its speed until Обновить_частоту_анимации is
        /// called.
        /// </summary>
        private double текущая_частота;
        public double Текущая_частота
        {
            get
            {
                return текущая_частота;
            }
            set
            {
                текущая_частота = value;
                NotifyPropertyChanged("Текущая_частота");
            }
        }
        private double макс_прямое_значение;
        public double Макс_прямое_значение
        {
            get
            {
                return макс_прямое_значение;
            }
            set
            {
                макс_прямое_значение = value;
                NotifyPropertyChanged("Макс_прямое_значение");
            }
        }
        private double макс_обратное_значение;
        public double Макс_обратное_значение
        {
            get
            {
                return макс_обратное_значение;
            }
            set
            {
                макс_обратное_значение = value;
                NotifyPropertyChanged("Макс_обратное_значение");
            }
        }
        private double нейтральное_значение;
        public double Нейтральное_значение
        {
            get
            {
                return нейтральное_значение;
            }
            set
            {
                нейтральное_значение = value;
                NotifyPropertyChanged("Нейтральное_значение");
            }
        }

        /// <summary>
        /// Pictures in frame order. The key frame at position i is bound to the picture at position
        /// i, and Привязка_интервалов relies on both lists having the same length.
        /// </summary>
        private ObservableCollection<Класс_картинки> байты_картинок;

        public ObservableCollection<Класс_картинки> Байты_картинок
        {
            get
            {
                return байты_картинок;
            }
            set
            {
                байты_картинок = value;
                NotifyPropertyChanged("Байты_картинок");
            }
        }

        private Класс_картинки текущий_байт;

        public Класс_картинки Текущий_байт
        {
            get
            {
                return текущий_байт;
            }
            set
            {
                текущий_байт = value;
                NotifyPropertyChanged("Текущий_байт");
            }
        }
        /// <summary>
        /// Flipped rather than set by Извлечь_картинки, Удалить_картинки and Добавить_картинку. Its
        /// value carries no meaning by itself; each such call just changes it and raises a
        /// notification.
        /// </summary>
        private bool коллекция_изменена;
        public bool Коллекция_изменена
        {
            get
            {
                return коллекция_изменена;
            }
            set
            {
                коллекция_изменена = value;
                NotifyPropertyChanged("Коллекция_изменена");
            }
        }
        /// <summary>
        /// Creates an instance with its own animation and a fill-stretched Image. It copies the
        /// settings and shares the same picture collection and current picture by reference. The
        /// new animation has no key frames; Извлечь_картинки builds them from the shared pictures.
        /// Обновить_анимацию then builds and starts the storyboard asynchronously.
        /// </summary>
        public Класс_анимированного_изображения Копия() 
        {
            var Копия_класса = new Класс_анимированного_изображения();
            Копия_класса.Анимация = new ObjectAnimationUsingKeyFrames { Duration = TimeSpan.FromSeconds(1) };
            Копия_класса.Анимированное_изображение = new Image() { Stretch = System.Windows.Media.Stretch.Fill };
            // Assignment order matters here. The direction is set while the copy still holds its
            // own empty list and has no storyboard, so the shared pictures, whose times may
            // already be reversed, are not reversed a second time.
            Копия_класса.Обратное_направление = Обратное_направление;
            Копия_класса.Позиция = Позиция;
            Копия_класса.Режим_анимации = Режим_анимации;
            Копия_класса.Максимальная_частота = Максимальная_частота;
            Копия_класса.Текущая_частота = Текущая_частота;
            Копия_класса.Макс_прямое_значение = Макс_прямое_значение;
            Копия_класса.Макс_обратное_значение = Макс_обратное_значение;
            Копия_класса.Нейтральное_значение = Нейтральное_значение;
            Копия_класса.Байты_картинок = Байты_картинок;
            Копия_класса.Текущий_байт = Текущий_байт;
            Копия_класса.Коллекция_изменена = Коллекция_изменена;
            // The animation created above replaced the one from the constructor, so its target
            // property must be set again.
            Storyboard.SetTargetProperty(Копия_класса.Анимация, new PropertyPath("(Image.Source)"));
            Копия_класса.Обновить_анимацию();
            return Копия_класса;
        }

        /// <summary>
        /// One-way binding that copies a picture property onto a key frame whenever the picture
        /// raises PropertyChanged for that property.
        /// </summary>
        private Binding Привязка_картинки(Класс_картинки картинка, String свойство)
        {
            Binding binding = new Binding
            {
                Source = картинка,
                Path = new PropertyPath(свойство),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            return binding;
        }

        /// <summary>
        /// Sets the picture's one-based Индекс from the zero-based position, so position 0 gets
        /// Индекс 1. It then binds the frame's KeyTime to the picture's Время. With a null picture
        /// or frame nothing happens.
        /// </summary>
        private void Привязка_индекса_и_интервала_картинки(Класс_картинки картинка, int индекс_картинки, ObjectKeyFrame фрейм)
        {
            if(картинка == null || фрейм == null)return;
            картинка.Индекс = индекс_картинки + 1;
            BindingOperations.SetBinding(фрейм, ObjectKeyFrame.KeyTimeProperty, Привязка_картинки(картинка, "Время"));
        }

        /// <summary>
        /// Rebinds every frame to the picture at the same position and renumbers Индекс from 1 to
        /// n. When the frame and picture counts differ, nothing is rebound.
        /// </summary>
        private void Привязка_интервалов()
        {
            if (Анимация?.KeyFrames == null || Байты_картинок == null || Байты_картинок.Count != Анимация.KeyFrames.Count) return;

            for (var i = 0; i < Байты_картинок.Count; i++)
            {
                Привязка_индекса_и_интервала_картинки(Байты_картинок[i], i, Анимация?.KeyFrames[i]);
            }
        }

        /// <summary>
        /// Restarts the storyboard as controllable, then pauses it, seeks to the end of its
        /// one-second duration and resumes. It then applies Текущая_частота as the speed ratio
        /// whatever the mode. The direction is written through the field, bypassing the setter and
        /// its reversal.
        /// </summary>
        private void Перезапуск_анимации(bool value)
        {
            if (Тело_анимации == null || Анимированное_изображение == null) return;
            Тело_анимации.Begin(Анимированное_изображение, true);
            Тело_анимации.Pause(Анимированное_изображение);
            Тело_анимации.Seek(Тело_анимации.Duration.TimeSpan);
            Тело_анимации.Resume(Анимированное_изображение);
            обратное_направление = value;
            Тело_анимации.SetSpeedRatio(Анимированное_изображение, Текущая_частота);
        }

        /// <summary>
        /// Queues rebinding and a restart on the UI dispatcher after the picture times were
        /// reversed. The flag blocks another reversal until the queued work finishes. Exceptions
        /// are caught and logged, so the flag is cleared even when the work fails.
        /// </summary>
        private void Развернуть_анимацию(bool value)
        {
            if (Обновление_анимации || Тело_анимации == null) return;
            Обновление_анимации = true;

            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    Привязка_интервалов();
                    Перезапуск_анимации(value);
                    if(Анимированное_изображение == null)return;
                    обратное_направление = value;
                    Тело_анимации?.SetSpeedRatio(Анимированное_изображение, Текущая_частота);
                }
                catch (Exception e)
                {
                    Logger.Error(String.Format("Не удалось развернуть анимацию. Ошибка: {0}", e));
                }

                Обновление_анимации = false;
            }));
        }

        /// <summary>
        /// Reverses the key times across positions without moving the pictures. Snapshots of each
        /// picture's Время and Индекс are sorted by Индекс descending, and the i-th sorted time is
        /// written to the i-th picture. The snapshots are needed because the originals are
        /// overwritten during the loop. Example: four pictures with Индекс 1 to 4 and times 0, 250,
        /// 500 and 750 ms end with 750, 500, 250 and 0, so the last picture shows first. This is a
        /// reversal only while Индекс ascends with position. Any null entry cancels the whole step.
        /// </summary>
        private void Упорядочить_картинки_в_обратном_порядке()
        {
            if (Байты_картинок == null || Байты_картинок.Any(картинка => картинка == null))
            {
                return;
            }

            var Картинки_копия = Байты_картинок
                .Select(картинка => new Класс_картинки { Время = картинка.Время, Индекс = картинка.Индекс }).ToList();
            Картинки_копия = Картинки_копия.OrderByDescending(f => f.Индекс).ToList();

            for (int i = 0; i < Байты_картинок.Count; i++)
            {
                Байты_картинок[i].Время = Картинки_копия[i].Время;
            }
        }

        /// <summary>
        /// Holds the picture at Позиция. The storyboard is restarted, seeked from its beginning to
        /// that picture's key time, resumed and paused again, so the frame at that time stays as
        /// the image source. Example: with four unreversed pictures and Позиция 2, the seek goes to
        /// 500 ms, where the third picture's frame starts. The method returns early for an
        /// out-of-range position; the seek itself runs later on the dispatcher.
        /// </summary>
        private void Обновить_тело_анимации()
        {
            // The property pattern also fails when the picture at that index is null, because the
            // conditional access then yields no KeyTime.
            if(Тело_анимации == null || Анимированное_изображение == null || Байты_картинок == null || позиция < 0 ||
               Байты_картинок.Count <= позиция || Байты_картинок[позиция]?.Время is not { } время)
                return;

            Обновление_анимации = true;
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() => {
                try
                {
                    Тело_анимации.Begin(Анимированное_изображение, true);
                    Тело_анимации.Pause(Анимированное_изображение);
                    Тело_анимации.Seek(Анимированное_изображение, время.TimeSpan, TimeSeekOrigin.BeginTime);
                    Тело_анимации.Resume(Анимированное_изображение);
                    Тело_анимации.Pause(Анимированное_изображение);
                }
                catch (Exception e)
                {
                    Logger.Error(String.Format("Не удалось обновить тело анимации. Ошибка: {0}", e));
                }
            }));
            Обновление_анимации = false;
        }

        /// <summary>
        /// Acts only in Позиция mode, with an in-range position and no pending rebuild. In the
        /// other modes the storyboard keeps playing regardless of Позиция.
        /// </summary>
        private void Обновить_позицию()
        {
            if (Обновление_анимации || позиция < 0 || Режим_анимации != Режим_анимированного_изображения.Позиция ||
               Байты_картинок == null || Байты_картинок.Count <= позиция)
                return;

            Обновить_тело_анимации();
        }

        /// <summary>
        /// Starts the storyboard as controllable, so later speed and seek calls on the same image
        /// take effect. In Позиция mode it only holds the selected picture.
        /// </summary>
        private void Запустить_тело_анимации()
        {
            if (Тело_анимации == null || Анимированное_изображение == null) return;
            if (Режим_анимации == Режим_анимированного_изображения.Позиция)
            {
                Обновить_тело_анимации();
                return;
            }
            Тело_анимации.Begin(Анимированное_изображение, true);
            Тело_анимации.SetSpeedRatio(Анимированное_изображение, Режим_анимации == Режим_анимированного_изображения.Фикс ? Максимальная_частота : Текущая_частота);
        }

        /// <summary>
        /// Creates a new one-second storyboard that repeats forever and contains the shared
        /// Анимация. Key times between 0 and 1000 ms therefore make up one loop.
        /// </summary>
        private Storyboard Новое_тело_анимации()
        {
            var Новое_тело = new Storyboard
            {
                RepeatBehavior = RepeatBehavior.Forever, Duration = TimeSpan.FromSeconds(1)
            };
            var дети = Новое_тело.Children;
            дети?.Add(Анимация);
            return Новое_тело;
        }

        /// <summary>
        /// Public entry point that rebuilds the storyboard. On the dispatcher it targets the
        /// animation at the image, replaces Тело_анимации and starts it for the current mode. A
        /// call made while a rebuild is pending is dropped, not queued. The flag is cleared after
        /// the queued work whether or not it threw.
        /// </summary>
        public void Обновить_анимацию()
        {
            if (Обновление_анимации) return;

            Обновление_анимации = true;
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                try {
                    if (Анимированное_изображение != null && Анимация != null) {
                        Storyboard.SetTarget(Анимация, Анимированное_изображение);
                        Тело_анимации = Новое_тело_анимации();
                        Запустить_тело_анимации();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Не удалось обновить анимацию. Ошибка: {0}", ex));
                }
                Обновление_анимации = false;

            }));
        }

        /// <summary>
        /// Restarts the storyboard from the beginning, then applies the mode. Фикс and Частота set
        /// a speed ratio, and Позиция seeks to the selected picture.
        /// </summary>
        private void Обновить_анимацию_от_режима()
        {
            if (Анимированное_изображение != null) Тело_анимации?.Begin(Анимированное_изображение, true);
            switch (режим_анимации)
            {
                case Режим_анимированного_изображения.Фикс:
                    Обновить_частоту_анимации(максимальная_частота);
                    break;
                case Режим_анимированного_изображения.Частота:
                    Обновить_частоту_анимации(текущая_частота);
                    break;
                case Режим_анимированного_изображения.Позиция:
                    Обновить_позицию();
                    break;
            }
        }
        
        /// <summary>
        /// Clamps and applies a speed ratio. NaN is ignored, and values below 0.00001, including
        /// negatives, become 0, which freezes playback. Example: 2 runs the one-second loop in half
        /// a second, and -1 becomes 0. The applied value is stored in Текущая_частота, so Фикс mode
        /// also overwrites it with Максимальная_частота. Nothing is stored while the storyboard or
        /// image is missing.
        /// </summary>
        public void Обновить_частоту_анимации(double новая_частота)
        {
            if (Double.IsNaN(новая_частота) || Тело_анимации == null || Анимированное_изображение == null) return;
            try
            {
                if (новая_частота < 0.00001) новая_частота = 0;
                Текущая_частота = новая_частота;
                Тело_анимации.SetSpeedRatio(Анимированное_изображение, новая_частота);
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("Не удалось обновить частоту анимации. Ошибка: {0}", e));
            }
        }
        /// <summary>
        /// Packs already encoded bytes, the format and the file name without its directory into a
        /// picture.
        /// </summary>
        private Класс_картинки Новая_картинка(byte[] байты, string формат, string Путь_к_файлу)
        {
            return new Класс_картинки
            {
                Байты = байты,
                Формат = формат,
                Название = Path.GetFileName(Путь_к_файлу)
            };
        }

        /// <summary>
        /// Loads an image file and re-encodes it into bytes through
        /// MainWindow.Применить_картинку_в_формате. The extension, including its dot (such as
        /// ".png"), is used as the format. It returns null for a blank or missing path or a path
        /// without an extension. A file that System.Drawing cannot load makes it throw.
        /// </summary>
        public Класс_картинки Картинка(string Путь_к_файлу)
        {
            if (string.IsNullOrWhiteSpace(Путь_к_файлу) || !File.Exists(Путь_к_файлу))
            {
                return null;
            }
            var формат = Path.GetExtension(Путь_к_файлу);
            if(string.IsNullOrWhiteSpace(формат))return null;
            using var картинка = System.Drawing.Image.FromFile(Путь_к_файлу);
            byte[] байты;
            using (var memoryStream = new MemoryStream())
            {
                MainWindow.Применить_картинку_в_формате(картинка, формат, memoryStream);
                байты = memoryStream.ToArray();
            }

            return Новая_картинка(байты, формат, Путь_к_файлу);
        }

        /// <summary>
        /// Frees the GDI bitmap handles created by Bitmap.GetHbitmap, which disposing the managed
        /// Bitmap does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Adds one discrete key frame showing Fr at Индекс divided by Количество_картинок of the
        /// one-second loop, and records the same time on the picture. Example: with five pictures,
        /// index 3 gives 600 ms. Количество_картинок must be positive; with zero the division
        /// yields NaN or infinity and TimeSpan.FromMilliseconds throws. Frames are appended and
        /// Привязка_интервалов pairs frames with pictures by position, so calls should follow
        /// picture order.
        /// </summary>
        private void Создать_фрейм_картинки_и_добавить_его_в_анимацию(Класс_картинки картинка,int Количество_картинок, int Индекс, BitmapFrame Fr)
        {
            if (картинка == null) return;
            var фрейм = new DiscreteObjectKeyFrame(Fr, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000d * Индекс / Количество_картинок)));
            картинка.Время = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000d * Индекс / Количество_картинок));
            // The binding replaces the frame's local key time with the picture's Время, which
            // holds the same value, so later changes to Время move the frame.
            Привязка_индекса_и_интервала_картинки(картинка, Индекс, фрейм);
            Анимация?.KeyFrames?.Add(фрейм);
        }

        /// <summary>
        /// Wraps a GDI bitmap handle in a WPF BitmapSource and BitmapFrame for the key frame. The
        /// caller deletes the handle afterwards.
        /// </summary>
        private void Поместить_изображение_в_анимацию(Класс_картинки картинка,int Количество_картинок, int Индекс, IntPtr hBitmap)
        {
            var imageSource = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            Создать_фрейм_картинки_и_добавить_его_в_анимацию(картинка, Количество_картинок, Индекс, BitmapFrame.Create(imageSource));
        }
        
       
        /// <summary>
        /// Builds a key frame for every stored picture in collection order, with the keys spread
        /// evenly over one second. New frames are added after any existing ones. A null picture or
        /// one whose bytes fail to decode gets no frame, which leaves the frame and picture counts
        /// unequal, and Привязка_интервалов then skips rebinding.
        /// </summary>
        public void Извлечь_картинки()
        {
            if (Байты_картинок == null)
            {
                return;
            }
            for (int i = 0; i < Байты_картинок.Count; i++)
            {
                Извлечь_картинку(Байты_картинок[i],Байты_картинок.Count, i);
            }
            Коллекция_изменена = !коллекция_изменена;
        }

        /// <summary>
        /// Empties both the key frames and the picture list through MainWindow.ClearCollection,
        /// then flips the change flag.
        /// </summary>
        public void Удалить_картинки()
        {
            MainWindow.ClearCollection(Анимация?.KeyFrames);
            MainWindow.ClearCollection(Байты_картинок);
            Коллекция_изменена = !коллекция_изменена;
        }

        /// <summary>
        /// Loads a file and appends its picture. It then adds a key frame decoded from the file
        /// itself rather than from the re-encoded bytes, at Индекс out of количество_картинок. A
        /// relative path passes File.Exists but makes the absolute Uri constructor throw. The
        /// change flag is flipped even when nothing was added.
        /// </summary>
        public void Добавить_картинку(string Путь_к_файлу, int количество_картинок, int Индекс)
        {
            if (!string.IsNullOrWhiteSpace(Путь_к_файлу) && File.Exists(Путь_к_файлу))
            {
                if (Анимация != null) {
                    var картинка = Картинка(Путь_к_файлу);
                    if (картинка != null && Байты_картинок != null && картинка.Байты != null && картинка.Байты.Length > 0)
                    {

                        Байты_картинок.Add(картинка);
                        var fr = BitmapFrame.Create(new Uri(Путь_к_файлу, UriKind.Absolute));
                        Создать_фрейм_картинки_и_добавить_его_в_анимацию(картинка, количество_картинок, Индекс, fr);
                    }
                }
            }
            Коллекция_изменена = !коллекция_изменена;
        }

        /// <summary>
        /// Decodes the stored bytes with System.Drawing and turns them through a GDI handle into a
        /// key frame. The handle is deleted in finally, so it is freed even when frame creation
        /// throws. Decoding stays inside the stream's using block because GDI+ needs the stream
        /// open while the Bitmap is in use. Errors are logged and that picture gets no frame.
        /// </summary>
        private void Извлечь_картинку(Класс_картинки картинка,int Количество_картинок, int Индекс)
        {
            byte[] байты = картинка?.Байты;
            if (байты == null || байты.Length == 0 || string.IsNullOrWhiteSpace(картинка.Формат) || Анимация?.KeyFrames == null) return;
            using (var memoryStream = new MemoryStream(байты))
            {
                try
                {
                    using var image = new System.Drawing.Bitmap(memoryStream);
                    var hBitmap = image.GetHbitmap();
                    try
                    {
                        Поместить_изображение_в_анимацию(картинка, Количество_картинок, Индекс, hBitmap);
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(String.Format("Не удалось извлечь картинку. Ошибка: {0}", e));
                }
                memoryStream.Dispose();
                memoryStream.Close();
            }
        }
        /// <summary>
        /// Sets the fixed speed to 1; it is not applied yet because no storyboard exists. It also
        /// creates the one-second animation aimed at Image.Source and an empty picture list.
        /// </summary>
        public Класс_анимированного_изображения()
        {
            Максимальная_частота = 1;
            Анимация = new ObjectAnimationUsingKeyFrames();
            Анимация.Duration = TimeSpan.FromSeconds(1);
            Storyboard.SetTargetProperty(Анимация, new PropertyPath("(Image.Source)"));

            Байты_картинок ??= new ObservableCollection<Класс_картинки>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
