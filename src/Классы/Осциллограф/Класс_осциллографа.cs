/*
 * Models an oscilloscope's device setup: register addresses for six channels, the buffer and the
 * trigger; buffer and package sizes held to evenness and ordering rules; and the list of cases
 * with the one in use. FillOscilloscopeAddress reads the addresses from "Key = number" text.
 * FillOscilloscopeCases turns "Scr" lines into Класс_кейса objects grouped by case number and
 * selects the first. The size setters validate against each other, so the order of assignment
 * matters. Runtime trigger values are XmlIgnore, unlike the addresses and sizes.
 */
using MViewer.Классы.Приложение;
using MViewer.Классы.График;
using MViewer.Constructor.Service.DeviceParser.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace MViewer.Классы.Осциллограф
{
    [Serializable]
    public class Класс_осциллографа : INotifyPropertyChanged
    {
        #region Параметры парсинга строк осциллографа
        /// <summary>
        /// Each key is matched as the name, optional whitespace, '=', optional whitespace and a
        /// decimal number. Only the first occurrence in the text is used.
        /// </summary>
        private const string Ch1_StartAddressPattern = @"Ch1_StartAddress\s*=\s*(\d+)";
        private const string Ch2_StartAddressPattern = @"Ch2_StartAddress\s*=\s*(\d+)";
        private const string Ch3_StartAddressPattern = @"Ch3_StartAddress\s*=\s*(\d+)";
        private const string Ch4_StartAddressPattern = @"Ch4_StartAddress\s*=\s*(\d+)";
        private const string Ch5_StartAddressPattern = @"Ch5_StartAddress\s*=\s*(\d+)";
        private const string Ch6_StartAddressPattern = @"Ch6_StartAddress\s*=\s*(\d+)";
        /// <summary>
        /// "BufferSize = 512" matches but "BufferSizeAddress = 5" does not, because the key must be
        /// followed directly by whitespace or '='.
        /// </summary>
        private const string BufferSizePattern = @"BufferSize\s*=\s*(\d+)";
        private const string BufferSizeAddressPattern = @"BufferSizeAddress\s*=\s*(\d+)";
        private const string AddressSetScreenPattern = @"AddressSetScreen\s*=\s*(\d+)";
        private const string AddressSetPeriodPattern = @"AddressSetPeriod\s*=\s*(\d+)";
        private const string NumberOfScreensPattern = @"NumberOfScreens\s*=\s*(\d+)";
        private const string BufferReadyAddressPattern = @"BufferReadyAddress\s*=\s*(\d+)";
        private const string TriggerActivationAddressPattern = @"TriggerActivationAddress\s*=\s*(\d+)";
        private const string TriggerChannelAddressPattern = @"TriggerChannelAddress\s*=\s*(\d+)";
        private const string TriggerShiftAddressPattern = @"TriggerShiftAddress\s*=\s*(\d+)";
        private const string TriggerMinLevelAddressPattern = @"TriggerMinLevelAddress\s*=\s*(\d+)";
        private const string TriggerMaxLevelAddressPattern = @"TriggerMaxLevelAddress\s*=\s*(\d+)";
        private const string TriggerModeAddressPattern = @"TriggerModeAddress\s*=\s*(\d+)";
        /// <summary>
        /// The groups are case number, line number and name: "Scr[1.2] = Ток" gives 1, 2 and "Ток".
        /// The separators may be any single non-space character, and the name stops at the first
        /// whitespace, so "Ток фазы" yields only "Ток".
        /// </summary>
        private const string LineCasePattern = @"Scr\S(\d+).(\d+)\S\s*\S\s*(\S+)";
        #endregion

        public bool UseDfiFile { get; set; } = false;

        #region Поля
        private int _bufferSize;
        private int _packageSize;
        private int _bufferMaxSize;
        private int _packageMaxSize;
        private String _caseAddress;
        private bool _isScaleReturned;
        private Класс_кейса _currentCase;
        private String _decimationAddress;

        /// <summary>
        /// A value of 0 means the key was absent from the parsed text, because GetValueAddress
        /// returns 0 in that case; TriggersAreUsed relies on this.
        /// </summary>
        private ushort _firstChannelAddress;
        private ushort _secondChannelAddress;
        private ushort _thirdChannelAddress;
        private ushort _fourthChannelAddress;
        private ushort _fifthChannelAddress;
        private ushort _sixthChannelAddress;
        private ushort _bufferSizeAddress;
        private ushort _bufferReadyAddress;
        private ushort _triggerActivationAddress;
        private ushort _triggerChannelAddress;
        private ushort _triggerShiftAddress;
        private ushort _triggerMinLevelAddress;
        private ushort _triggerMaxLevelAddress;
        private ushort _triggerModeAddress;

        /// <summary>
        /// Current trigger settings, kept only in memory because their properties are XmlIgnore.
        /// </summary>
        private short _modeTrigger;
        private short _channelTrigger;
        private int _levelTrigger;
        private short _shiftTrigger;
        private short _activeTrigger;
        #endregion
        #region Свойства
        /// <summary>
        /// Размер буфера
        /// </summary>
        public int Размер_буфера
        {
            get { return _bufferSize; }
            set
            {
                // Only an even value no smaller than the package size is stored. Otherwise the old
                // value stays, yet the notification still fires, so listeners read the kept value
                // back. With a package of 16, 1024 is accepted while 1023 and 10 are not. The
                // maximum buffer size is not checked here.
                if (value % 2 == 0 && value >= _packageSize)
                {
                    _bufferSize = value;
                }
                NotifyPropertyChanged("Размер_буфера");
            }
        }

        /// <summary>
        /// Адрес установки кейса
        /// </summary>
        public String Адрес_кейса
        {
            // Kept as text: FillOscilloscopeAddress stores the decimal form of the parsed number,
            // or "0" when the key is missing. Like the channel addresses, it raises no change
            // notification.
            get { return _caseAddress; }
            set
            {
                _caseAddress = value;
            }
        }

        /// <summary>
        /// Размер посылки
        /// </summary>
        public int Размер_посылки
        {
            get { return _packageSize; }
            set
            {
                // A value is stored only if it is even and either no larger than the buffer size
                // or the buffer size is still 0; a rejected value leaves the old one. With a
                // buffer of 1024, 120 is accepted and 2000 is not.
                if (value % 2 == 0)
                {
                    if (value <= _bufferSize || _bufferSize == 0)
                    {
                        _packageSize = value;
                    }
                }
                NotifyPropertyChanged("Размер_посылки");
            }
        }

        /// <summary>
        /// Возвращать масштаб
        /// </summary>
        public Boolean Возврат_масштаба
        {
            get { return _isScaleReturned; }
            set
            {
                _isScaleReturned = value;
                NotifyPropertyChanged("Возврат_масштаба");
            }
        }

        /// <summary>
        /// Адрес изменения децимации
        /// </summary>
        public String Адрес_децимации
        {
            get { return _decimationAddress; }
            set
            {
                _decimationAddress = value;
            }
        }

        /// <summary>
        /// Текущий кейс осциллографа
        /// </summary>
        public Класс_кейса Текущий_кейс
        {
            get { return _currentCase; }
            set
            {
                _currentCase = value;
                NotifyPropertyChanged("Текущий_кейс");
            }
        }

        /// <summary>
        /// Адрес первого канала
        /// </summary>
        public ushort Адрес_первого_канала
        {
            get { return _firstChannelAddress; }
            set
            {
                _firstChannelAddress = value;
            }
        }

        /// <summary>
        /// Адрес второго канала
        /// </summary>
        public ushort Адрес_второго_канала
        {
            get { return _secondChannelAddress; }
            set
            {
                _secondChannelAddress = value;
            }
        }

        public ushort ThirdChannelAddress
        {
            get { return _thirdChannelAddress; }
            set
            {
                _thirdChannelAddress = value;
            }
        }
        public ushort FourthChannelAddress
        {
            get { return _fourthChannelAddress; }
            set
            {
                _fourthChannelAddress = value;
            }
        }
        public ushort FifthChannelAddress
        {
            get { return _fifthChannelAddress; }
            set
            {
                _fifthChannelAddress = value;
            }
        }
        public ushort SixthChannelAddress
        {
            get { return _sixthChannelAddress; }
            set
            {
                _sixthChannelAddress = value;
            }
        }
        public ushort BufferSizeAddress
        {
            get { return _bufferSizeAddress; }
            set
            {
                _bufferSizeAddress = value;
            }
        }
        public ushort BufferReadyAddress
        {
            get { return _bufferReadyAddress; }
            set
            {
                _bufferReadyAddress = value;
            }
        }
        public ushort TriggerActivationAddress
        {
            get { return _triggerActivationAddress; }
            set
            {
                _triggerActivationAddress = value;
            }
        }
        public ushort TriggerChannelAddress
        {
            get { return _triggerChannelAddress; }
            set
            {
                _triggerChannelAddress = value;
            }
        }
        public ushort TriggerShiftAddress
        {
            get { return _triggerShiftAddress; }
            set
            {
                _triggerShiftAddress = value;
            }
        }
        public ushort TriggerMinLevelAddress
        {
            get { return _triggerMinLevelAddress; }
            set
            {
                _triggerMinLevelAddress = value;
            }
        }
        public ushort TriggerMaxLevelAddress
        {
            get { return _triggerMaxLevelAddress; }
            set
            {
                _triggerMaxLevelAddress = value;
            }
        }
        public ushort TriggerModeAddress
        {
            get { return _triggerModeAddress; }
            set
            {
                _triggerModeAddress = value;
            }
        }

        [XmlIgnore]
        public short ModeTrigger
        {
            get { return _modeTrigger; }
            set
            {
                _modeTrigger = value;
            }
        }
        [XmlIgnore]
        public short ChannelTrigger
        {
            get { return _channelTrigger; }
            set
            {
                _channelTrigger = value;
            }
        }
        [XmlIgnore]
        public int LevelTrigger
        {
            get { return _levelTrigger; }
            set
            {
                _levelTrigger = value;
            }
        }
        [XmlIgnore]
        public short ShiftTrigger
        {
            get { return _shiftTrigger; }
            set
            {
                _shiftTrigger = value;
            }
        }
        [XmlIgnore]
        public short ActiveTrigger
        {
            get { return _activeTrigger; }
            set
            {
                _activeTrigger = value;
            }
        }
        public int Максимальный_размер_буфера
        {
            get { return _bufferMaxSize; }
            set
            {
                _bufferMaxSize = value;
                NotifyPropertyChanged("Максимальный_размер_буфера");
            }
        }
        public int Максимальный_размер_посылки
        {
            get { return _packageMaxSize; }
            set
            {
                _packageMaxSize = value;
                // Lowering the maximum below the current package size shrinks the package through
                // the Размер_посылки setter, so its even and buffer rules still apply. For
                // example, a package of 16 with a new maximum of 8 becomes 8.
                if (_packageMaxSize < _packageSize)
                {
                    Размер_посылки = _packageMaxSize;
                }
                NotifyPropertyChanged("Максимальный_размер_посылки");
            }
        }
        public ObservableCollection<Класс_кейса> Кейсы
        {
            get { return _cases; }
            set
            {
                _cases = value;
                NotifyPropertyChanged("Кейсы");
            }
        }
        public List<Класс_линии_графика> Линии_осциллографа
        {
            get { return _oscilloscopeLines; }
            set { _oscilloscopeLines = value; }
        }

        #region Свойства для вычислений
        [XmlIgnore]
        public ushort[] GetArrayChannelAddresses
        {
            get
            {
                // Builds a new array on every read, in channel order, so element 0 is channel 1.
                // Writing to the array does not change the addresses.
                return new ushort[]{Адрес_первого_канала, Адрес_второго_канала,
                    ThirdChannelAddress, FourthChannelAddress, FifthChannelAddress, SixthChannelAddress};
            }
        }

        [XmlIgnore]
        public bool TriggersAreUsed
        {
            get
            {
                // True only when all six trigger addresses are nonzero, so a single missing
                // trigger key in the parsed text disables triggers.
                return (TriggerActivationAddress != 0
                    && TriggerChannelAddress != 0
                    && TriggerMinLevelAddress != 0
                    && TriggerMaxLevelAddress != 0
                    && TriggerModeAddress != 0
                    && TriggerShiftAddress != 0)
                    ? true
                    : false;
            }
        }

        #endregion

        private ObservableCollection<Класс_кейса> _cases;

        private List<Класс_линии_графика> _oscilloscopeLines;

        #endregion
        /// <summary>
        /// The maximum package size is set while the package size is still 0, so it clamps nothing.
        /// The buffer size of 1024 is then set while the package size is still 0, so its check
        /// passes, and the package size 16 is checked against 1024 afterwards.
        /// </summary>
        public Класс_осциллографа()
        {
            Возврат_масштаба = true;
            Кейсы = new ObservableCollection<Класс_кейса>();
            Максимальный_размер_посылки = 120;
            Максимальный_размер_буфера = 1024;
            // Creates one default line per channel, six in all. The case assigned next is an empty
            // placeholder until FillOscilloscopeCases selects a parsed one.
            Линии_осциллографа = new List<Класс_линии_графика>(6)
                {
                    new Класс_линии_графика(),
                    new Класс_линии_графика(),
                    new Класс_линии_графика(),
                    new Класс_линии_графика(),
                    new Класс_линии_графика(),
                    new Класс_линии_графика()
                };
            //создание первого стенда
            Текущий_кейс = new Класс_кейса();
            //по умолчанию буфер равен 1024 ushort
            Размер_буфера = 1024;
            //а размер посылки 16 ushort
            Размер_посылки = 16;

        }

        #region Интерфейс INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion Интерфейс INotifyPropertyChanged

        /// <summary>
        /// Each setting is read independently, so a missing key gives 0 for an address and "0" for
        /// the case and decimation addresses. The buffer size goes through its validating setter,
        /// so an odd value, a value below the package size, or a missing key (0 against a nonzero
        /// package) keeps the previous size. For example, "Ch1_StartAddress = 4096" sets the first
        /// channel to 4096.
        /// </summary>
        public void FillOscilloscopeAddress(string stringAddress)
        {
            Адрес_первого_канала = GetValueAddress(stringAddress, Ch1_StartAddressPattern);
            Адрес_второго_канала = GetValueAddress(stringAddress, Ch2_StartAddressPattern);
            ThirdChannelAddress = GetValueAddress(stringAddress, Ch3_StartAddressPattern);
            FourthChannelAddress = GetValueAddress(stringAddress, Ch4_StartAddressPattern);
            FifthChannelAddress = GetValueAddress(stringAddress, Ch5_StartAddressPattern);
            SixthChannelAddress = GetValueAddress(stringAddress, Ch6_StartAddressPattern);
            Размер_буфера = GetValueAddress(stringAddress, BufferSizePattern);
            Адрес_кейса = GetValueAddress(stringAddress, AddressSetScreenPattern).ToString();
            Адрес_децимации = GetValueAddress(stringAddress, AddressSetPeriodPattern).ToString();
            BufferReadyAddress = GetValueAddress(stringAddress, BufferReadyAddressPattern);
            TriggerActivationAddress = GetValueAddress(stringAddress, TriggerActivationAddressPattern);
            TriggerChannelAddress = GetValueAddress(stringAddress, TriggerChannelAddressPattern);
            TriggerShiftAddress = GetValueAddress(stringAddress, TriggerShiftAddressPattern);
            TriggerMinLevelAddress = GetValueAddress(stringAddress, TriggerMinLevelAddressPattern);
            TriggerMaxLevelAddress = GetValueAddress(stringAddress, TriggerMaxLevelAddressPattern);
            TriggerModeAddress = GetValueAddress(stringAddress, TriggerModeAddressPattern);
        }

        public void FillOscilloscopeCases(List<string> stringsCases)
        {
            // The collection is created when null and then cleared, so a repeated call replaces
            // the cases instead of appending to them.
            Кейсы ??= new ObservableCollection<Класс_кейса>();
            Кейсы.Clear();
            // Consecutive lines with the same case number form one case, in input order. Ids 1, 1,
            // 2 give case 1 with two names and case 2 with one; ids 1, 2, 1 give two separate
            // cases, both numbered 1. Because id starts at 0, leading lines numbered 0 join the
            // first group without a switch.
            short id = 0;
            var name = string.Empty;
            var lines = new List<string>();
            foreach (var stringCase in stringsCases)
            {
                // A line that does not match leaves Groups[1] empty, so TryParse fails and
                // currentId is 0, and the name added for it is the empty string.
                short.TryParse(Regex.Match(stringCase, LineCasePattern).Groups[1].Value, out short currentId);
                name = Regex.Match(stringCase, LineCasePattern).Groups[3].Value;
                if (currentId != id)
                {
                    if (lines.Count != 0)
                    {
                        // A fresh list is needed because Класс_кейса keeps the list it is given by
                        // reference; refilling the old one would change the stored case.
                        Кейсы.Add(new Класс_кейса(id, lines));
                        lines = new List<string>();
                    }
                    id = currentId;
                }
                lines.Add(name);
            }
            // Emits the last group, which the loop never closes.
            if (lines.Count != 0)
                Кейсы.Add(new Класс_кейса(id, lines));
            // With no cases, the previous current case stays selected.
            if (Кейсы.Count > 0)
                Текущий_кейс = Кейсы[0];
        }

        /// <summary>
        /// Returns 0 when the key is absent or the number does not fit in a ushort, for example
        /// 70000. It takes the last digit run of the matched text because keys such as
        /// Ch1_StartAddress contain digits: "Ch1_StartAddress = 4096" has the runs "1" and "4096",
        /// giving 4096.
        /// </summary>
        private static ushort GetValueAddress(string str, string pattern)
        {
            var matchc = Regex.Match(str, pattern);
            if (!matchc.Success)
            {
                return 0;
            }
            var m = Regex.Matches(matchc.Value, @"[0-9]+");
            var result = m.Count > 0 ? m[m.Count - 1] : null;
            if (result == null || !result.Success)
            {
                return 0;
            }
            if (!ushort.TryParse(result.Value, out var val))
            {
                return 0;
            }
            return val;
        }
    }
}
