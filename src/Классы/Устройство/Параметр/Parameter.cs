/*
 * Models one device parameter for display, editing and polling, and formats its limits for the
 * chosen view. Any PropertyChanged from the object in Значение_и_формат runs
 * UpdateByTypeAndFormat. That method writes the minimum, maximum and factory values as decimal
 * text, then applies per-format rules (size, type-range clamping, date/time text), then per-view
 * rules that rewrite them as hex or binary. Добавить_на_пульт and Удалить_с_пульта keep a use
 * counter and add or remove this parameter in the shared Данные.Считываемые_параметры list,
 * starting the MainWindow read worker when it is idle. SetStrings fills Строки from a string
 * table, and Clone makes an independent copy.
 */
using MViewer.Base;
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.LogService;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using MViewer.Классы.Приложение;

namespace MViewer.Классы.Устройство.Параметр
{
    /// <summary>
    /// Класс, описывающий параметр
    /// </summary>
    [Serializable]
    public class Parameter : ViewModelBase, IDataErrorInfo, ICloneable
    {
        double _value;

        public Parameter()
        {
            // Every instance gets fresh combos: view options DEC, HEX and BIN, size options 2 and
            // 4, and an empty byte-order combo, so SetSizeAndLimits can assign
            // Размер.Текущий_элемент on a new instance.
            Вид = new Класс_Комбо
            {
                Элементы = new System.Collections.ObjectModel.ObservableCollection<string>() { "DEC", "HEX", "BIN" }
            };

            // Assigned through the property so the change handler is attached to this object from
            // the start; replacing it later detaches the handler from the old one.
            Значение_и_формат = new();

            Размер = new Класс_Комбо
            {
                Элементы = new System.Collections.ObjectModel.ObservableCollection<string>() { "2", "4" }
            };

            Порядок_байт = new Класс_Комбо();

            Строки = new List<Элемент_Комбо>();
        }

        /// <summary>
        /// Параметр
        /// </summary>
        /// <param name="name">Описание параметра</param>
        /// <param name="tag">Тег</param>
        public Parameter(string name, string tag, int index) : this()
        {
            Название = name;
            Тэг = tag;
            Полный_параметр = Visibility.Visible;
            // The limits and the factory value start as NaN. Any comparison with NaN is false, so
            // the indexer reports no range errors for them, and Math.Max and Math.Min in
            // SetSizeAndLimits return NaN, so clamping leaves them NaN.
            Заводские = double.NaN;
            Мин = double.NaN;
            Макс = double.NaN;
            Индекс_среди_всех_параметров = index;
            // Same bold DeepSkyBlue style that Шрифт.CreateDefault(true) builds, written out
            // inline.
            Шрифт = new Шрифт
            {
                Толщина = FontWeights.Bold,
                Цвет = new SolidColorBrush(Colors.DeepSkyBlue)
            };
            На_графике = false;
            Логируемый = false;
            // Assigned through the property so На_пульте is derived as false as well.
            Количество_на_пульте = 0;
            Индекс_на_графике = -1;
        }

        /// <summary>
        /// Строка подсказки
        /// </summary>
        public string Подсказка
        {
            get => _tooltip;
            set
            {
                // не даем дополнять строку бесконечно
                if (value?.Length >= 380)
                    return;

                // Values of 380 characters or more are dropped without notice and the previous
                // tooltip stays; null is accepted, because value?.Length is then null and the
                // comparison is false.
                _tooltip = value;
                this.RaisePropertyChanged(nameof(Подсказка));
            }
        }
        string _tooltip;

        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public string Тэг { get; set; }

        /// <summary>
        /// Минимальное значение
        /// </summary>
        public double Мин { get; set; }

        /// <summary>
        /// Экземпляр класса, описывающего шрифт параметра
        /// </summary>
        public Шрифт Шрифт { get; set; }

        /// <summary>
        /// Максимальное значение параметра
        /// </summary>
        public double Макс { get; set; }

        /// <summary>
        /// Записываемый параметр или нет
        /// </summary>
        public bool Запись { get; set; }

        /// <summary>
        /// Сетевой адрес параметра
        /// </summary>
        public string Адрес { get; set; }

        /// <summary>
        /// Use counter behind Количество_на_пульте; Добавить_на_пульт raises it by one and
        /// Удалить_с_пульта lowers it, never below zero.
        /// </summary>
        int _countOnPult;

