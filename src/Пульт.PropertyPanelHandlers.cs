/*
 * Runs the property panel of the console window. It loads audio files into indicator states,
 * records before-and-after values of controls for undo, reorders tabs by buttons or drag and drop,
 * sets text and selection alignment, binds the bit-group editors and groups the radio buttons. The
 * angle, label, size, width, height and position edits share one pattern: GotFocus copies the
 * current value of each selected control into its Old… field, and LostFocus sends every control
 * whose Old… field differs from a sentinel to _undoRedoService and then restores the sentinel.
 * GotFocus must therefore run before the matching LostFocus for an edit to be recorded. Tab moves
 * keep the Number of each entry in _tabs in step with the item order of Вкладки_пульта.
 */
using MViewer.Классы;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using OxyPlot;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Пульт.xaml
    /// </summary>
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a file dialog limited to audio files. The filter has three description/pattern
        /// pairs, so the user can list .mp3 and .wav together or either type alone. AddExtension
        /// makes the dialog append the default extension when a typed name has none.
        /// </summary>
        private static System.Windows.Forms.OpenFileDialog Новый_диалог_выбора_аудиофайла()
        {
            System.Windows.Forms.OpenFileDialog собиратель_путей = new();
            собиратель_путей.Title = "Выбрать файл";
            собиратель_путей.Filter = "Аудиофайлы (*.mp3;*.wav)|*.mp3;*.wav|*.mp3|*.mp3|*.wav|*.wav";
            собиратель_путей.AddExtension = true;
            собиратель_путей.FileName = "";
            return собиратель_путей;
        }

        /// <summary>
        /// Reads the whole file into the state's sound bytes. A null state, a blank path or a file
        /// that is not there leaves the state unchanged and shows no message, so callers that want
        /// feedback must check first.
        /// </summary>
        private void Применить_аудиофайл_к_состоянию(Состояние_индикатора состояние, string путь)
        {
            if (состояние == null) return;
            if (string.IsNullOrWhiteSpace(путь)) return;
            if (!File.Exists(путь)) return;
            состояние.Байты_звука = File.ReadAllBytes(путь);
        }

        /// <summary>
        /// Shows the dialog modally and goes on only after OK, so a cancel returns silently. A
        /// blank or vanished path gets a message box owned by this window. The using block disposes
        /// the dialog on every return path.
        /// </summary>
        private void Выбрать_аудиофайл(Состояние_индикатора состояние)
        {
            using (System.Windows.Forms.OpenFileDialog собиратель_путей = Новый_диалог_выбора_аудиофайла())
            {
                if (собиратель_путей == null || собиратель_путей.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                if (string.IsNullOrWhiteSpace(собиратель_путей.FileName))
                {
                    System.Windows.MessageBox.Show(this, "Файл не выбран", "Пульт");
                    return;
                }
                if (!File.Exists(собиратель_путей.FileName))
                {
                    System.Windows.MessageBox.Show(this, "Файл не существует", "Пульт");
                    return;
                }
                Применить_аудиофайл_к_состоянию(состояние, собиратель_путей.FileName);
            }
        }
        /// <summary>
        /// Stops and disposes the state's current player before the dialog opens, so the old sound
        /// ends even if the user then cancels. The null-conditional calls let a state that has no
        /// player pass through.
        /// </summary>
        private void Подобрать_звук_состояния(Состояние_индикатора состояние)
        {
            if (состояние == null) return;
            состояние.Проигрыватель?.Stop();
            состояние.Проигрыватель?.Dispose();
            Выбрать_аудиофайл(состояние);
        }

        /// <summary>
        /// Resolves the state by index inside the current parameter of the current control, and
        /// returns quietly on any null or out-of-range step. For example, with
        /// Индекс_текущего_параметра 2 and three parameters, parameters[2] is used, and a state
        /// index of 4 when that parameter has three states returns before any dialog opens.
        /// </summary>
        private void Подобрать_звук_состояния_параметра_контрола(int индекс_состояния)
        {
            if (индекс_состояния < 0) return;
            ObservableCollection<Класс_параметра_пульта> параметры = Классы.Приложение.Данные.Текущий_контрол?.Параметры_контрола;
            if (параметры == null) return;
            if (Классы.Приложение.Данные.Текущий_контрол.Индекс_текущего_параметра < 0) return;
            if (параметры.Count <= Классы.Приложение.Данные.Текущий_контрол.Индекс_текущего_параметра) return;
            ObservableCollection<Состояние_индикатора> состояния = параметры[Классы.Приложение.Данные.Текущий_контрол.Индекс_текущего_параметра]?.Состояния_индикатора;
            if (состояния == null) return;
            if (состояния.Count <= индекс_состояния) return;
            Подобрать_звук_состояния(состояния[индекс_состояния]);
        }

        /// <summary>
        /// The five play buttons map the visible state numbers 1 to 5 to zero-based indices 0 to 4
        /// for the shared playback method.
        /// </summary>
        private void Состояние_1_играть_Click(object sender, RoutedEventArgs e)
        {
            Проиграть_состояние_текущего_параметра_контрола(0);
        }

        private void Состояние_2_играть_Click(object sender, RoutedEventArgs e)
        {
            Проиграть_состояние_текущего_параметра_контрола(1);
        }

        private void Состояние_3_играть_Click(object sender, RoutedEventArgs e)
        {
            Проиграть_состояние_текущего_параметра_контрола(2);
        }

        private void Состояние_4_играть_Click(object sender, RoutedEventArgs e)
        {
            Проиграть_состояние_текущего_параметра_контрола(3);
        }

        private void Состояние_5_играть_Click(object sender, RoutedEventArgs e)
        {
            Проиграть_состояние_текущего_параметра_контрола(4);
        }

        /// <summary>
        /// The five browse buttons use the same 1-to-5 to 0-to-4 mapping, passing the index to the
        /// state lookup above.
        /// </summary>
        private void Состояние_1_обзор_Click(object sender, RoutedEventArgs e)
        {
            Подобрать_звук_состояния_параметра_контрола(0);
        }
        private void Состояние_2_обзор_Click(object sender, RoutedEventArgs e)
        {
            Подобрать_звук_состояния_параметра_контрола(1);
        }

        private void Состояние_3_обзор_Click(object sender, RoutedEventArgs e)
        {
            Подобрать_звук_состояния_параметра_контрола(2);
        }

        private void Состояние_4_обзор_Click(object sender, RoutedEventArgs e)
        {
            Подобрать_звук_состояния_параметра_контрола(3);
        }

        private void Состояние_5_обзор_Click(object sender, RoutedEventArgs e)
        {
            Подобрать_звук_состояния_параметра_контрола(4);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name. It does nothing when no handler is
        /// subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Snapshots the angle of each selected control. ToList fixes the set before the loop
        /// writes to the controls.
        /// </summary>
        private void Угол_поворота_контрола_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldAngle = item.Угол_поворота;
            }
        }

        /// <summary>
        /// The filter tests the sentinel -1 rather than the selection, so every control that still
        /// holds an old angle goes to the undo service. Resetting to -1 afterwards makes the next
        /// focus cycle start clean.
        /// </summary>
        private void Угол_поворота_контрола_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldAngle != -1).ToList();
            _undoRedoService.RegisterChangedAngle(filterList);
            foreach (var item in filterList)
            {
                item.OldAngle = -1;
            }
        }

        /// <summary>
        /// Snapshots the label of each selected control so that the later LostFocus can register
        /// the text change.
        /// </summary>
        private void Подпись_тумблера_2_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldLabel = item.Подпись;
            }
        }

        /// <summary>
        /// For labels the sentinel is the empty string. Every control whose OldLabel is not empty
        /// is registered and then reset to empty.
        /// </summary>
        private void Подпись_тумблера_2_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldLabel != "").ToList();
            _undoRedoService.RegisterChangedText(filterList);
            foreach (var item in filterList)
            {
                item.OldLabel = "";
            }
        }

        /// <summary>
        /// Snapshots the font size of each selected control.
        /// </summary>
        private void Размер_шрифта_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldFontSize = item.Размер_шрифта;
            }
        }
        /// <summary>
        /// Font size changes use the -1 sentinel and go through the same undo registration as
        /// font-family changes.
        /// </summary>
        private void Размер_шрифта_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldFontSize != -1).ToList();
            _undoRedoService.RegisterChangedFont(filterList);
            foreach (var item in filterList)
            {
                item.OldFontSize = -1;
            }
        }

        /// <summary>
        /// No focus snapshot happens here. A control is registered only if it is selected, has an
        /// OldFont, and that OldFont's Source differs from the current family. For example, an
        /// OldFont of Arial with a current family of Arial is skipped and keeps its OldFont. When
        /// nothing qualifies, nothing is registered.
        /// </summary>
        private void Тип_шрифта_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта
                .Where(c => c.Выделенный && c.OldFont != null && c.OldFont.Source != c.Тип_шрифта.Source).ToList();
            if (filterList.Count > 0)
            {
                _undoRedoService.RegisterChangedFont(filterList);
                foreach (var item in filterList)
                {
                    item.OldFont = null;
                }
            }
        }

        /// <summary>
        /// Snapshots the width of each selected control.
        /// </summary>
        private void Ширина_контрола_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldWidth = item.Ширина;
            }
        }
        /// <summary>
        /// Width and height both go to RegisterChangedSize, and each uses its own -1 sentinel.
        /// </summary>
        private void Ширина_контрола_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldWidth != -1).ToList();
            _undoRedoService.RegisterChangedSize(filterList);
            foreach (var item in filterList)
            {
                item.OldWidth = -1;
            }
        }

        /// <summary>
        /// Snapshots the height of each selected control into OldHeigth.
        /// </summary>
        private void Высота_контрола_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldHeigth = item.Высота;
            }
        }

        /// <summary>
        /// Registers a size change for every control whose OldHeigth is not -1, then restores the
        /// sentinel.
        /// </summary>
        private void Высота_контрола_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldHeigth != -1).ToList();
            _undoRedoService.RegisterChangedSize(filterList);
            foreach (var item in filterList)
            {
                item.OldHeigth = -1;
            }
        }

        /// <summary>
        /// Snapshots the X position of each selected control.
        /// </summary>
        private void Позиция_x_контрола_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldX = item.Позиция_x;
            }
        }

        /// <summary>
        /// X and Y both go to RegisterChangedPosition, and each is reset to -1 afterwards.
        /// </summary>
        private void Позиция_x_контрола_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldX != -1).ToList();
            _undoRedoService.RegisterChangedPosition(filterList);
            foreach (var item in filterList)
            {
                item.OldX = -1;
            }
        }

        /// <summary>
        /// Snapshots the Y position of each selected control.
        /// </summary>
        private void Позиция_y_контрола_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in Классы.Приложение.Данные.Контролы_пульта.Where(c => c.Выделенный).ToList())
            {
                item.OldY = item.Позиция_y;
            }
        }

        /// <summary>
        /// Registers a position change for every control whose OldY is not -1, then restores the
        /// sentinel.
        /// </summary>
        private void Позиция_y_контрола_LostFocus(object sender, RoutedEventArgs e)
        {
            List<MViewer.Классы.Пульт.Класс_контрола> filterList = Классы.Приложение.Данные.Контролы_пульта.Where(c => c.OldY != -1).ToList();
            _undoRedoService.RegisterChangedPosition(filterList);
            foreach (var item in filterList)
            {
                item.OldY = -1;
            }
        }

        /// <summary>
        /// Copies the current control's font size and family to every control on the console, the
        /// current one included. No undo entry is made here.
        /// </summary>
        private void ForAll_Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (MViewer.Классы.Пульт.Класс_контрола item in Классы.Приложение.Данные.Контролы_пульта)
            {
                item.Размер_шрифта = Классы.Приложение.Данные.Текущий_контрол.Размер_шрифта;
                item.Тип_шрифта = Классы.Приложение.Данные.Текущий_контрол.Тип_шрифта;
            }
        }

        /// <summary>
        /// Does nothing when there are fewer than two tabs or when the first tab is already
        /// selected.
        /// </summary>
        private void TabToLeftClick(object sender, RoutedEventArgs e)
        {
            ItemCollection items = Вкладки_пульта.Items;
            if (items == null || items.Count <= 1) return;
            if (Вкладки_пульта.SelectedIndex == 0) return;
            MovingOneStepTab(true);
        }

        /// <summary>
        /// Does nothing when there are fewer than two tabs or when the last tab is already
        /// selected.
        /// </summary>
        private void TabToRightClick(object sender, RoutedEventArgs e)
        {
            ItemCollection items = Вкладки_пульта.Items;
            if (items == null || items.Count <= 1) return;
            if (Вкладки_пульта.SelectedIndex == items.Count - 1) return;
            MovingOneStepTab(false);
        }

        /// <summary>
        /// Swaps the selected tab with its neighbour. For example, with three tabs, selected index
        /// 1 and toLeft, step is -1: the entry numbered 1 becomes 0, the entry numbered 0 becomes
        /// 1, and the item moves from 1 to 0 and is selected. Both Guids are taken before either
        /// Number changes, because after the first assignment two entries would share a Number.
        /// First throws if _tabs has no entry with Number pos or pos + step.
        /// </summary>
        private void MovingOneStepTab(bool toLeft)
        {
            int step = toLeft ? -1 : 1;
            TabItem currTab = (TabItem)Вкладки_пульта.SelectedItem;
            int pos = Вкладки_пульта.SelectedIndex;
            var selectId = _tabs.First(t => t.Number == pos).Guid;
            var swapId = _tabs.First(t => t.Number == (pos + step)).Guid;


            _tabs.First(t => t.Guid == selectId).Number = pos + step;
            _tabs.First(t => t.Guid == swapId).Number = pos;
            // The parent tab control is handed to the undo service together with the tab and its
            // old and new indices.
            TabControl tabControl = (TabControl)currTab.Parent;
            Вкладки_пульта.Items.RemoveAt(pos);
            Вкладки_пульта.Items.Insert(pos + step, currTab);
            Вкладки_пульта.SelectedIndex = pos + step;
            _undoRedoService.RegisterChangedPositionTab(currTab, pos, tabControl, pos + step);
            Обновить_дерево_контролов();
        }

        /// <summary>
        /// Starts a drag carrying the TabItem itself while the left button is held during a mouse
        /// move. DoDragDrop blocks until the drop or cancel completes.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TabItem tabItem = e.Source as TabItem;
            if (tabItem == null) return;
            if (System.Windows.Input.Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                DragDrop.DoDragDrop(tabItem, tabItem, System.Windows.DragDropEffects.All);
        }

        /// <summary>
        /// Acts only when a different TabItem is dropped onto a tab inside a TabControl. Here
        /// targetIndex holds the dragged tab's index and sourceIndex the drop target's index. The
        /// undo entry is registered before the move, with the indices in that order.
        /// </summary>
        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            TabItem tabItemTarget = e.Source as TabItem;
            if (tabItemTarget != null)
            {
                if (e.Data.GetData(typeof(TabItem)) is TabItem tabItemSource && !tabItemTarget.Equals(tabItemSource))
                {
                    TabControl tabControl = tabItemTarget.Parent as TabControl;
                    if (tabControl != null)
                    {
                        int targetIndex = tabControl.Items.IndexOf(tabItemSource);
                        int sourceIndex = tabControl.Items.IndexOf(tabItemTarget);
                        _undoRedoService.RegisterChangedPositionTab(tabItemSource, targetIndex, tabControl, sourceIndex);
                        ChangePositionTabItem(tabItemSource, tabControl, targetIndex, sourceIndex);
                        Обновить_дерево_контролов();
                    }
                }
            }
        }


        /// <summary>
        /// Removes the tab whose header text matches the source's header, then inserts the source
        /// at targetIndex. It renumbers _tabs only across the affected range, matching each header
        /// text to Название_вкладки. For example, oldIndex 3 and targetIndex 1 renumber positions 1
        /// to 3, because the tabs that were at 1 and 2 each shift right by one. Headers must be
        /// unique and must each match an entry, or First throws.
        /// </summary>
        public void ChangePositionTabItem(TabItem tabItemSource, TabControl tabControl, int oldIndex, int targetIndex)
        {
            TabItem item = tabControl.Items.OfType<TabItem>().FirstOrDefault(item => item.Header.ToString() == tabItemSource.Header.ToString());
            tabControl.Items.Remove(item);
            tabControl.Items.Insert(targetIndex, tabItemSource);
            int startIndex = oldIndex < targetIndex ? oldIndex : targetIndex;
            int endIndex = oldIndex < targetIndex ? targetIndex : oldIndex;
            for (int i = startIndex; i <= endIndex; i++)
            {
                string title = ((TabItem)Вкладки_пульта.Items[i]).Header.ToString();
                _tabs.First(t => t.Название_вкладки == title).Number = i;
            }
            tabItemSource.IsSelected = true;
        }

