using System;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace MViewer.SignalGenerator.Models
{
    /// <summary>
    /// Профиль генерации сигнала для одного параметра устройства.
    /// Все числовые поля задаются в физических единицах параметра.
    /// </summary>
    public sealed class SignalProfile : ReactiveObject
    {
        #region Общие настройки

        /// <summary>
        /// The XML comments below each sit after an attribute. Every property initialiser here is
        /// also the default a new profile shows before the user edits it.
        /// </summary>
        [Reactive]
        /// <summary>Тип синтетического сигнала.</summary>
        public SignalType Type { get; set; }

        [Reactive]
        /// <summary>Частота записи значений в параметр, Гц.</summary>
        public double WriteFrequencyHz { get; set; } = 10.0;

        [Reactive]
        /// <summary>
        /// Если включено, сгенерированное значение ограничивается рабочим диапазоном параметра.
        /// Иначе значение будет отправлено как есть, а запись может получить ошибку выхода из диапазона.
        /// </summary>
        public bool ClampToParameterRange { get; set; } = true;

        [Reactive]
        /// <summary>Если включено, генерация останавливается при первой ошибке записи в параметр.</summary>
        public bool StopOnWriteError { get; set; } = true;

        #endregion

        #region Параметры типов сигналов

        [Reactive]
        /// <summary>Значение для сигнала «Константа».</summary>
        public double ConstantValue { get; set; }

        [Reactive]
        /// <summary>Длительность константы, секунды.</summary>
        public double ConstantDurationSeconds { get; set; } = 10.0;

        [Reactive]
        /// <summary>Начальное значение линейного изменения.</summary>
        public double RampStartValue { get; set; }

        [Reactive]
        /// <summary>Конечное значение линейного изменения.</summary>
        public double RampEndValue { get; set; } = 100.0;

        [Reactive]
        /// <summary>Длительность подъёма до конечного значения, секунды.</summary>
        public double RampUpSeconds { get; set; } = 10.0;

        [Reactive]
        /// <summary>Длительность спада, секунды.</summary>
        public double RampDownSeconds { get; set; } = 10.0;

        [Reactive]
        /// <summary>Амплитуда синуса.</summary>
        public double SineAmplitude { get; set; } = 10.0;

        [Reactive]
        /// <summary>Частота синуса, Гц.</summary>
        public double SineFrequencyHz { get; set; } = 0.1;

        [Reactive]
        /// <summary>Постоянное смещение синуса.</summary>
        public double SineOffset { get; set; }

        [Reactive]
        /// <summary>Начальная фаза синуса, градусы.</summary>
        public double SinePhaseDegrees { get; set; }

        [Reactive]
        /// <summary>Длительность генерации синуса, секунды.</summary>
        public double SineDurationSeconds { get; set; } = 60.0;

        [Reactive]
        /// <summary>Начальное значение ступенчатого сигнала.</summary>
        public double StepStartValue { get; set; }

        [Reactive]
        /// <summary>Конечное значение ступенчатого сигнала.</summary>
        public double StepEndValue { get; set; } = 100.0;

        [Reactive]
        /// <summary>Величина одной ступени.</summary>
        public double StepValue { get; set; } = 10.0;

        [Reactive]
        /// <summary>Длительность удержания каждой ступени, секунды.</summary>
        public double StepHoldSeconds { get; set; } = 1.0;

        [Reactive]
        /// <summary>Минимальное значение треугольной волны.</summary>
        public double TriangleMin { get; set; } = 0.0;

        [Reactive]
        /// <summary>Максимальное значение треугольной волны.</summary>
        public double TriangleMax { get; set; } = 100.0;

        [Reactive]
        /// <summary>Период одного полного треугольного цикла, секунды.</summary>
        public double TrianglePeriodSeconds { get; set; } = 10.0;

        [Reactive]
        /// <summary>Количество полных треугольных циклов.</summary>
        public int TriangleCycles { get; set; } = 1;

        [Reactive]
        /// <summary>Минимальное значение пилы.</summary>
        public double SawMin { get; set; } = 0.0;

        [Reactive]
        /// <summary>Максимальное значение пилы.</summary>
        public double SawMax { get; set; } = 100.0;

        [Reactive]
        /// <summary>Период одного пилообразного цикла, секунды.</summary>
        public double SawPeriodSeconds { get; set; } = 10.0;

        [Reactive]
        /// <summary>Количество пилообразных циклов.</summary>
        public int SawCycles { get; set; } = 1;

        [Reactive]
        /// <summary>Направление пилы: возрастание или убывание.</summary>
        public SawDirection SawDirection { get; set; }

        [Reactive]
        /// <summary>Минимальное значение случайного блуждания.</summary>
        public double RandomMin { get; set; } = 0.0;

        [Reactive]
        /// <summary>Максимальное значение случайного блуждания.</summary>
        public double RandomMax { get; set; } = 100.0;

        [Reactive]
        /// <summary>Максимальный шаг значения случайного блуждания за одну секунду.</summary>
        public double RandomMaxDeltaPerSecond { get; set; } = 10.0;

        [Reactive]
        /// <summary>Длительность генерации случайного блуждания, секунды.</summary>
        public double RandomDurationSeconds { get; set; } = 30.0;

        /// <summary>
        /// A fixed non-null default seed gives the same random walk on every run until the user
        /// changes it.
        /// </summary>
        [Reactive]
        /// <summary>Сид для воспроизводимого случайного блуждания.</summary>
        public int? RandomSeed { get; set; } = 12345;

        [Reactive]
        /// <summary>Базовое значение белого/гауссового шума.</summary>
        public double NoiseBaseValue { get; set; }

        [Reactive]
        /// <summary>Амплитуда шума относительно базового значения.</summary>
        public double NoiseAmplitude { get; set; } = 5.0;

        [Reactive]
        /// <summary>Длительность генерации шума, секунды.</summary>
        public double NoiseDurationSeconds { get; set; } = 30.0;

        [Reactive]
        /// <summary>Сид для воспроизводимого шума.</summary>
        public int? NoiseSeed { get; set; } = 12345;

        [Reactive]
        /// <summary>Распределение шума.</summary>
        public NoiseDistribution NoiseDistribution { get; set; }

        [Reactive]
        /// <summary>Нижний уровень меандра.</summary>
        public double SquareLowValue { get; set; } = 0.0;

        [Reactive]
        /// <summary>Верхний уровень меандра.</summary>
        public double SquareHighValue { get; set; } = 100.0;

        [Reactive]
        /// <summary>Период меандра, секунды.</summary>
        public double SquarePeriodSeconds { get; set; } = 4.0;

        /// <summary>
        /// The share of each SquarePeriodSeconds spent at SquareHighValue. With the defaults of 4 s
        /// and 50 %, the signal is high for 2 s and low for 2 s in each cycle.
        /// </summary>
        [Reactive]
        /// <summary>Доля периода, занимаемая верхним уровнем, процентов.</summary>
        public double SquareDutyCyclePercent { get; set; } = 50.0;

        [Reactive]
        /// <summary>Количество циклов меандра.</summary>
        public int SquareCycles { get; set; } = 1;

        [Reactive]
        /// <summary>Если включено, меандр начинается с верхнего уровня.</summary>
        public bool SquareStartHigh { get; set; } = true;

        #endregion

        #region Циклограмма

        /// <summary>Точки управляющей циклограммы в секундах от старта генерации.</summary>
        public ObservableCollection<CyclogramPoint> Cyclogram { get; }

        [Reactive]
        /// <summary>Количество раз, сколько подряд выполнить циклограмму.</summary>
        public int CyclogramCycleCount { get; set; } = 1;

        [Reactive]
        /// <summary>Пауза между циклами циклограммы, секунды.</summary>
        public double CyclogramPauseSeconds { get; set; }

        #endregion

        /// <summary>
        /// Создаёт независимый снимок профиля для запуска нового runtime.
        /// Нужен, чтобы менять параметры GUI без влияния на уже работающие потоки.
        /// </summary>
        public SignalProfile CreateSnapshot()
        {
            // Scalar fields are copied by value. Only the cyclogram holds shared references, so it
            // is handled separately below.
            var snapshot = new SignalProfile
            {
                Type = Type,
                WriteFrequencyHz = WriteFrequencyHz,
                ClampToParameterRange = ClampToParameterRange,
                StopOnWriteError = StopOnWriteError,
                ConstantValue = ConstantValue,
                ConstantDurationSeconds = ConstantDurationSeconds,
                RampStartValue = RampStartValue,
                RampEndValue = RampEndValue,
                RampUpSeconds = RampUpSeconds,
                RampDownSeconds = RampDownSeconds,
                SineAmplitude = SineAmplitude,
                SineFrequencyHz = SineFrequencyHz,
                SineOffset = SineOffset,
                SinePhaseDegrees = SinePhaseDegrees,
                SineDurationSeconds = SineDurationSeconds,
                StepStartValue = StepStartValue,
                StepEndValue = StepEndValue,
                StepValue = StepValue,
                StepHoldSeconds = StepHoldSeconds,
                TriangleMin = TriangleMin,
                TriangleMax = TriangleMax,
                TrianglePeriodSeconds = TrianglePeriodSeconds,
                TriangleCycles = TriangleCycles,
                SawMin = SawMin,
                SawMax = SawMax,
                SawPeriodSeconds = SawPeriodSeconds,
                SawCycles = SawCycles,
                SawDirection = SawDirection,
                RandomMin = RandomMin,
                RandomMax = RandomMax,
                RandomMaxDeltaPerSecond = RandomMaxDeltaPerSecond,
                RandomDurationSeconds = RandomDurationSeconds,
                RandomSeed = RandomSeed,
                NoiseBaseValue = NoiseBaseValue,
                NoiseAmplitude = NoiseAmplitude,
                NoiseDurationSeconds = NoiseDurationSeconds,
                NoiseSeed = NoiseSeed,
                NoiseDistribution = NoiseDistribution,
                SquareLowValue = SquareLowValue,
                SquareHighValue = SquareHighValue,
                SquarePeriodSeconds = SquarePeriodSeconds,
                SquareDutyCyclePercent = SquareDutyCyclePercent,
                SquareCycles = SquareCycles,
                SquareStartHigh = SquareStartHigh,
                CyclogramCycleCount = CyclogramCycleCount,
                CyclogramPauseSeconds = CyclogramPauseSeconds
            };

            // The constructor already filled the new profile with two default points. Without this
            // Clear, every snapshot would start with those two extra points ahead of the copied
            // ones.
            snapshot.Cyclogram.Clear();
            // Points are rebuilt one by one, not shared. Later edits to a point in the GUI then
            // cannot change a job that is already running.
            foreach (var point in Cyclogram)
            {
                // Null entries in the source collection are dropped. The snapshot therefore never
                // contains null points, and its count can be lower than the source's.
                if (point == null)
                    continue;

                // Only these four fields are copied. Any field added to CyclogramPoint later must
                // be added here too.
                snapshot.Cyclogram.Add(new CyclogramPoint
                {
                    TimeSeconds = point.TimeSeconds,
                    Value = point.Value,
                    Interpolation = point.Interpolation,
                    Note = point.Note
                });
            }

            return snapshot;
        }

        /// <summary>
        /// The constructor creates the collection once, because Cyclogram has no setter. Callers
        /// change its contents and never replace the collection.
        /// </summary>
        public SignalProfile()
        {
            // These are the default points a fresh profile shows. Both use Hold, and both have
            // TimeSeconds = 10.
            Cyclogram = new ObservableCollection<CyclogramPoint>
            {
                new CyclogramPoint { TimeSeconds = 10, Value = 0, Interpolation = CyclogramInterpolation.Hold },
                new CyclogramPoint { TimeSeconds = 10, Value = 100, Interpolation = CyclogramInterpolation.Hold }
            };
            CyclogramCycleCount = 1;
        }
    }
}