        /// <summary>
        /// Количество раз, которое вызван компонент "На пульт"
        /// </summary>
        public int Количество_на_пульте
        {
            get => _countOnPult;
            set
            {
                _countOnPult = value;
                // На_пульте follows the counter: any positive count sets it and zero clears it.
                // Example: added twice and removed once leaves the count at 1, so the flag stays
                // true.
                На_пульте = _countOnPult > 0;
            }
        }

        /// <summary>
        /// Числовое значение параметра
        /// </summary>
        public double Числовое_значение
        {
            get => _value;

            set
            {
                // Compares before storing so listeners hear only real changes. NaN never equals
                // itself, so assigning NaN notifies every time, even when the value already is
                // NaN.
                var changed = _value!= value;
                _value = value;
                if (changed) this.RaisePropertyChanged(nameof(Числовое_значение));
            }
        }

        /// <summary>
        /// Параметр добавлен на пульт
        /// </summary>
        public bool На_пульте { get; set; }

        /// <summary>
        /// Флаг "заморожен" - 
        /// запись в параметр не производится
        /// </summary>
        public bool Заморожена { get; set; }

        /// <summary>
        /// Черновик значения.
        /// </summary>
        [XmlIgnore]
        public string Черновик_значения { get; set; }

        /// <summary>
        /// Есть изменения, не зафиксированные в форме ввода.
        /// </summary>
        [XmlIgnore]
        public bool Есть_черновик
        {
            get
            {
                // True only while a draft exists and differs from the current text of the value
                // combo; a null draft always means no draft, and a missing Значение_и_формат or
                // Значение compares the draft against null.
                return Черновик_значения != null && Черновик_значения != Значение_и_формат?.Значение?.Текущий_элемент;
            }
        }

        /// <summary>
        /// Добавлен на график или нет
        /// </summary>
        public bool На_графике { get; set; }

        /// <summary>
        /// Логируется или нет
        /// </summary>
        public bool Логируемый { get; set; }

        /// <summary>
        /// Текстовое описание переменной
        /// </summary>
        public string Название { get; set; }

        /// <summary>
        /// Заводское значение переменной
        /// </summary>
        public double Заводские { get; set; }

        /// <summary>
        /// Коэффициент пересчета для графика
        /// </summary>
        public double Коэффициент { get; set; }

        /// <summary>
        /// Номер устройства, у которого существует переменная
        /// </summary>
        public int Номер_устройства { get; set; }

        /// <summary>
        /// Индекс графика, на котором отображается переменная
        /// </summary>
        public double Индекс_на_графике { get; set; }

        /// <summary>
        /// Единица измерения переменной
        /// </summary>
        public string Единица_измерения { get; set; }

        /// <summary>
        /// Порядковый номер переменной среди всех переменных всех устройств
        /// </summary>
        public int Индекс_среди_всех_параметров { get; set; }

        /// <summary>
        /// Raw bytes of the value; the setter notifies on every assignment, equal or not, and the
        /// array is left out of XML serialization.
        /// </summary>
        byte[] _valueBytes;

        /// <summary>
        /// Байты значения переменной
        /// </summary>
        [XmlIgnore]
        public byte[] Байты_значения
        {
            get => _valueBytes;
            set
            {
                _valueBytes = value;
                this.RaisePropertyChanged(nameof(Байты_значения));
            }
        }

        string _communicationError;

        [XmlIgnore]
        public string Ошибка_связи
        {
            get => _communicationError;
            set
            {
                // Unlike Байты_значения, the error text and the error kind notify only when they
                // actually change, so repeating the same error raises no event.
                if (_communicationError == value)
                    return;

                _communicationError = value;
                this.RaisePropertyChanged(nameof(Ошибка_связи));
            }
        }

        MViewer.Services.Protocols.CommunicationErrorKind? _communicationErrorKind;

        [XmlIgnore]
        public MViewer.Services.Protocols.CommunicationErrorKind? Вид_ошибки_связи
        {
            get => _communicationErrorKind;
            set
            {
                if (_communicationErrorKind == value)
                    return;

                _communicationErrorKind = value;
                this.RaisePropertyChanged(nameof(Вид_ошибки_связи));
            }
        }

        private Класс_Комбо _view;

        /// <summary>
        /// Представление в hex, bin, dec
        /// </summary>
        public Класс_Комбо Вид
        {
            get => _view;
            set 
            { 
                _view = value;
                this.RaisePropertyChanged(nameof(Вид));
            }
        }

        /// <summary>
        /// Размерность
        /// </summary>
        public Класс_Комбо Размер { get; set; }