#region Text_Alignment
        /// <summary>
        /// Each alignment button writes one TextAlignment value to the current control.
        /// </summary>
        private void Text_Alignment_Left_Button_Click(object sender, RoutedEventArgs e)
        {
            Классы.Приложение.Данные.Текущий_контрол.ControlTextAlignment = TextAlignment.Left;
        }

        private void Text_Alignment_Center_Button_Click(object sender, RoutedEventArgs e)
        {
            Классы.Приложение.Данные.Текущий_контрол.ControlTextAlignment = TextAlignment.Center;
        }

        private void Text_Alignment_Right_Button_Click(object sender, RoutedEventArgs e)
        {
            Классы.Приложение.Данные.Текущий_контрол.ControlTextAlignment = TextAlignment.Right;
        }

        private void Text_Alignment_Justify_Button_Click(object sender, RoutedEventArgs e)
        {
            Классы.Приложение.Данные.Текущий_контрол.ControlTextAlignment = TextAlignment.Justify;
        }
#endregion

#region Выравнивание выбранных элементов

        /// <summary>
        /// Each button passes one SelectionAlignment value to the shared method that aligns the
        /// selected controls.
        /// </summary>
        private void AlignSelectedControls_Left_Click(object sender, RoutedEventArgs e)
        {
            Применить_выравнивание_выбранных_контролов(SelectionAlignment.Left);
        }

        private void AlignSelectedControls_HorizontalCenter_Click(object sender, RoutedEventArgs e)
        {
            Применить_выравнивание_выбранных_контролов(SelectionAlignment.HorizontalCenter);
        }

        private void AlignSelectedControls_Right_Click(object sender, RoutedEventArgs e)
        {
            Применить_выравнивание_выбранных_контролов(SelectionAlignment.Right);
        }

        private void AlignSelectedControls_Top_Click(object sender, RoutedEventArgs e)
        {
            Применить_выравнивание_выбранных_контролов(SelectionAlignment.Top);
        }

        private void AlignSelectedControls_VerticalCenter_Click(object sender, RoutedEventArgs e)
        {
            Применить_выравнивание_выбранных_контролов(SelectionAlignment.VerticalCenter);
        }

        private void AlignSelectedControls_Bottom_Click(object sender, RoutedEventArgs e)
        {
            Применить_выравнивание_выбранных_контролов(SelectionAlignment.Bottom);
        }
