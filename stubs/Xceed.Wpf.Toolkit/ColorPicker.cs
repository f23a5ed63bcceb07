// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): a colour picker. A swatch shows
// SelectedColor; clicking it opens a palette of the named WPF colours, and a click there selects one.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Control
    {
        /// <summary>
        /// Setting SelectedColor here only repaints the swatch; Xceed's ColorPicker also raises a
        /// SelectedColorChanged routed event, which this stub does not.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorPicker)d).ShowColor()));

        public static readonly DependencyProperty ShowDropDownButtonProperty = DependencyProperty.Register(nameof(ShowDropDownButton), typeof(bool), typeof(ColorPicker),
            new PropertyMetadata(true));

        private Border swatch;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public Color? SelectedColor { get => (Color?)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }

        /// <summary>Whether the drop-down arrow is shown beside the swatch.</summary>
        public bool ShowDropDownButton { get => (bool)GetValue(ShowDropDownButtonProperty); set => SetValue(ShowDropDownButtonProperty, value); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            swatch = GetTemplateChild("PART_Swatch") as Border;
            var toggle = GetTemplateChild("PART_Toggle") as ToggleButton;
            if (GetTemplateChild("PART_Palette") is Panel palette)
            {
                palette.Children.Clear();
                foreach (var property in typeof(Colors).GetProperties().OrderBy(p => p.Name))
                {
                    var color = (Color)property.GetValue(null);
                    var button = new Button { Width = 18, Height = 18, Margin = new Thickness(1), ToolTip = property.Name, Background = new SolidColorBrush(color) };
                    button.Click += (s, e) =>
                    {
                        SelectedColor = color;
                        if (toggle != null) toggle.IsChecked = false;
                    };
                    palette.Children.Add(button);
                }
            }
            ShowColor();
        }

        private void ShowColor()
        {
            if (swatch != null) swatch.Background = new SolidColorBrush(SelectedColor ?? Colors.Transparent);
        }
    }
}