        /// <summary>
        /// Порядок байт
        /// </summary>
        public Класс_Комбо Порядок_байт { get; set; }

        /// <summary>
        /// Варианты ответа для UNION и STR
        /// </summary>
        public List<Элемент_Комбо> Строки { get; set; }

        /// <summary>
        /// Read-only text of all Строки entries, one per line in the form tag - text;. Example:
        /// tags 0 and 1 with texts On and Off give 0 - On; and 1 - Off; on two lines. A null list
        /// gives an empty string.
        /// </summary>
        [XmlIgnore]
        public string Strings
        {
            get
            {
                if (Строки == null)
                    return string.Empty;

                return string.Join(Environment.NewLine, Строки.Select(line => $"{line.Тэг} - {line.Строка};"));
            }
        }

        /// <summary>
        /// Вывод полного или сокращенного параметра
        /// </summary>
        public Visibility Полный_параметр { get; set; }

        private Отображаемое_значение _значение_и_формат;

        /// <summary>
        /// Формат и значение для отображения
        /// </summary>
        public Отображаемое_значение Значение_и_формат 
        {
            get => _значение_и_формат;
            set
            {
                // Swapping the object moves the subscription: the old instance is unhooked before
                // the new one is hooked, so a replaced object no longer triggers
                // UpdateByTypeAndFormat. Assigning the same instance again does nothing.
                if (_значение_и_формат != value)
                {
                    if (_значение_и_формат != null)
                        _значение_и_формат.PropertyChanged -= TypeAndFormatPropertyChanged;

                    _значение_и_формат = value;

                    if (_значение_и_формат != null)
                        _значение_и_формат.PropertyChanged += TypeAndFormatPropertyChanged;

                    this.RaisePropertyChanged(nameof(Значение_и_формат));
                }
            }
        }

        /// <summary>
        /// Text forms of Макс, Мин and Заводские for the current format and view, computed by
        /// UpdateByTypeAndFormat and its helpers and not written to XML.
        /// </summary>
        private string _displayedMax;

        [XmlIgnore]
        public string DisplayedMaxValue
        {
            get => _displayedMax;
            set
            {
                _displayedMax = value;
                this.RaisePropertyChanged(nameof(DisplayedMaxValue));
            }
        }

        private string _displayedMin;

        [XmlIgnore]
        public string DisplayedMixValue
        {
            get => _displayedMin;
            set
            {
                _displayedMin = value;
                this.RaisePropertyChanged(nameof(DisplayedMixValue));
            }
        }

        private string _displayedFactory;

        [XmlIgnore]
        public string DisplayedFactoryValue
        {
            get => _displayedFactory;
            set
            {
                _displayedFactory = value;
                this.RaisePropertyChanged(nameof(DisplayedFactoryValue));
            }
        }

        /// <summary>
        /// Builds the polling entry for a parameter: table index -1 and continuous reading.
        /// Удалить_из_считываемых removes a matching entry only when its index is -1, so entries
        /// made here are the ones it can take away.
        /// </summary>
        private Читаемый_Записываемый_параметр Новый_считываемый_параметр(Parameter параметр)
        {
            if (параметр == null)
                return null;

            return new Читаемый_Записываемый_параметр
            {
                Индекс_в_таблице = -1,
                Непрерывно = true,
                Параметр = параметр
            };
        }

        /// <summary>
        /// An entry matches when its Параметр is this parameter and it is continuous; a
        /// non-continuous entry for the same parameter does not count.
        /// </summary>
        private bool Параметр_совпадает_со_считываемым(Parameter параметр, Читаемый_Записываемый_параметр считываемый)
        {
            return считываемый != null && параметр != null && считываемый.Параметр == параметр && считываемый.Непрерывно;
        }

        /// <summary>
        /// Linear scan of the shared list; a null or empty list means no entry exists.
        /// </summary>
        private bool Считываемый_параметр_уже_существует(Parameter параметр)
        {
            return Данные.Считываемые_параметры != null
                && Данные.Считываемые_параметры.Count > 0
                && Данные.Считываемые_параметры.FirstOrDefault(элемент => Параметр_совпадает_со_считываемым(параметр, элемент)) != null;
        }

