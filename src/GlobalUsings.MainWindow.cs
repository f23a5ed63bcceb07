// Namespaces the main window's files name by their last part (Лог_MViewer.Логируемый_параметр,
// Личное_меню.Класс_личного_меню) without importing them.
global using Лог_MViewer = MViewer.Классы.Журнал.Лог_MViewer;
global using Личное_меню = MViewer.Классы.Устройство.Личное_меню;
