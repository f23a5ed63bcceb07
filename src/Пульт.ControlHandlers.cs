/*
 * Event handlers and helpers of the partial Пульт class that tie the settings panel, the canvas
 * controls and the shared Данные state together. The read-permission checkbox handler toggles
 * reading of the current control's selected parameter and rebinds its read state, while
 * Отвязать_настройки_контролов clears bindings from the settings elements. The slider drag
 * handlers find the owning control by climbing the visual tree from the Thumb to the Slider and
 * matching the Slider's Tag against Тэг. They suspend reading of the control's first parameter
 * while the drag runs and restore the saved flag through the Thumb's Tag when it ends. The
 * remaining methods build tabs and new control settings, paste copied controls, and set or clear
 * selection through _dashboardSelectionService, keeping the property panel and control tree in
 * step.
 */
using MViewer.Классы.Пульт;
using CircularGauge;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Xceed.Wpf.Toolkit;
using MViewer.LogService;
using WinForms = System.Windows.Forms;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы;
using MViewer.Классы.Приложение;
using System.IO;
using Path = System.IO.Path;
using File = System.IO.File;

namespace MViewer
{
	public partial class Пульт 
	{
        /// <summary>
        /// Acts only when a current control exists and Индекс_текущего_параметра lies inside
        /// Параметры_контрола. For example, index 2 with Count 3 passes, while index 3 with Count
        /// 3, or index -1, returns early.
        /// </summary>
        private void Разрешено_чтение_Click(object sender, RoutedEventArgs e)
        {
            var cl = Данные.Текущий_контрол?.Параметры_контрола;
            if (cl == null || Данные.Текущий_контрол.Индекс_текущего_параметра < 0 || cl.Count <= Данные.Текущий_контрол.Индекс_текущего_параметра)
                return;

            var param = cl[Данные.Текущий_контрол.Индекс_текущего_параметра]?.Параметр_устройства;
            if (param == null)
                return;

            Logger.Debug("Снята/отмечена галочка Разрешено чтение");

            // Запретить_чтение_параметров_текущего_контрола runs only when the box ends up
            // checked. The toggle call and the rebinding below run in both states.
            if (Разрешено_чтение?.IsChecked == true)
            {
                Запретить_чтение_параметров_текущего_контрола();
            }
            Прекратить_запустить_чтение_параметра(param);
            Привязка_чтения_состояния_контрола(Данные.Текущий_контрол);
        }


        /// <summary>
        /// Возвращает список элементов интерфейса, отвечающих за настройки контрола
        /// </summary>
        private DependencyObject[] Настройки_контролов()
        {
            // A settings element must appear in this array for Отвязать_настройки_контролов to
            // clear its bindings. Null entries are skipped by that caller.
            return new DependencyObject[]
            {
                Список_параметров,
                Название_параметра,
                Подпись_тумблера_1,
                Подпись_тумблера_2,
                Выбранный_цвет,
                Выбранный_цвет_тумблера,
                Записываемое_значение_кнопки,
                Сбрасываемое_значение_кнопки,
                Записываемое_значение_тумблера,
                Сбрасываемое_значение_тумблера,
                Разрешено_чтение,
                Разрешена_запись,
                Minimi,
                Maxima,
                Цена_деления,
                Шаг_кнопок,
                Вертикальный,
                Толщина_линии_графика,
                Цвет_линии_графика,
                Цвет_сетки,
                Размер_точек_графика,
                Отрезок_времени,
                Радио_параметр,
                Радио_системная_дата,
                Радио_системное_время,
                Радио_фикс_частота,
                Радио_параметр_позиция,
                Радио_параметр_частота,
                Частота_анимации,
                Максимальное_прямое_значение,
                Нейтральное_значение,
                Максимальное_обратное_значение,
                Keypicker_ItemSource,
                Использовать_сочетание_клавиш
            };
        }

        /// <summary>
        /// Метод отвязывает элементы управления интерфейса, отвечающие за настройки контрола
        /// </summary>
        private void Отвязать_настройки_контролов(bool все_настройки)
        {
            Logger.Debug("Отвязать настройки контролов");
            // With все_настройки false, only Выбран_бит and Выбрано_значение lose their bindings.
            // With true, every element from Настройки_контролов is cleared as well.
            if (все_настройки)
            {
                foreach (var item in Настройки_контролов())
                {
                    if (item is not null)
                        BindingOperations.ClearAllBindings(item);
                }
            }

            if (Выбран_бит is not null)
                BindingOperations.ClearAllBindings(Выбран_бит);
            if (Выбрано_значение is not null)
                BindingOperations.ClearAllBindings(Выбрано_значение);
        }