        /// <summary>
        /// Registers the parameter for continuous reading in the shared list, sets
        /// Данные.Обновление_параметров, and starts the read worker when it exists and is idle.
        /// </summary>
        private void Добавить_в_считываемые(Parameter параметр)
        {
            if (параметр == null || Данные.Считываемые_параметры == null)
                return;

            // With a non-negative device number, the call is skipped when the number exceeds
            // Данные.Устройства.Count or a matching entry already exists. Example: with 3 devices,
            // number 3 passes and number 4 is skipped. A negative number bypasses both checks, so
            // the entry is added regardless.
            if (параметр.Номер_устройства >= 0 && (Данные.Устройства.Count < параметр.Номер_устройства || Считываемый_параметр_уже_существует(параметр)))
                return;

            Данные.Считываемые_параметры.Add(Новый_считываемый_параметр(параметр));
            Данные.Обновление_параметров = true;

            var worker = MainWindow.Поток_чтения;
            // RunWorkerAsync is called only when the worker is idle; a busy worker is left
            // running.
            if (worker is not null && !worker.IsBusy)
                worker.RunWorkerAsync();
        }

        /// <summary>
        /// Removes this parameter's polling entries only when nothing else still shows it: while it
        /// is on a chart or on the pult the list is left alone. Null entries are dropped in the
        /// same pass, and entries with a table index other than -1 are kept.
        /// </summary>
        private void Удалить_из_считываемых(Parameter параметр)
        {
            if (параметр == null || параметр.На_графике || параметр.На_пульте || Данные.Считываемые_параметры == null)
                return;

            if (Данные.Считываемые_параметры.Count > 0)
            {
                Данные.Считываемые_параметры.RemoveAll(элемент => элемент == null || 
                    Параметр_совпадает_со_считываемым(параметр, элемент) && элемент.Индекс_в_таблице == -1);
            }
        }

        /// <summary>
        /// Each call adds one use. The value combo's Текущий_элемент notification is raised again
        /// so views bound to it refresh, then the parameter is registered for reading; a second
        /// call finds the existing entry and adds nothing.
        /// </summary>
        public void Добавить_на_пульт()
        {
            Количество_на_пульте++;
            if (Значение_и_формат?.Значение != null)
                Значение_и_формат.Значение.RaisePropertyChanged(nameof(Класс_Комбо.Текущий_элемент));
            Добавить_в_считываемые(this);
        }

        /// <summary>
        /// Lowers the count, and while uses remain nothing else happens. At zero, На_пульте is
        /// cleared explicitly, even if the counter was already zero and the setter did not run, so
        /// the guard in Удалить_из_считываемых does not block the removal.
        /// </summary>
        public void Удалить_с_пульта()
        {
            if (Количество_на_пульте > 0)
                Количество_на_пульте--;
            if (Количество_на_пульте > 0)
                return;
            На_пульте = false;
            Удалить_из_считываемых(this);
        }

        /// <summary>
        /// Any property change on the value-and-format object, whatever its name, recomputes all
        /// displayed limits.
        /// </summary>
        private void TypeAndFormatPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateByTypeAndFormat();
        }

        /// <summary>
        /// Recomputes the displayed limits in a fixed order: plain decimal text first, then format
        /// rules, then view rules, each later step overwriting what the earlier one wrote. With no
        /// format selected nothing is touched and the previous strings remain.
        /// </summary>
        public void UpdateByTypeAndFormat()
        {
            var format = this.Значение_и_формат?.Формат?.Текущий_элемент;
            if (format == null)
                return;

            DisplayedMaxValue = Макс.ToString();
            DisplayedMixValue = Мин.ToString();
            DisplayedFactoryValue = Заводские.ToString();

            // Для массивов допустимо только представление DEC
            if (ArrayValueParser.IsArrayFormat(format) && Вид != null && Вид.Текущий_элемент != "DEC")
                Вид.Текущий_элемент = "DEC";

            ApplyFormatRules(format);

            // View rules are skipped only when the format is TIME or DATE and the view is DEC,
            // which keeps the date/time strings from SetDateTimeFormat; every other combination is
            // reformatted by view.
            if (Значение_и_формат.Формат != "TIME" && Значение_и_формат.Формат != "DATE" || Вид != "DEC")
                ApplyViewTypeRules(Вид);
        }

