using CircularGauge;
using MViewer.Design.CustomControls;
using MViewer.Design.Styles;
using OPCWPFDashboard;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using System.Windows.Data;
using MViewer.Классы.Приложение;
using MViewer.Protocols.Modbus;
using System.ComponentModel;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using static MViewer.Классы.Пульт.Класс_параметра_пульта;
using MViewer.Protocols;
using NAudio.Wave;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Control_panel.xaml
    /// </summary>
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates the styled panel push button; the tag lets later code find the matching entry in
        /// Данные.Контролы_пульта, as the bit-group handlers below do with their own Tag.
        /// </summary>
        private Button CreateButton_1(string tag) 
        {
            // The look comes entirely from the "PultButton" style, so without that resource no
            // button is made and the caller receives null.
            if (TryFindResource("PultButton") is not Style style)
            {
                return null;
            }

            return new()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Style = style,
                Background = new SolidColorBrush(Colors.DeepSkyBlue),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Builds the OPC-style push button; unlike CreateButton_1 it needs no resource, so it
        /// never returns null, and its transparent background lets the control's own template show.
        /// The centred RenderTransformOrigin used by every factory here makes any rotation or
        /// scaling pivot around the element's middle.
        /// </summary>
        private static OPCWPFButtonPush CreateButton_2(string tag)
        {
            return new()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Background = new SolidColorBrush(Colors.Transparent),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Builds the numeric entry field for a panel control, with step 1 and a start value of 0;
        /// typed values are committed only when Enter is pressed.
        /// </summary>
        private DoubleUpDown ReturnDoubleUoDownPattern(Класс_контрола control)
        {
            // Without a control or a non-blank tag there is nothing to bind to or identify, so
            // null is returned.
            if (control == null || string.IsNullOrWhiteSpace(control.Тэг)) 
            {
                return null;
            }

            var doubleUpDown = new DoubleUpDown
            {
                Increment = 1,
                Value = 0,
                Background = new SolidColorBrush(Brushes.Transparent.Color),
                Foreground = new SolidColorBrush(Brushes.White.Color),
                TextAlignment = TextAlignment.Center,
                UpdateValueOnEnterKey = true,
                Tag = control.Тэг,
                Width = 150,
                Height = 50,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };

            // Maximum and Minimum follow the control's own limits through one-way bindings; if
            // ControlPropertiesBinding gives no binding, the DoubleUpDown keeps its default
            // limits.
            var binding_2 = ControlPropertiesBinding(control, "Максимум", BindingMode.OneWay, null);
            if (binding_2 != null)
            {
                doubleUpDown.SetBinding(DoubleUpDown.MaximumProperty, binding_2);
            }

            var binding_3 = ControlPropertiesBinding(control, "Минимум", BindingMode.OneWay, null);
            if (binding_3 != null)
            {
                doubleUpDown.SetBinding(DoubleUpDown.MinimumProperty, binding_3);
            }

            var mainWindow = Application.Current.MainWindow;
            // IsReadOnly follows the IsChecked state of the panel window's edit-mode button, so
            // while that button is checked the value cannot be typed in; if the panel window or
            // the button is absent, no binding is set.
            var binding_1 = ControlPropertiesBinding(MainWindow.Окно_пульта?.Кнопка_режим_редактирования, "IsChecked", BindingMode.OneWay, null);

            if (binding_1 != null)
            {
                doubleUpDown.SetBinding(DoubleUpDown.IsReadOnlyProperty, binding_1);
            }

            return doubleUpDown;
        }

        /// <summary>
        /// Returns null for a blank tag, otherwise a white text indicator that shows placeholder
        /// text until its content is set elsewhere.
        /// </summary>
        private TextBlock ReturnTextBlockPattern(string tag) 
        {
            return string.IsNullOrWhiteSpace(tag) ? null : new TextBlock()
            {
                Foreground = new SolidColorBrush(Colors.White),
                Tag = tag,
                Text = "Текстовый индикатор",
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Picks the lamp variant by the menu title. A null control or tag gives null, and so does
        /// any title other than the three listed.
        /// </summary>
        private FrameworkElement ReturnIndicatorPattern(string title, ref Класс_контрола control)
        {
            var tag = control?.Тэг;
            if (tag == null)
            {
                return null;
            }

            switch (title)
            {
                case "Индикатор 1":
                    return CreateIndicator_1(tag);
                // Only the second indicator also changes the control's type to Лампочка_1, so the
                // control object stays in step with the element chosen for it.
                case "Индикатор 2":
                    {
                        if (control != null)
                        {
                            control.Тип = Тип_контрола.Лампочка_1;
                        }

                        return CreateIndicator_2(tag);
                    }
                case "Индикатор 3":
                    return CreateIndicator_3(tag);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Raised lamp, 100 by 100, labelled "Индикатор" with the caption at the bottom; focusable
        /// so it can be selected on the panel.
        /// </summary>
        private OPCWPFLampRaised1 CreateIndicator_1(string tag) 
        {
            return new()
            {
                Tag = tag,
                Content = "Индикатор",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.White),
                Width = 100,
                Height = 100,
                Focusable = true,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Same settings as CreateIndicator_1 but drawn by OPCWPFLampRaised at a larger 120 by 120
        /// size.
        /// </summary>
        private OPCWPFLampRaised CreateIndicator_2(string tag)
        {
            return new()
            {
                Tag = tag,
                Content = "Индикатор",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.White),
                Width = 120,
                Height = 120,
                Focusable = true,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Recessed lamp variant, 100 by 100, with the same caption and focus settings as the other
        /// two indicators.
        /// </summary>
        private OPCWPFLampRecessed CreateIndicator_3(string tag)
        {
            return new()
            {
                Tag = tag,
                Content = "Индикатор",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.White),
                Width = 100,
                Height = 100,
                Focusable = true,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Toggle button whose appearance comes from the "CustomToggleButton" style; returns null
        /// when that resource cannot be found.
        /// </summary>
        private ToggleButton ReturnToogleButtonPattern(string tag) 
        {
            if (TryFindResource("CustomToggleButton") is not Style style)
            {
                return null;
            }

            return new ToggleButton()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Style = style,
                Background = new SolidColorBrush(Colors.DeepSkyBlue),
                Foreground = new SolidColorBrush(Colors.White),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// On/off switch control; content is centred vertically here, whereas the other buttons put
        /// it at the bottom.
        /// </summary>
        private static OPCWPFButtonToggleSwitch ReturnToogleSwitchPattern(string tag)
        {
            return new()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Colors.White),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Rotary switch element with a transparent background; it needs no resource, so it is
        /// always created.
        /// </summary>
        private static OPCWPFButtonRotary ReturnButtonRotaryPattern(string tag)
        {
            return new()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Colors.White),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Power-style toggle built with the same layout and colours as the rotary and fung
        /// patterns.
        /// </summary>
        private static OPCWPFButtonTogglePower ReturnTooglePowerPattern(string tag)
        {
            return new()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Colors.White),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Creates an OPCWPFButtonToggle1 with the shared transparent, stretched layout.
        /// </summary>
        private static OPCWPFButtonToggle1 ReturnFungPattern(string tag)
        {
            return new()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Background = new SolidColorBrush(Colors.Transparent),
                Foreground = new SolidColorBrush(Colors.White),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Caption text block: it wraps to the width, and BlockLineHeight fixes every line at 20
        /// units whatever font sizes are used.
        /// </summary>
        private static TextBlock ReturnSignaturePattern(string tag)
        {
            return new TextBlock()
            {
                Tag = tag,
                Focusable = true,
                RenderTransformOrigin = new Point(0.5, 0.5),
                Foreground = Brushes.White,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = 20,
                TextAlignment = TextAlignment.Left,
                TextWrapping = TextWrapping.Wrap
            };
        }

        /// <summary>
        /// Dial gauge 300 by 300 with Radius 150, half its width, so the dial fills the element.
        /// The scale (110), labels (95) and pointer (85) sit inside that radius. Range colours are
        /// transparent, so no coloured zones are drawn, and the pointer starts at 0.
        /// </summary>
        private static CircularGaugeControl ReturnCircularGaugePattern(string tag)
        {
            return new()
            {
                Tag = tag,
                Content = "Стрелочный индикатор",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Width = 300,
                Height = 300,
                Focusable = true,
                Radius = 150,
                ScaleRadius = 110,
                ScaleLabelRadius = 95,
                RangeIndicatorRadius = 120,
                PointerLength = 85,
                DialBorderThickness = 16,
                PointerCapRadius = 35,
                PointerThickness = 16,
                DialTextColor = Colors.White,
                DialTextOffset = 60,
                DialText = "",
                ScaleLabelFontSize = 12,
                GaugeBackgroundColor = Colors.Black,
                ScaleLabelForeground = Colors.White,
                MajorTickColor = Colors.White,
                MinorTickColor = Colors.White,
                AboveOptimalRangeColor = Colors.Transparent,
                BelowOptimalRangeColor = Colors.Transparent,
                OptimalRangeColor = Colors.Transparent,
                DialTextFontSize = 16,
                CurrentValue = 0,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// List of bit-group checkboxes; multiple selection lets several items be marked at once.
        /// The template comes from CreateBitGroupItem, and a null factory gives a null list box.
        /// </summary>
        private ListBox ReturnListBoxPattern(string tag)
        {
            var dataTemplate = CreateBitGroupItem(tag);
            return dataTemplate == null ? null : new()
            {
                Width = 160,
                Height = 160,
                Tag = tag,
                SelectionMode = SelectionMode.Multiple,
                Background = new SolidColorBrush(Colors.Transparent),
                BorderBrush = new SolidColorBrush(Colors.DeepSkyBlue),
                ItemTemplate = new()
                {
                    VisualTree = dataTemplate
                },
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Builds the item template for one Элемент_битовой_группы; each generated CheckBox carries
        /// the control's tag so the click handler can find its control.
        /// </summary>
        private FrameworkElementFactory CreateBitGroupItem(string tag)
        {
            var factory = new FrameworkElementFactory(typeof(CheckBox));
            // The "CheckBoxSwitcher" style is applied only when found; otherwise the default
            // CheckBox look is kept.
            if (TryFindResource("CheckBoxSwitcher") != null)
            {
                factory.SetValue(StyleProperty, FindResource("CheckBoxSwitcher"));
            }

            factory.SetValue(TagProperty, tag);
            factory.SetValue(ForegroundProperty, new SolidColorBrush(Colors.White));
            // Every click goes to BitGroupCheckBox_Click, which checks that writing is allowed and
            // then sends the bit to the device.
            factory.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler(BitGroupCheckBox_Click));
            factory.SetBinding(ContentProperty, new Binding(nameof(Элемент_битовой_группы.Имя))
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // The bit index is carried in MinWidth because the write methods read it back with
            // (int)checkBox.MinWidth; changing this binding breaks which bit gets written.
            factory.SetBinding(MinWidthProperty, new Binding(nameof(Элемент_битовой_группы.Индекс))
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // Two-way binding keeps the item's Отмечен flag equal to the box state, including when
            // a refused click is undone in BitGroupCheckBox_Click.
            factory.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(Элемент_битовой_группы.Отмечен))
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            return factory;
        }

        /// <summary>
        /// Инвертирует значения однобитовых флагов, сгруппированных в одном параметре
        /// </summary>
        private void BitGroupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Only CheckBox senders are handled; anything else is ignored.
            if (sender is not CheckBox checkBox)
            {
                return;
            }

            // False means the parameter forbids writing, so the click is undone by flipping the
            // box back. Null (no data or edit mode) leaves the click as it is.
            if (IsValidData(checkBox) == false)
            {
                checkBox.IsChecked = !checkBox.IsChecked;
            }

            // A three-state null value carries no bit to write. WriteGroupBit checks again and
            // writes nothing when writing is not allowed.
            if (checkBox.IsChecked.HasValue)
            {
                WriteGroupBit(checkBox, checkBox.IsChecked.Value);
            }
        }

        /// <summary>
        /// Returns null when panel data is missing, the panel is in edit mode, or the checkbox's
        /// control has no first parameter or no bit-group items. Otherwise it returns that first
        /// parameter's Разрешена_запись.
        /// </summary>
        private bool? IsValidData(CheckBox checkBox)
        {
            if (Данные.Состояние_приложения == null || Данные.Состояние_приложения.Редактирование_пульта ||
                Данные.Контролы_пульта == null || Данные.Контролы_пульта.Count <= 0 ||
                checkBox == null || checkBox.Tag == null)
            {
                return null;
            }

            // The control is matched by comparing its Тэг with the checkbox Tag as strings; the
            // first match wins.
            var control = Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == checkBox.Tag.ToString());
            return control?.Параметры_контрола == null || control.Параметры_контрола.Count <= 0 || control.Параметры_контрола[0] == null
                || control.Элементы_битовой_группы == null || control.Элементы_битовой_группы.Count <= 0 ? null : control.Параметры_контрола[0].Разрешена_запись;
        }

        /// <summary>
        /// Записывает значения однобитовых флагов, сгруппированных в одном параметре
        /// </summary>
        private void WriteGroupBit(CheckBox checkBox, bool isChecked)
        {
            // The same null checks as IsValidData guarantee below that the control and its first
            // parameter exist.
            if (IsValidData(checkBox) == null)
            {
                return;
            }

            // Only the first parameter of the control is used for bit-group writes.
            var parameter = Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == checkBox.Tag.ToString()).Параметры_контрола[0];
            var newParameter = parameter.Параметр_устройства;

            // The bit index comes from MinWidth, set by the template binding; it is stored on the
            // parameter before the other checks, so Номер_бита changes even if no write follows.
            int index = (int)checkBox.MinWidth;
            parameter.Номер_бита = index;

            // Writing needs a bit index other than -1, permission, a parameter marked as bit-type,
            // and a positive byte size parsed from Размер.Текущий_элемент.
            if (index != -1 && parameter.Разрешена_запись == true && parameter.Бит == true 
                && int.TryParse(newParameter?.Размер?.Текущий_элемент, out int size) && size > 0)
            {
                // The value must hold at least size bytes, otherwise the bit string would be too
                // short to edit.
                var bytes = newParameter?.Байты_значения;
                if (bytes == null || bytes.Length < size)
                {
                    return;
                }

                // Each byte becomes eight binary digits, most significant bit first, joined in
                // array order; for example bytes {0x01, 0x80} give "0000000110000000".
                string data_bits = String.Join("", bytes.Select(x => Convert.ToString(x, 2).PadLeft(8, '0')));
                // When there are more bytes than the size, leading bits are dropped: with size 1
                // the example above keeps the last byte, "10000000".
                if (data_bits.Length > size * 8)
                {
                    data_bits = data_bits.Remove(0, data_bits.Length - size * 8);
                }

                // Passing !isChecked means a checked box writes '1' and an unchecked box writes
                // '0' at the chosen bit.
                InvertBit(data_bits, newParameter, parameter, !isChecked);
            }
        }

        /// <summary>
        /// Инвертирует значения однобитовых флагов, сгруппированных в одном параметре
        /// </summary>
        private void NewControlPanelButton_Checked(object sender, RoutedEventArgs e)
        {
            // Runs only for CheckBox senders with a definite true or false state.
            if ((sender as CheckBox)?.IsChecked is bool isChecked)
            {
                RecordGroupBit(sender, isChecked);
            }
        }

        /// <summary>
        /// Does the same bit write as WriteGroupBit but does its own checks inline and never undoes
        /// the box state when writing is refused.
        /// </summary>
        private void RecordGroupBit(object sender, bool check)
        {
            // No writes while the panel is being edited or when there are no panel controls.
            if (Данные.Состояние_приложения == null || Данные.Состояние_приложения.Редактирование_пульта ||
                Данные.Контролы_пульта == null || Данные.Контролы_пульта.Count <= 0)
            {
                return;
            }

            if ((sender as CheckBox)?.Tag is not object tag)
            {
                return;
            }

            // The sender's Tag selects the control by string match with Тэг.
            var control = Данные.Контролы_пульта.FirstOrDefault(control => control != null && control.Тэг == tag.ToString());
            if (control?.Параметры_контрола == null || control.Параметры_контрола.Count <= 0 || control.Параметры_контрола[0] == null 
                || control.Элементы_битовой_группы == null || control.Элементы_битовой_группы.Count <= 0)
            {
                return;
            }

            var parameter = control.Параметры_контрола[0];
            var newParameter = parameter.Параметр_устройства;

            // As in WriteGroupBit, the bit index is read back from MinWidth and stored before the
            // write conditions are checked.
            int index = (int)((CheckBox)sender).MinWidth;
            parameter.Номер_бита = index;

            // Any failed condition, including a size that fails to parse or is not positive, ends
            // the method without writing.
            if (index == -1 || parameter.Разрешена_запись != true || parameter.Бит != true 
                || !(int.TryParse(newParameter?.Размер?.Текущий_элемент, out int size) && size > 0))
            {
                return;
            }

            if (newParameter?.Байты_значения is not byte[] bytes || bytes.Length < size)
            {
                return;
            }

            // Builds the same most-significant-first bit string as WriteGroupBit and trims leading
            // bits to size * 8.
            string data_bits = String.Join("", bytes.Select(x => Convert.ToString(x, 2).PadLeft(8, '0')));
            if (data_bits.Length > size * 8)
            {
                data_bits = data_bits.Remove(0, data_bits.Length - size * 8);
            }

            // The inverted flag makes a checked box produce '1' in InvertBit.
            InvertBit(data_bits, newParameter, parameter, !check);
        }

        /// <summary>
        /// Sets one bit in the bit string, packs it back into bytes and writes the formatted value
        /// to the device parameter. Despite the name, the result is fixed by condition: true writes
        /// '0', false writes '1'.
        /// </summary>
        private void InvertBit(string data_bits, Классы.Устройство.Параметр.Parameter newParameter, Класс_параметра_пульта param, bool condition)
        {
            // The bit index must lie inside the string and the length must be a whole number of
            // bytes; the parameter also needs its view and byte order, and the list of parameters
            // to write must exist.
            if (param == null || string.IsNullOrWhiteSpace(data_bits) || data_bits.Length <= param.Номер_бита
                || data_bits.Length % 8 > 0 || newParameter?.Вид == null
                || newParameter.Порядок_байт == null || Данные.Записываемые_параметры == null)
            {
                return;
            }

            var inverted_symbol = condition ? '0' : '1';
            // Bits count from the right, so bit 0 is the last character. For example "00000000"
            // with Номер_бита 2 and condition false becomes "00000" + "1" + "00" = "00000100".
            data_bits = data_bits.Substring(0, data_bits.Length - 1 - param.Номер_бита) + inverted_symbol + data_bits.Substring(data_bits.Length - param.Номер_бита);

            // Every 8 characters become one byte, in the same order the string was built, so
            // "00000100" gives 0x04.
            var array = new byte[data_bits.Length / 8];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = Convert.ToByte(data_bits.Substring(8 * i, 8), 2);
            }

            // A "BIN" view is rendered as an unsigned integer using the parameter's byte order;
            // any other view goes through MainWindow.Формат. The result is then converted by
            // MainWindow.Вид for the parameter's view.
            string value = newParameter.Вид.Текущий_элемент == "BIN" ? MainWindow.Строка_UINT(array, newParameter.Порядок_байт.Текущий_элемент).Item1 : MainWindow.Формат(array, newParameter).Item1;
            value = MainWindow.Вид(value, newParameter);
            param.Разрешено_чтение = param.Разрешено_чтение;
            // The final string is handed to the main window's write routine for this device
            // parameter.
            MainWindow.Записать_значение_параметра(newParameter, value, false);
        }

        /// <summary>
        /// Slider styled by "CustomSliderStyle", running from 0 to Размер_ручки_выделения in steps
        /// of 1 with snapping, so it only stops on whole steps from 0.
        /// </summary>
        private Slider ReturnSliderPattern(string tag)
        {
            if (TryFindResource("CustomSliderStyle") != null)
            {
                return new Slider()
                {
                    Style = (Style)FindResource("CustomSliderStyle"),
                    Tag = tag,
                    Width = 90,
                    Height = 250,
                    Maximum = Размер_ручки_выделения,
                    Minimum = 0,
                    LargeChange = 1,
                    SmallChange = 1,
                    TickFrequency = 1,
                    Orientation = Orientation.Horizontal,
                    AutoToolTipPlacement = AutoToolTipPlacement.TopLeft,
                    Foreground = new SolidColorBrush(Colors.White),
                    Background = new SolidColorBrush(Colors.Transparent),
                    BorderBrush = new SolidColorBrush(Colors.Transparent),
                    TickPlacement = System.Windows.Controls.Primitives.TickPlacement.None,
                    IsSnapToTickEnabled = true,
                    RenderTransformOrigin = new Point(0.5, 0.5)
                };
            }

            // Without the style resource no slider is made and null is returned.
            return null;
        }

        /// <summary>
        /// Framed image holder: an Image with no source yet inside a 2-unit blue border, stretched
        /// to fill the frame once a source is set.
        /// </summary>
        private static Border ReturnBorderPattern(string tag)
        {
            return new Border()
            {
                Tag = tag,
                Focusable = true,
                Child = new Image()
                {
                    Stretch = Stretch.Fill
                },
                Background = new SolidColorBrush(Colors.Transparent),
                BorderBrush = Brushes.DeepSkyBlue,
                BorderThickness = new Thickness(2),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Plain drop-down with a transparent background; it has no items here.
        /// </summary>
        private static ComboBox ReturnComboBoxPattern(string tag) 
        {
            return new ComboBox()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.White),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                Background = new SolidColorBrush(Colors.Transparent),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// Multi-select drop-down built with the shared stretched layout and the control tag, with
        /// no style resource required.
        /// </summary>
        private static CheckedComboBox ReturnCheckedComboBoxPattern(string tag)
        {
            return new CheckedComboBox()
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Foreground = new SolidColorBrush(Colors.Transparent),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = tag,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }
    }
}
