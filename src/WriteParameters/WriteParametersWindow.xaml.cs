/*
 * Lets the user tick parameters of a device in a tree and write either their current or factory
 * values, then shows which ones failed. The constructor builds WriteSelectionNode roots from the
 * device branches, flattens them into a list of leaves and watches each leaf's check state to keep
 * the selected count and the Write button in step. A write runs through the device's
 * Чтение_запись_всего object: OnWriteClick subscribes to its Completed event, then calls the
 * injected start delegate, and OnWriteCompleted unsubscribes and marks each ticked leaf as
 * succeeded or failed. A non-null _writeState is the single flag for "writing in progress"; it
 * locks the selection, swaps Write for Stop and blocks closing the window until the write ends.
 */
using MViewer.Themes;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MViewer.WriteParameters
{
	/// <summary>
	/// Interaction logic for WriteParametersWindow.xaml
	/// </summary>
	public partial class WriteParametersWindow : ViewerWindow
	{
		/// <summary>
		/// Bound from the view to lock the check boxes while a write is running; it is set only
		/// through SetWritingState.
		/// </summary>
		public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
			nameof(IsEditable), typeof(bool), typeof(WriteParametersWindow), new PropertyMetadata(true));

		private readonly Устройство _device;
		private readonly WriteValueSource _source;
		private readonly Func<ISet<Классы.Устройство.Параметр.Parameter>, bool> _startWrite;
		private readonly Action _stopWrite;
		private readonly IReadOnlyList<WriteSelectionNode> _roots;
		private readonly List<WriteSelectionNode> _leaves;
		/// <summary>
		/// Non-null exactly between subscribing to Completed and unsubscribing, which is what
		/// IsWriting reports.
		/// </summary>
		private Чтение_запись_всего _writeState;
		/// <summary>
		/// Set when the user asks to stop, so a second request is ignored and the final summary can
		/// describe failures as stopped rather than as errors.
		/// </summary>
		private bool _stopRequested;

		public bool IsEditable
		{
			get { return (bool)GetValue(IsEditableProperty); }
			private set { SetValue(IsEditableProperty, value); }
		}

		private bool IsWriting
		{
			get { return _writeState != null; }
		}

		private string DeviceName
		{
			get { return string.IsNullOrWhiteSpace(_device.ViewName) ? _device.Название : _device.ViewName; }
		}

		public WriteParametersWindow(Устройство device, WriteValueSource source, Func<ISet<Классы.Устройство.Параметр.Parameter>, bool> startWrite, Action stopWrite)
		{
			_device = device ?? throw new ArgumentNullException(nameof(device));
			_source = source;
			_startWrite = startWrite ?? throw new ArgumentNullException(nameof(startWrite));
			_stopWrite = stopWrite ?? throw new ArgumentNullException(nameof(stopWrite));

			InitializeComponent();
			DataContext = this;

			_roots = WriteSelectionNode.Build(device.Ветви, source);
			// Leaves are every non-group node at any depth; only they carry the Parameter objects
			// that get written.
			_leaves = _roots.SelectMany(root => root.Descendants().Prepend(root)).Where(node => !node.IsGroup).ToList();
			foreach (WriteSelectionNode leaf in _leaves)
				leaf.PropertyChanged += OnLeafPropertyChanged;

			InitializeTexts();
			ParametersTreeView.ItemsSource = _roots;
			UpdateSelectionSummary();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (!IsWriting)
				return;

			// Closing is always cancelled during a write; answering Yes only requests a stop, and
			// the window stays open until the user closes it again after completion.
			e.Cancel = true;
			if (MessageBox.Show(this,
				"Запись ещё не завершена. Остановить запись?",
				Title,
				MessageBoxButton.YesNo,
				MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				StopWrite();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Detaches from the write state so a completion arriving after the window is gone does
			// not reach this handler.
			Unsubscribe();
			foreach (WriteSelectionNode leaf in _leaves)
				leaf.PropertyChanged -= OnLeafPropertyChanged;
			base.OnClosed(e);
		}

		private void InitializeTexts()
		{
			bool factory = _source == WriteValueSource.Factory;
			Title = factory ? "Запись заводских значений" : "Запись параметров";
			HeaderTitle.Content = DeviceName;
			HeaderDescription.Content = factory
				? "Отмеченные параметры получат заводские значения"
				: "Отмеченные параметры будут записаны в устройство с текущими значениями";

			// When there are leaves, the tree and selection buttons keep their default visibility;
			// only an empty list swaps in the placeholder text.
			if (_leaves.Count > 0)
				return;

			EmptyPlaceholder.Text = factory
				? "Нет параметров, для которых задано заводское значение и разрешена запись."
				: "Нет параметров со значением, доступных для записи. Сначала считайте или введите значения.";
			EmptyPlaceholder.Visibility = Visibility.Visible;
			ParametersTreeView.Visibility = Visibility.Collapsed;
			SelectionButtons.Visibility = Visibility.Collapsed;
		}

		private void OnLeafPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Skipped during a write because StatusText is bound to the progress value then, and
			// assigning its text would replace that binding.
			if (e.PropertyName == nameof(WriteSelectionNode.IsChecked) && !IsWriting)
				UpdateSelectionSummary();
		}

		private void UpdateSelectionSummary()
		{
			int selected = _leaves.Count(leaf => leaf.IsChecked == true);
			StatusText.Text = string.Format("Выбрано параметров: {0} из {1}", selected, _leaves.Count);
			WriteButton.IsEnabled = selected > 0;
		}

		private void SetAllChecked(bool value)
		{
			// Only roots are set here; the nodes are expected to pass the check state down to
			// their children, and each changed leaf then updates the summary.
			foreach (WriteSelectionNode root in _roots)
				root.IsChecked = value;
		}

		private void OnSelectAllClick(object sender, RoutedEventArgs e)
		{
			SetAllChecked(true);
		}

		private void OnSelectNoneClick(object sender, RoutedEventArgs e)
		{
			SetAllChecked(false);
		}

		private void OnWriteClick(object sender, RoutedEventArgs e)
		{
			// The set holds the Parameters of checked leaves only, so ticked groups contribute
			// through their leaves.
			var selected = new HashSet<Классы.Устройство.Параметр.Parameter>(
				_leaves.Where(leaf => leaf.IsChecked == true).Select(leaf => leaf.Parameter));
			if (selected.Count == 0)
				return;

			// Factory writes need an extra confirmation showing how many parameters will be
			// overwritten; ordinary writes start immediately.
			if (_source == WriteValueSource.Factory && MessageBox.Show(this,
				string.Format("Записать заводские значения в параметры ({0})?", selected.Count),
				Title,
				MessageBoxButton.YesNo,
				MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}

			Чтение_запись_всего writeState = _device.СчитатьЗаписатьВсё;
			if (writeState == null)
			{
				StatusText.Text = "Не удалось начать запись.";
				return;
			}

			// Clears the marks left by an earlier write so only this run's results are shown.
			foreach (WriteSelectionNode leaf in _leaves)
				leaf.State = WriteNodeState.None;

			_writeState = writeState;
			// Subscription happens before the start delegate is called, so a Completed raised
			// during that call is still handled.
			_writeState.Completed += OnWriteCompleted;
			_stopRequested = false;
			SetWritingState(true);

			bool started;
			try
			{
				started = _startWrite(selected);
			}
			catch (Exception ex)
			{
				LogService.Logger.Error($"Не удалось начать запись параметров. Исключение: {ex}");
				started = false;
			}
			// A false return or an exception both roll back the subscription and the writing-state
			// UI, leaving the selection intact for another attempt.
			if (!started)
			{
				Unsubscribe();
				SetWritingState(false);
				StatusText.Text = "Не удалось начать запись: проверьте подключение к устройству.";
			}
		}

		private void OnStopClick(object sender, RoutedEventArgs e)
		{
			StopWrite();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void StopWrite()
		{
			// No-op when idle or when a stop is already pending; the completion still arrives
			// later through OnWriteCompleted.
			if (!IsWriting || _stopRequested)
				return;

			_stopRequested = true;
			StopButton.IsEnabled = false;
			StatusText.Text = "Остановка после текущего параметра…";
			_stopWrite();
		}

		private void OnWriteCompleted(object sender, ReadWriteAllCompletedEventArgs e)
		{
			// The same object also reports read completions, which this window ignores.
			if (e.IsRead)
				return;
			e.Handled = true;
			// Unsubscribing first ends IsWriting, so the IsChecked changes below update the
			// summary; the status text and Write button set at the end then override it.
			Unsubscribe();

			var failed = new HashSet<Классы.Устройство.Параметр.Parameter>(e.FailedParameters);
			foreach (WriteSelectionNode leaf in _leaves.Where(leaf => leaf.IsChecked == true))
			{
				bool success = !failed.Contains(leaf.Parameter);
				leaf.State = success ? WriteNodeState.Success : WriteNodeState.Failed;
				// Failed leaves stay ticked so pressing Write again retries just them.
				leaf.IsChecked = !success;
			}

			foreach (WriteSelectionNode group in _roots.SelectMany(root => root.Descendants().Prepend(root))
				.Where(node => node.IsGroup))
			{
				// Groups already open stay open; closed ones open only when a descendant failed,
				// so failures are visible.
				group.IsExpanded = group.IsExpanded || group.Descendants().Any(node => node.State == WriteNodeState.Failed);
			}

			SetWritingState(false);
			WriteProgressBar.Visibility = Visibility.Visible;
			// For example 10 written with 3 failed gives 70 and "7 of 10"; a total of 0 shows 100
			// to avoid dividing by zero.
			WriteProgressBar.Value = e.TotalCount == 0 ? 100 : 100d * (e.TotalCount - failed.Count) / e.TotalCount;
			string result = string.Format("Записано: {0} из {1}", e.TotalCount - failed.Count, e.TotalCount);
			if (failed.Count > 0)
				result += _stopRequested
					? string.Format(". Не записано: {0} (запись остановлена)", failed.Count)
					: string.Format(". С ошибками: {0}", failed.Count);
			StatusText.Text = result;
			WriteButton.IsEnabled = failed.Count > 0;
		}

		private void SetWritingState(bool writing)
		{
			IsEditable = !writing;
			SelectionButtons.IsEnabled = !writing;
			WriteButton.Visibility = writing ? Visibility.Collapsed : Visibility.Visible;
			StopButton.Visibility = writing ? Visibility.Visible : Visibility.Collapsed;
			// Re-enables Stop on every state change, undoing the disable done by StopWrite for the
			// next run.
			StopButton.IsEnabled = true;
			CloseButton.IsEnabled = !writing;

			// Progress bindings are used only when the device exposes a progress object; otherwise
			// the bar stays hidden during the write.
			Прогресс_класс progress = writing ? _device.Прогресс : null;
			if (writing && progress != null)
			{
				progress.Значение = 0;
				WriteProgressBar.Visibility = Visibility.Visible;
				WriteProgressBar.SetBinding(RangeBase.ValueProperty,
					new Binding(nameof(Прогресс_класс.Значение)) { Source = progress, Mode = BindingMode.OneWay });
				StatusText.SetBinding(TextBlock.TextProperty,
					new Binding(nameof(Прогресс_класс.Значение)) { Source = progress, Mode = BindingMode.OneWay, StringFormat = "Запись… {0:0}%" });
			}
			else
			{
				BindingOperations.ClearBinding(WriteProgressBar, RangeBase.ValueProperty);
				BindingOperations.ClearBinding(StatusText, TextBlock.TextProperty);
				// OnWriteCompleted shows the bar again after this call with a fixed final
				// percentage.
				WriteProgressBar.Visibility = Visibility.Collapsed;
			}
		}

		private void Unsubscribe()
		{
			// Safe to call more than once; clearing _writeState is what makes IsWriting false.
			if (_writeState == null)
				return;
			_writeState.Completed -= OnWriteCompleted;
			_writeState = null;
		}
	}
}