        /// <summary>
        /// Maps a format name, case-insensitively, to its rule. Integer types set the size and
        /// clamp the limits to the type range, FLOAT clamps without rounding, TIME and DATE write
        /// date/time text, and names of IQ followed by digits only set the size to 4. Any other
        /// format keeps the decimal text. Example: INT16 with Мин -100000 and Макс 50000 displays
        /// -32768 and 32767.
        /// </summary>
        private void ApplyFormatRules(string format)
        {
            var rules = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
            {
                ["UINT16"] = () => SetSizeAndLimits("2", 0, 65535, true),
                ["INT16"] = () => SetSizeAndLimits("2", -32768, 32767, true), // если INT16, то Размер = 2
                ["UINT32"] = () => SetSizeAndLimits("4", 0, 4294967295, true),
                ["INT32"] = () => SetSizeAndLimits("4", -2147483648, 2147483647, true),
                ["FLOAT"] = () => SetSizeAndLimits("4", -3.4028234663852886E+38, 3.4028234663852886E+38, false),
                ["TIME"] = () => SetDateTimeFormat("HH:mm:ss:ff"),
                ["DATE"] = () => SetDateTimeFormat("d"),
            };

            if (rules.TryGetValue(format, out var action))
            {
                action();
            }
            else if (Regex.IsMatch(format, @"^IQ\d+$", RegexOptions.IgnoreCase))
            {
                Размер.Текущий_элемент = "4";
            }
        }

        /// <summary>
        /// Rewrites all three strings for BIN, HEX or DEC, case-insensitively; any other view name
        /// leaves the strings as they are.
        /// </summary>
        private void ApplyViewTypeRules(string viewType)
        {
            var rules = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
            {
                ["BIN"] = () =>
                {
                    DisplayedMaxValue = CastToBin(this, Макс);
                    DisplayedMixValue = CastToBin(this, Мин);
                    DisplayedFactoryValue = CastToBin(this, Заводские);
                },
                ["HEX"] = () =>
                {
                    DisplayedMaxValue = CastToHex(this, Макс);
                    DisplayedMixValue = CastToHex(this, Мин);
                    DisplayedFactoryValue = CastToHex(this, Заводские);
                },
                ["DEC"] = () =>
                {
                    DisplayedMaxValue = Макс.ToString();
                    DisplayedMixValue = Мин.ToString();
                    DisplayedFactoryValue = Заводские.ToString();
                },
            };

            if (rules.TryGetValue(viewType, out var action))
            {
                action();
            }
        }

        /// <summary>
        /// Sets the size combo and clamps the limits into the type range. The stored Мин and Макс
        /// keep their values and only their text changes, and the factory text is not touched.
        /// Example: UINT16 with Мин -5.4 displays 0, and Макс 100.6 displays 101 after rounding.
        /// </summary>
        private void SetSizeAndLimits(string size, double minLimit, double maxLimit, bool round)
        {
            Размер.Текущий_элемент = size;
            var min = Math.Max(Мин, minLimit);
            var max = Math.Min(Макс, maxLimit);
            DisplayedMixValue = round ? Math.Round(min).ToString() : min.ToString();
            DisplayedMaxValue = round ? Math.Round(max).ToString() : max.ToString();
        }

        /// <summary>
        /// Only the DEC view gets date/time text. The limits become DateTime.MaxValue and
        /// DateTime.MinValue in the given pattern, for TIME 23:59:59:99 and 00:00:00:00. The
        /// factory text and other views keep what earlier steps wrote.
        /// </summary>
        private void SetDateTimeFormat(string dateFormat)
        {
            if (Вид == "DEC")
            {
                DisplayedMaxValue = DateTime.MaxValue.ToString(dateFormat);
                DisplayedMixValue = DateTime.MinValue.ToString(dateFormat);
            }
        }

