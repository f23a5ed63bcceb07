using System.Windows;

namespace MViewer.Классы.Пульт;

/// <summary> Делегат для инициализации представления контрола </summary>
public delegate void DashboardControlViewInitializer(ref FrameworkElement controlView, Класс_контрола control);
