/*
 * Helpers for the Пульт window that decide whether a control belongs to the tab selected in
 * Вкладки_пульта, frame a control in a group box whose border follows its Цвет, and defer
 * control-tree rebuilds through the shared _приостановка_дерева_контролов counter and
 * _дерево_контролов_устарело flag.
 */
using MViewer.Классы.Пульт;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace MViewer
{
	public partial class Пульт : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// The ordinal comparer makes lookups exact and case-sensitive, so a property name must
		/// match one of these spellings character for character.
		/// </summary>
		private static readonly HashSet<string> MultiSelectionMirroredProperties = new HashSet<string>(StringComparer.Ordinal)
		{
			"Название", "Подпись", "Подпись_2", "Угол_поворота", "Тип_шрифта", "Размер_шрифта", "ControlTextAlignment", "Привязка_к_сетке", "Цвет", "Цвет_2",
			"Цвет_сетки", "Отображать_сетку", "Ограничение_времени_графика", "Минимум", "Максимум", "Вертикальный", "Шаг_кнопок", "Цена_деления", "Количество_знаков_после_запятой",
			"Макс_прямое", "Нейтральное", "Макс_обратное", "Формат_изображения"
		};

		private FrameworkElement Рамка_группы_контрола(Класс_контрола control)
		{
			string text = control?.Тэг;
			// A null control or a control without a Тэг gets no frame; otherwise the tag text
			// picks the group-box pattern.
			if (text == null)
			{
				return null;
			}

			GroupBox groupBox = ReturnGroupBoxPattern(text);
			if (groupBox == null)
			{
				return groupBox;
			}

			((FrameworkElement)groupBox).SetBinding((DependencyProperty)Control.BorderBrushProperty, (BindingBase)ControlPropertiesBinding(control, "Цвет", BindingMode.OneWay, null));
			return groupBox;
		}

		private bool Контрол_на_текущей_вкладке(Класс_контрола item)
		{
			// A negative Вкладка puts the control on every tab, and with no tabs at all every
			// non-null control counts; e.g. Вкладка -1 passes for any SelectedIndex.
			return item != null && (((ItemCollection)Вкладки_пульта.Items).Count == 0 || item.Вкладка == ((Selector)Вкладки_пульта).SelectedIndex || item.Вкладка < 0);
		}

		private bool Вкладка_выбрана(TabClass t)
		{
			return t.Number == ((Selector)Вкладки_пульта).SelectedIndex;
		}

		private sealed class Возобновление_дерева_контролов : IDisposable
		{
			private Пульт _пульт;

			public Возобновление_дерева_контролов(Пульт пульт)
			{
				_пульт = пульт;
			}

			public void Dispose()
			{
				if (_пульт == null)
				{
					return;
				}
				Пульт пульт = _пульт;
				// Clearing _пульт first makes a second Dispose do nothing, so each instance lowers
				// the counter only once.
				_пульт = null;
				Пульт владелец = пульт;
				int приостановка_дерева_контролов = владелец._приостановка_дерева_контролов - 1;
				владелец._приостановка_дерева_контролов = приостановка_дерева_контролов;
				// The rebuild waits until the counter reaches zero or below and runs only if the
				// tree was marked stale meanwhile; the flag is reset before rebuilding.
				if (приостановка_дерева_контролов <= 0 && пульт._дерево_контролов_устарело)
				{
					пульт._дерево_контролов_устарело = false;
					пульт.Обновить_дерево_контролов();
				}
			}
		}

		private sealed class Фильтр_по_тэгу
		{
			public object tag;

			internal bool Совпадает(Класс_контрола control)
			{
				// Matching compares Тэг with the stored tag's ToString text.
				return control != null && control.Тэг == tag.ToString();
			}
		}
	}
}