        /// <summary>
        /// Formats a value as 0x-prefixed hex according to the parameter's format. Any exception,
        /// including the explicit throw for an unlisted format, is logged. The view is then
        /// switched back to DEC and plain decimal text in the current culture is returned without
        /// the prefix.
        /// </summary>
        private string CastToHex(Parameter parameter, double value)
        {
            string result;
            try
            {
                switch (parameter.Значение_и_формат.Формат.Текущий_элемент)
                {
                    case "FLOAT":
                        {
                            // Формирование байтов с точкой для получения hex строку
                            var bytes = BitConverter.GetBytes((float)value);
                            // The float's bytes are reversed to put the most significant byte
                            // first on a little-endian machine, so 1.0f becomes 3F800000.
                            result = BitConverter.ToString(Enumerable.Reverse(bytes).ToArray()).Replace("-", "");
                            break;
                        }
                    // Contains also matches UINT16, and the INT32 case below also matches UINT32.
                    // Example: 255 gives FF.
                    case string format when format.Contains("INT16"):
                        result = ((int)value).ToString("X");
                        break;
                    case string format when format.Contains("INT32"):
                        // Converting to long and then to int in an unchecked context keeps the low
                        // 32 bits, so UINT32 4294967295 prints as FFFFFFFF.
                        result = unchecked((int)(long)value).ToString("X");
                        break;
                    case "STR":
                    case "UNION":
                    case "DATE":
                    case "TIME":
                        result = ((long)value).ToString("X");
                        break;
                    case "IP":
                    case "MAC":
                        result = ((long)value).ToString("X");
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Ошибка преобразования в HEX параметра {parameter?.Название}. Ошибка: {ex}.");
                // откат на dec при ошибке
                if (parameter != null)
                    parameter.Вид.Текущий_элемент = "DEC";
                return value.ToString(CultureInfo.CurrentCulture);
            }
            return "0x" + result;
        }

        /// <summary>
        /// Renders the bit pattern of value, most significant bit first, keeps the lowest width
        /// bits and splits them into groups of four. Example: int 5 with width 16 gives 0000 0000
        /// 0000 0101. Only the listed numeric types are accepted, and a width larger than the
        /// type's bit count throws from Substring.
        /// </summary>
        private static string ToBinaryGrouped<T>(T value, int width)
        {
            byte[] bytes;
            var type = typeof(T);

            // The cast through object unboxes the generic value to its concrete type.
            if (type == typeof(float))          bytes = BitConverter.GetBytes((float)(object)value);
            else if (type == typeof(int))       bytes = BitConverter.GetBytes((int)(object)value);
            else if (type == typeof(short))     bytes = BitConverter.GetBytes((short)(object)value);
            else if (type == typeof(uint))      bytes = BitConverter.GetBytes((uint)(object)value);
            else if (type == typeof(ushort))    bytes = BitConverter.GetBytes((ushort)(object)value);
            else if (type == typeof(byte))      bytes = new byte[] { (byte)(object)value };
            else if (type == typeof(sbyte))     bytes = new byte[] { (byte)(sbyte)(object)value };
            else throw new NotSupportedException($"Тип {typeof(T)} не поддерживается.");

            // BitConverter returns bytes in machine order; reversing them on a little-endian
            // machine puts the most significant byte first.
            Array.Reverse(bytes);
            string fullBinary = string.Join("", bytes.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));

            // Обрезаем до нужной ширины и группируем по 4
            string trimmed = fullBinary.Substring(fullBinary.Length - width, width);
            var grouped = Enumerable.Range(0, trimmed.Length / 4)
                .Select(i => trimmed.Substring(i * 4, 4));

            return string.Join(" ", grouped);
        }

        /// <summary>
        /// Binary counterpart of CastToHex. The width follows the size combo: 16 bits for size 2,
        /// 32 for anything else. An unlisted format returns plain decimal text without switching
        /// the view; only an exception does that. Example: INT16 value -1 keeps the low 16 bits of
        /// the two's-complement int, 1111 1111 1111 1111.
        /// </summary>
        private static string CastToBin(Parameter parameter, double value)
        {
            try
            {
                int width = parameter.Размер == "2" ? 16 : 32;

                switch (parameter.Значение_и_формат.Формат.Текущий_элемент)
                {
                    case "FLOAT": return ToBinaryGrouped((float)value, 32);
                    case string format when format.Contains("INT16"): return ToBinaryGrouped((int)value, 16);
                    case string format when format.Contains("INT32"): return ToBinaryGrouped(unchecked((int)(long)value), 32);

                    case "STR":
                    case "UNION":
                    case "DATE":
                    case "TIME":
                    case "IP":
                    case "MAC":
                        return ToBinaryGrouped((int)value, width);

                    default:
                        return value.ToString(); // Для некорректных форматов
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"BIN преобразование: {parameter?.Название ?? "null"}: {ex}.");
                if (parameter?.Вид is not null)
                    parameter.Вид.Текущий_элемент = "DEC"; // Откат
                return value.ToString();
            }
        }

        /// <summary>
        /// Appends one choice to both Строки and the value combo's items, the latter as tag:text,
        /// so tag 3 and text Off give 3:Off. Both additions run synchronously on the UI dispatcher,
        /// so the bound collection changes on the UI thread. If either list is missing, nothing is
        /// added.
        /// </summary>
        public void AddNewString(string tag, string str)
        {
            var strings = this?.Строки;
            var collection = this?.Значение_и_формат?.Значение?.Элементы;
            if (strings == null || collection == null)
                return;

            Application.Current.Dispatcher.Invoke(() =>
            {
                strings.Add(new Элемент_Комбо { Тэг = tag, Строка = str });
                collection.Add(tag + ":" + str);
            });
        }

