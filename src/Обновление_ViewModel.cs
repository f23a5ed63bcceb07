/*
 * Downloads an update as two files in a fixed order, MViewer_Setup.msi and then setup.exe, and
 * reports their combined progress as one percent. The server address, the detected number, the
 * target folder and the WebClient all come from the shared Данные.Обновление_программы data. The
 * constructor resets the state and asks the server for each file's size. Only when both sizes are
 * known does it start the first asynchronous download. Progress and completion events branch on
 * скачивание_setup: the first completion starts setup.exe, and the second launches it and then
 * either shuts the application down or closes the update window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using MViewer.Классы.Приложение;
using MViewer.LogService;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MViewer
{
	public class Обновление_ViewModel: INotifyPropertyChanged
	{
		#region Переменные

		/// <summary>
		/// False while the msi downloads and true once it has finished. It routes both the progress
		/// and the completion events.
		/// </summary>
		private bool скачивание_setup;
		/// <summary>
		/// Sum of both file sizes, used as the denominator that weights each file's share of the
		/// overall percent.
		/// </summary>
		private double Размер_файлов;
		private double Размер_первого_файла;
		/// <summary>
		/// Last overall percent reached during the msi download; setup.exe progress is added on top
		/// of it.
		/// </summary>
		private int процент_первого_файла;
		private double Размер_второго_файла;

		private int прогресс;
		private string процент;

		#endregion

		#region Свойства

		public int Прогресс
		{
			get => прогресс;
			set
			{
				прогресс = value;
				NotifyPropertyChanged(nameof(Прогресс));
				// Keeps the display text in step with the number, e.g. 42 becomes "42 %".
				Процент = прогресс + " %";
			}
		}

		public string Процент
		{
			get => процент;
			set
			{
				процент = value;
				NotifyPropertyChanged(nameof(Процент));
			}
		}

		#endregion

		#region Методы

		/// <summary>
		/// Downloads start only if both sizes are found; otherwise the failure is logged, an error
		/// box is shown and nothing is fetched.
		/// </summary>
		private void Определение_размеров_файлов()
		{
			if (Определить_размер_первого_файла())
			{
				if (Определить_размер_второго_файла())
				{
					Начать_загрузку_файлов_обновления();
				}
				else
				{
					Logger.Warn("Не удалось определить размер setup.exe");
					MessageBox.Show("Не удалось загрузить обновление", "Обновление MViewer", MessageBoxButton.OK, MessageBoxImage.Error);
				}	
			}
			else
			{
				Logger.Warn("Не удалось определить размер MViewer_Setup.msi");
				MessageBox.Show("Не удалось загрузить обновление", "Обновление MViewer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void Инициализация()
		{
			Прогресс = 0;
			скачивание_setup = false;
			Размер_файлов = 0;
			Размер_первого_файла = 0;
			процент_первого_файла = 0;
			Размер_второго_файла = 0;
			Logger.Info("Initialization обновления MViewer");
			Определение_размеров_файлов();
		}

		private void Начать_загрузку_файлов_обновления()
		{
			WebClient? client = Данные.Обновление_программы?.Клиент;

			// Returns silently, without a message, when the client, the number or the folder is
			// missing.
			if (client == null || Данные.Обновление_программы.Обнаруженное_число <= 0 ||
				string.IsNullOrWhiteSpace(Данные.Обновление_программы.Папка_на_рабочем_столе))
				return;

			Обновление_Model model = new();
			string сервер = model.GetServerAddress();
			Logger.Info("Загрузка обновлений начата");
			// The same two handlers serve both downloads. They are removed after a failure or
			// after setup.exe finishes.
			client.DownloadProgressChanged += DownloadProgressChanged;
			client.DownloadFileCompleted += DownloadFileCompleted;
			client.DownloadFileAsync(new Uri(сервер + Данные.Обновление_программы.Обнаруженное_число + "/MViewer_Setup.msi"), Данные.Обновление_программы.Папка_на_рабочем_столе + "/MViewer_Setup.msi");
		}

		/// <summary>
		/// Sends the request and reads the response's ContentLength. A null request, or any
		/// exception from the request or the cast, yields NaN, which callers treat as a failure.
		/// </summary>
		private static double Размер_файла(WebRequest rq)
		{
			if (rq == null)
				return double.NaN;
			try
			{
				WebResponse? rp = (HttpWebResponse)rq.GetResponse();
				double length = rp.ContentLength;
				rp.Close();
				return length;
			}
			catch (Exception e)
			{
				Logger.Error($"Не удалось получить размер файла. Ошибка: {e}");
				return double.NaN;
			}
		}

		private bool Определить_размер_первого_файла()
		{
			if (Данные.Обновление_программы == null || Данные.Обновление_программы.Обнаруженное_число <= 0)
				return false;

			Обновление_Model model = new();
			WebRequest? rq = WebRequest.Create(new Uri(model.GetServerAddress() + Данные.Обновление_программы.Обнаруженное_число + "/MViewer_Setup.msi"));
			Размер_первого_файла = Размер_файла(rq);
			return !double.IsNaN(Размер_первого_файла) && !double.IsInfinity(Размер_первого_файла);
		}

		/// <summary>
		/// Needs a valid first size, because the total computed here is only meaningful when both
		/// parts are real numbers.
		/// </summary>
		private bool Определить_размер_второго_файла()
		{
			if (Данные.Обновление_программы == null || Данные.Обновление_программы.Обнаруженное_число <= 0 ||
				double.IsNaN(Размер_первого_файла) || double.IsInfinity(Размер_первого_файла))
				return false;

			Обновление_Model model = new();
			WebRequest? rq = WebRequest.Create(new Uri(model.GetServerAddress() + Данные.Обновление_программы.Обнаруженное_число + "/setup.exe"));
			Размер_второго_файла = Размер_файла(rq);
			if (double.IsNaN(Размер_второго_файла) || double.IsInfinity(Размер_второго_файла))
				return false;

			Размер_файлов = Размер_первого_файла + Размер_второго_файла;
			return true;
		}

		private void Прогресс_скачивания_setup(int _процент)
		{
			if (double.IsNaN(Размер_второго_файла) || double.IsInfinity(Размер_второго_файла) ||
				double.IsNaN(процент_первого_файла) || double.IsInfinity(процент_первого_файла))
				return;

			// Example: msi 30 and setup 10 give a total of 40. The msi at 100% gives
			// round(100·0.75) = 75, and setup.exe at 40% then gives 75 + round(40·0.25) = 85.
			Прогресс = процент_первого_файла + (int)Math.Round(_процент *
				(Размер_второго_файла / Размер_файлов));
		}

		private void Прогресс_скачивания_первого_файла(int _процент)
		{
			if (double.IsNaN(Размер_первого_файла) || double.IsInfinity(Размер_первого_файла))
				return;

			Прогресс = (int)Math.Round(_процент * (Размер_первого_файла / Размер_файлов));
			// Remembered so that setup.exe progress continues from where the msi left off instead
			// of restarting at zero.
			процент_первого_файла = прогресс;
		}

		private void DownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs? e)
		{
			if (e == null || double.IsNaN(Размер_файлов) || double.IsInfinity(Размер_файлов))
				return;

			if (скачивание_setup)
			{
				Прогресс_скачивания_setup(e.ProgressPercentage);
			}
			else
			{
				Прогресс_скачивания_первого_файла(e.ProgressPercentage);
			}
		}

		private static void Завершить_процесс_загрузки_обновления()
		{
			if (Данные.Обновление_программы == null)
				return;

			// The Завершение_работы flag decides between shutting down the whole application and
			// closing just the update window.
			if (Данные.Обновление_программы.Завершение_работы)
			{
				Logger.Info("ЗАВЕРШЕНИЕ РАБОТЫ");
				Application.Current?.Shutdown();
				return;
			}

			Данные.Окно_обновление?.Close();
		}

		private void Скачивание_setup_завершено(WebClient? клиент)
		{
			if (клиент == null)
				return;

			// Unsubscribing stops the shared client from calling back into this view model after
			// the second file.
			клиент.DownloadProgressChanged -= DownloadProgressChanged;
			клиент.DownloadFileCompleted -= DownloadFileCompleted;
			Logger.Info("Загрузка setup.exe завершена");

			// setup.exe is launched only if the file exists in the target folder.
			if (!string.IsNullOrWhiteSpace(Данные.Обновление_программы?.Папка_на_рабочем_столе) &&
				File.Exists(Данные.Обновление_программы.Папка_на_рабочем_столе + "\\setup.exe"))
			{
				Process.Start(Данные.Обновление_программы.Папка_на_рабочем_столе + "\\setup.exe");
			}

			Завершить_процесс_загрузки_обновления();
		}

		private void Скачивание_msi_завершено(WebClient? клиент)
		{
			// The flag is set before the second download starts, so that download's events take
			// the setup.exe branch.
			скачивание_setup = true;
			Logger.Info("Загрузка MViewer_Setup.msi завершена");
			Обновление_Model model = new();
			string сервер = model.GetServerAddress();

			if (Данные.Обновление_программы != null)
				клиент?.DownloadFileAsync(new Uri(сервер + Данные.Обновление_программы.Обнаруженное_число + "/setup.exe"),
				Данные.Обновление_программы.Папка_на_рабочем_столе + "/setup.exe");
		}

		private void DownloadFileCompleted(object? sender, AsyncCompletedEventArgs? e)
		{
			WebClient? client = Данные.Обновление_программы?.Клиент;
			if (client == null || string.IsNullOrWhiteSpace(Данные.Обновление_программы.Папка_на_рабочем_столе))
				return;

			// An error or cancellation on either file ends the process: the handlers are removed,
			// the failure is logged and shown, and there is no retry.
			if (e != null && (e.Error != null || e.Cancelled))
			{
				client.DownloadProgressChanged -= DownloadProgressChanged;
				client.DownloadFileCompleted -= DownloadFileCompleted;
				Logger.Error($"Не удалось загрузить обновление. Ошибка: {e.Error}");
				MessageBox.Show("Не удалось загрузить обновление", "Обновление MViewer", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (скачивание_setup)
			{
				Скачивание_setup_завершено(client);
			}
			else
			{
				Скачивание_msi_завершено(client);
			}
		}

		#endregion

		#region Конструкторы

		/// <summary>
		/// Construction starts the whole update. The size requests are synchronous, so the
		/// constructor blocks until the server answers both.
		/// </summary>
		public Обновление_ViewModel()
		{
			Инициализация();
		}
		#endregion

		#region Реализация интерфейса INotifyPropertyChanged

		public event PropertyChangedEventHandler? PropertyChanged;
		protected void NotifyPropertyChanged(string info) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));

		#endregion
	}
}