        /// <summary>
        /// Метод возвращает привязанный к слайдеру контрол
        /// </summary>
        private Класс_контрола Слайдер(object sender)
        {
            object? tag;
            // The Slider is looked for as the fifth ancestor of the Thumb (Track, then three more
            // parents, then Slider). If the template nests differently, the cast yields null and
            // the method returns null.
            if (sender is Thumb && Данные.Контролы_пульта is not null && Данные.Контролы_пульта.Count > 0)
            {
                var track = VisualTreeHelper.GetParent((Thumb)sender);
                if (track is not null)
                {
                    var slider = VisualTreeHelper.GetParent(track);
                    if (slider is not null)
                    {
                        var sldr = VisualTreeHelper.GetParent(slider);
                        if (sldr is not null)
                        {
                            var sldrr = VisualTreeHelper.GetParent(sldr);
                            if (sldrr is not null)
                            {
                                tag = (VisualTreeHelper.GetParent(sldrr) as Slider)?.Tag;

                                if (tag is null) return null;

                                // The Slider's Tag is compared as a string with each control's
                                // Тэг, and the first match wins. A Tag with no match gives null.
                                return Данные.Контролы_пульта.FirstOrDefault((контрол) => контрол is not null && контрол.Тэг == tag.ToString());
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Событие завершения перетаскивания слайдера
        /// возвращается прежнее состояние чтения, которое было до перетаскивания
        /// </summary>
        private void Новая_кнопка_пульта_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var контрол = Слайдер(sender);

            if (контрол is not null)
            {
                // The Thumb's Tag holds the read flag stored in DragStarted. If it is not a bool,
                // nothing is restored.
                var tag = (sender as Thumb)?.Tag;
                if (tag is bool)
                {
                    var flag = (bool)tag;
                    if (контрол.Параметры_контрола is not null && контрол.Параметры_контрола.Count > 0)
                    {
                        var параметрКонтрола = контрол.Параметры_контрола[0];
                        if (параметрКонтрола != null)
                        {
                            // Only the control's first parameter gets its flag back, which mirrors
                            // DragStarted.
                            параметрКонтрола.Разрешено_чтение = flag;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Начало перетаскивания слайдера
        /// Текущее состояние чтения сохраняется в Tag ползунка
        /// На время перетаскивания чтение параметра запрещается
        /// </summary>
        private void Новая_кнопка_пульта_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            var контрол = Слайдер(sender);

            if (контрол is not null)
            {
                var tag = sender as Thumb;
                if (tag is not null)
                {
                    // A control with no parameters, or with a null first parameter, leaves the
                    // Thumb's Tag unwritten here.
                    var parameters = контрол.Параметры_контрола;
                    if (parameters != null && parameters.Count > 0) {
                        var параметр = контрол.Параметры_контрола[0];
                        if (параметр is not null)
                        {
                            // сохраняется в Tag текущее состояние чтения
                            tag.Tag = параметр.Разрешено_чтение;

                            // тем временем эта настройка переводится в запрещённый режим
                            параметр.Разрешено_чтение = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the slider is null, has no applied template, or its PART_Track is not
        /// a Track.
        /// </summary>
        private static Thumb GetThumb(Slider slider)
        {
            return slider?.Template?.FindName("PART_Track", slider) is Track track ? track.Thumb : null;
        }

		/// <summary>
		///     Метод добавляет на пульт новую вкладку
		/// </summary>
		/// <param name="защищена">Вкладка защищена от переименования,копирования и удаления</param>
		private TabItem Новая_вкладка(string Название, bool защищена, bool режим_просмотра, TabClass tabClassItem = null)
		{
			//контекстное меню вкладки
			var canvasContextMenu = new ContextMenu();
			// The menu items come from separate factory methods. Only the view-mode item depends
			// on an argument, режим_просмотра.
			canvasContextMenu.Items.Add(NewElementRelocateTabToRigth());
			canvasContextMenu.Items.Add(NewElementRelocateTabToLeft());
			canvasContextMenu.Items.Add(new Separator());
			canvasContextMenu.Items.Add(Новый_элемент_вкладка_в_режиме_просмотра(режим_просмотра));
			canvasContextMenu.Items.Add(Новый_элемент_переименовать_вкладку());
			canvasContextMenu.Items.Add(Новый_элемент_удалить_вкладку());

			//создается заголовок
			var tabItem = new TabItem();
			// Number equals the current item count of Вкладки_пульта, for example 3 when three
			// tabs exist. Each tab gets a fresh Guid and an empty GroupGuid.
			var tabClass = new TabClass
			{
				Название_вкладки = Название,
				Защищена = защищена,
				Режим_просмотра = режим_просмотра,
				Number = Вкладки_пульта!.Items.Count,
				Guid = Guid.NewGuid(),
				GroupGuid = Guid.Empty
			};
            // A supplied tabClassItem replaces the built TabClass entirely, keeping its own name,
            // flags and Guid. In that case only Название, for the header, and режим_просмотра, for
            // the menu item, still have an effect.
            if (tabClassItem is not null)
            {
                tabClass = tabClassItem;
            }
            // The TabClass is recorded in _tabs, but the returned TabItem is not added to
            // Вкладки_пульта here.
            _tabs.Add(tabClass);
            tabItem.Header = Название;
			tabItem.ContextMenu = canvasContextMenu;
			return tabItem;
		}

		/// <summary>
		///     метод инициализирует настройки нового контрола пульта
		/// </summary>
		private Класс_контрола? InitializeControl(string signature, string title, Тип_контрола type, double height, double width, Color color, double x, double y)
		{
			//проверка на ноль
			if (string.IsNullOrWhiteSpace(signature) || string.IsNullOrWhiteSpace(title) || double.IsNaN(height) || double.IsNaN(width) || рандом is null || Вкладки_пульта is null) return null;

            // r lies in 0..999 and is appended to the current tick count to form Тэг. For example,
            // ticks ending in ...123 and r 42 give ...12342, the string that Слайдер later matches
            // against a Slider's Tag.
            var r = рандом.Next(0, 1000);
            // Font size is 12 for Фазовый_портрет, Слайдер and График, and 18 otherwise. Тумблер
            // takes "Состояние 2" as Подпись in place of signature. Системная_команда and
            // Ключи_Excel get Guid.Empty as TabGuid, while every other type is tied to the
            // selected tab. Индекс_текущего_параметра -1 means no parameter is selected, which the
            // checkbox handler rejects.
            return new Класс_контрола(type)
			{
                Наименование = MainWindow.Новое_название_контрола(title, Данные.Контролы_пульта),
				Название = "",
				Высота = height,
				Ширина = width,
				Угол_поворота = 0,
				Позиция_x = x,
				Позиция_y = y,
				Привязка_к_сетке = true,
				Тип = type,
                Тип_шрифта = new System.Windows.Media.FontFamily("Segoe UI"),
                Размер_шрифта = ((type == Тип_контрола.Фазовый_портрет) || (type == Тип_контрола.Слайдер) || (type == Тип_контрола.График)) ? 12 : 18,
				ControlTextAlignment = TextAlignment.Center,
                Тэг = DateTime.Now.Ticks.ToString() + r.ToString(),
				Кнопка = title,
				Цвет = new SolidColorBrush(color),
				Цвет_2 = new SolidColorBrush(Colors.Yellow),
				Подпись = type == Тип_контрола.Тумблер ? "Состояние 2" : signature,
				Подпись_2 = "Состояние 1",
				TabGuid = type == Тип_контрола.Системная_команда || type == Тип_контрола.Ключи_Excel? Guid.Empty : _selectTab.Guid,
                Параметры_контрола = new ObservableCollection<Класс_параметра_пульта>(),
				Индекс_текущего_параметра = -1,
                Сохраняемое_название_шрифта = "Segoe UI",
                Текстовый_индикатор = Тип_текстового_индикатора.Параметр,
                Текст_прогресса = Отображение_прогресса.Не_отображать,
				Количество_знаков_после_запятой = 5,
			};
		}

        /// <summary>
        /// Обработчик нажатия кнопки вставить контрол пульта
        /// </summary>
        private void Кнопка_контрол_вставить()
        {
			Logger.Debug("Кнопка вставить контрол пульта");
            if (Данные.Контролы_пульта != null)
            {
				// Pasting happens only when the selected area holds a List<Класс_контрола>. Every
				// existing non-null control is deselected before the copies are added. In all
				// other cases, including a null Контролы_пульта, a warning is logged.
				if (Данные.Выделенная_область_пульта?.Контролы_для_вставки is List<Класс_контрола> контролы)
				{
					foreach (var item in from t in Данные.Контролы_пульта where t != null select t)
					{
						item.Выделенный = false;
					}
                    Добавить_на_форму_копии_контролов(контролы);
                    return;
				}
            }
            Logger.Warn("Отсутствуют контролы для вставки");
        }

		/// <summary>
		///     Обработка выделения контролов пульта
		/// </summary>
        private void Button_control_highlight()
        {
            if (Данные.Контролы_пульта == null || Вкладки_пульта == null)
                return;

            // The service receives the selected tab's Guid, or null when no tab is selected.
            // Afterwards, Данные.Текущий_контрол decides whether the property panel is filled and
            // enabled or reset.
            _dashboardSelectionService.SelectAllVisible(_selectTab?.Guid);

            if (Данные.Текущий_контрол != null)
            {
                Задать_свойства_текущего_контрола();
                Синхронизировать_выделение_дерева_контролов();

                if (Поле_свойств_пульта != null)
                {
                    Поле_свойств_пульта.IsEnabled = true;
                }
            }
            else
            {
                // Without a current control, the same reset pair used by Control_revers_highlight
                // runs: panel settings first, then tree selection.
                Сбросить_настройки_текущего_контрола();
                Сбросить_выделение_дерева_контролов();
            }
        }

		/// <summary>
		///     Сбросить выделение всех контролов пульта
		/// </summary>
        private void Control_revers_highlight()
        {
            if (Данные.Контролы_пульта == null || Вкладки_пульта == null)
                return;

            // The service selection is cleared before the property panel and control tree are
            // reset.
            _dashboardSelectionService.ClearSelection();
            Сбросить_настройки_текущего_контрола();
            Сбросить_выделение_дерева_контролов();
        }
	}
}