        /// <summary>
        /// Клонирование параметра
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Copies every serialized setting into a new instance. Combos, the string list and the
            // byte array get new collections, while Шрифт is shared with the source. Communication
            // error state, the draft and the displayed strings are not copied.
            // Количество_на_пульте is assigned before На_пульте, so the source's flag overrides
            // the one derived from the count. The new Значение_и_формат goes through its setter,
            // so the copy gets its own change handler.
            return new Parameter
            {
                Подсказка = this.Подсказка,
                Тэг = this.Тэг,
                Мин = this.Мин,
                Шрифт = this.Шрифт,
                Макс = this.Макс,
                Запись = this.Запись,
                Адрес = this.Адрес,
                Количество_на_пульте = this.Количество_на_пульте,
                Числовое_значение = this.Числовое_значение,
                На_пульте = this.На_пульте,
                Заморожена = this.Заморожена,
                На_графике = this.На_графике,
                Логируемый = this.Логируемый,
                Название = this.Название,
                Заводские = this.Заводские,
                Коэффициент = this.Коэффициент,
                Номер_устройства = this.Номер_устройства,
                Индекс_на_графике = this.Индекс_на_графике,
                Единица_измерения = this.Единица_измерения,
                Индекс_среди_всех_параметров = this.Индекс_среди_всех_параметров,
                Байты_значения = this.Байты_значения != null ? (byte[])this.Байты_значения.Clone() : null,
                Вид = CloneCombo(this.Вид),
                Размер = CloneCombo(this.Размер),
                Порядок_байт = CloneCombo(this.Порядок_байт),
                Строки = this.Строки != null ? this.Строки.Select(item => new Элемент_Комбо
                {
                    Тэг = item.Тэг,
                    Строка = item.Строка
                }).ToList() : new List<Элемент_Комбо>(),
                Полный_параметр = this.Полный_параметр,
                Значение_и_формат = new Отображаемое_значение
                {
                    Формат = CloneCombo(this.Значение_и_формат?.Формат),
                    Значение = CloneCombo(this.Значение_и_формат?.Значение)
                }
            };
        }

        /// <summary>
        /// A null source yields an empty combo rather than null. The item list is copied into a new
        /// collection, so adding items to the clone leaves the source unchanged.
        /// </summary>
        private static Класс_Комбо CloneCombo(Класс_Комбо source)
        {
            if (source == null)
                return new Класс_Комбо();

            return new Класс_Комбо
            {
                Отмеченный = source.Отмеченный,
                Текущий_элемент = source.Текущий_элемент,
                Элементы = source.Элементы != null
                    ? new System.Collections.ObjectModel.ObservableCollection<string>(source.Элементы)
                    : new System.Collections.ObjectModel.ObservableCollection<string>()
            };
        }

        /// <summary>
        /// Обработка ошибок
        /// </summary>
        [XmlIgnore]
        public string Error => string.Empty;

        /// <summary>
        /// Проверка допустимого диапазона значений заводских уставок
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns>Текст ошибки, если значение вводится некорректно</returns>
        public string this[string columnName]
        {
            // IDataErrorInfo check per bound column, where an empty string means valid. Мин and
            // Макс report the same message when Мин exceeds Макс, so both fields show the error.
            // NaN limits never trigger a message because every comparison with NaN is false.
            // Example: Мин 0, Макс 10 and Заводские 12 give the factory range message.
            get
            {
                string result = string.Empty;

                switch (columnName)
                {
                    case "Мин":
                        if (Мин > Макс)
                            result = "Минимальное значение не должно превышать максимального";
                        break;
                    case "Заводские":
                        if (Заводские < Мин || Заводские > Макс)
                            result = "Заводские значения должны быть в диапазоне от минимального до максимального значения параметра";
                        break;
                    case "Макс":
                        if (Мин > Макс)
                        {
                            result = "Минимальное значение не должно превышать максимального";
                        }
                        break;
                    default:
                        break;
                }

                return result;
            }
        }
        /// <summary>
        /// Обработка сложных форматов
        /// </summary>
        /// <param name="config"></param>
        /// <param name="strings"></param>
        public void SetStrings(ParameterConfig config, List<TableString> strings)
        {
            // Fills Строки from a table slice starting at config.Flags.StringAddress. It does
            // nothing for a null table, for an address equal to ushort.MaxValue, for an address
            // past the end, or for any type other than String and Union.
            if (strings == null || config.Flags.StringAddress == ushort.MaxValue)
                return;

            if (config.Flags.StringAddress >= strings.Count)
                return;

            if (config.Type == ParameterType.String)
            {
                // Минимальное значение строкового параметра должно быть 0
                if (Мин != 0 || Макс + 1 <= 0)
                    return;

                // When the slice for Макс does not fit, Макс itself is rewritten to 16 entries, or
                // 32 with IsLong, and cut further to what remains in the table. Example: a table
                // of 20, address 10, Макс 15, not long: 10 + 16 exceeds 20, so Макс becomes 9 and
                // ten entries are taken.
                if (config.Flags.StringAddress + Макс + 1 > strings.Count)
                {
                    // В строке может не быть значения для ограничения, тогда берем границы сами
                    var strSize = 16;
                    if (config.Flags.IsLong)
                        strSize *= 2;

                    if (config.Flags.StringAddress + strSize > strings.Count)
                    {
                        Макс = (strings.Count - config.Flags.StringAddress - 1);
                    }
                    else
                    {
                        Макс = (strSize - 1);
                    }
                }

                // Each entry's text gets a leading space, and its tag is its position within the
                // slice starting at 0, not its table index.
                var inner = strings.Skip((int)config.Flags.StringAddress).Take((int)Макс + 1);
                Строки = inner.Select((x, index) => new Элемент_Комбо
                { Строка = " " + x.String, Тэг = index.ToString() }).ToList();
            }
            else if (config.Type == ParameterType.Union)
            {
                // The union entry count is the floor of log2(Макс + 1), and the next check accepts
                // Макс + 1 only when it equals a power of two. Example: Макс 3 gives power 2 and
                // two entries. Макс 5 also gives power 2, but 4 differs from 6, so nothing
                // changes. Макс 0 gives power 0 and is rejected as well.
                int power = ((int)Math.Log(Макс + 1, 2));

                // Защита, что Макс параметра = 2^power - 1
                if (((long)1 << power) - (Макс + 1) != 0)
                    return;

                // Защита: Минимальный номер UNION-а == 0
                if (Мин != 0 || power <= 0)
                    return;

                // A table too short for the union is an error thrown to the caller, unlike the
                // other checks, which return quietly.
                if (config.Flags.StringAddress + power > strings.Count)
                {
                    throw new Exception($"Некорректное максимальное значение у Union параметра {this.Название} с адресом {this.Адрес}");
                }

                var inner = strings.Skip((int)config.Flags.StringAddress).Take(power);
                Строки = [.. inner.Select((x, index) => new Элемент_Комбо
                { Строка = " " + x.String, Тэг = index.ToString() })];
            }
        }
    }

    /// <summary>
    /// Класс, описывающий шрифт
    /// </summary>
    [Serializable]
    public class Шрифт : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Text weight and colour for a parameter row, each raising PropertyChanged on assignment.
        /// Both properties carry XmlIgnore, so XmlSerializer writes neither of them.
        /// </summary>
        FontWeight _width;
        SolidColorBrush _color;

        [XmlIgnore]
        /// <summary>
        /// Толщина строки
        /// </summary>
        public FontWeight Толщина
        {
            get => _width;
            set
            {
                _width = value;
                NotifyPropertyChanged("Толщина");
            }
        }

        [XmlIgnore]
        /// <summary>
        /// Цвет строки
        /// </summary>
        public SolidColorBrush Цвет
        {
            get => _color;
            set
            {
                _color = value;
                NotifyPropertyChanged("Цвет");
            }
        }

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Group headers get bold DeepSkyBlue text and other rows get normal white; each call
        /// returns a new brush.
        /// </summary>
        public static Шрифт CreateDefault(bool isGroupHeader)
        {
            if (isGroupHeader)
                return new Шрифт
                {
                    Толщина = FontWeights.Bold,
                    Цвет = new SolidColorBrush(Colors.DeepSkyBlue)
                };

            return new Шрифт
            {
                Толщина = FontWeights.Normal,
                Цвет = new SolidColorBrush(Colors.White)
            };
        }
    }

    /// <summary>
    /// Tag and text of one choice in Строки; SetStrings uses the position within the slice as the
    /// tag.
    /// </summary>
    [Serializable]
    public class Элемент_Комбо
    {
        public string Тэг { get; set; }
        public string Строка { get; set; }
    }
}