#endregion
#region Битовые группы

        /// <summary>
        /// Limits the bit selector to valid element indices. Minimum is always 0, and with 8
        /// elements Maximum becomes 7. With no elements the old Maximum stays.
        /// </summary>
        private void Установить_максимум_минимум_для_выбранного_бита()
        {
            if (Выбранный_бит == null) return;
            Выбранный_бит.Minimum = 0;
            ObservableCollection<Элемент_битовой_группы> элементы = Классы.Приложение.Данные.Текущий_контрол?.Элементы_битовой_группы;
            if (элементы == null || элементы.Count <= 0) return;
            Выбранный_бит.Maximum = элементы.Count - 1;
        }

        /// <summary>
        /// Binds the selector's value to the current group element through Индекс_бита_Converter,
        /// with the current control as the converter parameter. The binding comes from
        /// Биндинг_элементов_битовой_группы with an empty first argument, and a null result leaves
        /// the old binding in place.
        /// </summary>
        private void Привязка_индекса_выбранного_бита(Элемент_битовой_группы текущая_группа)
        {
            if (Выбранный_бит == null) return;
            Binding индекс_бита = Биндинг_элементов_битовой_группы("", текущая_группа);
            if (индекс_бита == null) return;
            индекс_бита.ConverterParameter = Классы.Приложение.Данные.Текущий_контрол;
            индекс_бита.Converter = new Индекс_бита_Converter();
            Выбранный_бит.SetBinding(Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty, индекс_бита);
        }

        /// <summary>
        /// Binds the index selector, sets its range, then binds the check box and the name box to
        /// the same current element. The whole step is skipped when the current control has no
        /// current bit-group element.
        /// </summary>
        public void Привязка_битов_битовой_группы()
        {
            Элемент_битовой_группы текущая_группа = MViewer.Классы.Приложение.Данные.Текущий_контрол?.Текущий_элемент_битовой_группы;
            if (текущая_группа == null) return;
            Привязка_индекса_выбранного_бита(текущая_группа);
            Установить_максимум_минимум_для_выбранного_бита();
            Чек_в_группе?.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, Биндинг_элементов_битовой_группы("", текущая_группа));
            Название_бита?.SetBinding(System.Windows.Controls.TextBox.TextProperty, Биндинг_элементов_битовой_группы("", текущая_группа));
        }
#endregion

        /// <summary>
        /// Returns the text indicator's three source radio buttons in a fixed order: parameter,
        /// system date, system time. A new array is built on each call.
        /// </summary>
        private System.Windows.DependencyObject[] Радио_кнопки_текстового_индикатора()
        {
            return new System.Windows.DependencyObject[3]
            {
                Радио_параметр,
                Радио_системная_дата,
                Радио_системное_время
            };
        }

        /// <summary>
        /// Returns the progress bar's three display radio buttons in a fixed order, in a new array
        /// on each call.
        /// </summary>
        private System.Windows.DependencyObject[] Радио_кнопки_прогрессбара()
        {
            return new System.Windows.DependencyObject[3]
            {
                Радио_прогресс,
                Радио_значение_прогресс,
                Радио_проценты_прогресс,
            };
        }

        /// <summary>
        /// Returns the animation's three mode radio buttons in a fixed order: fixed rate, parameter
        /// position, parameter rate.
        /// </summary>
        private System.Windows.DependencyObject[] Радио_кнопки_анимации()
        {
            return new System.Windows.DependencyObject[3]
            {
                Радио_фикс_частота,
                Радио_параметр_позиция,
                Радио_параметр_частота,
            };
        }
    }
}
