// Stand-in for the ColorFont library's ColorFontDialog: a small window, built in code, to pick a
// font family, size, bold, italic and a named colour. Font is read after ShowDialog() == true.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorFont
{
    public class ColorFontDialog : Window
    {
        private readonly ComboBox family = new ComboBox();
        private readonly TextBox size = new TextBox();
        private readonly CheckBox bold = new CheckBox { Content = "Negrito" };
        private readonly CheckBox italic = new CheckBox { Content = "Itálico" };
        private readonly ComboBox color = new ComboBox();
        private readonly TextBlock preview = new TextBlock { Text = "AaBbCc ÁéÇõ 123", TextTrimming = TextTrimming.CharacterEllipsis };
        private FontInfo font;

        public ColorFontDialog()
        {
            Title = "Fonte";
            Width = 380;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            family.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            family.DisplayMemberPath = "Source";
            foreach (PropertyInfo p in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                AddColor((Color)p.GetValue(null), p.Name);
            }

            Button ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            Button cancel = new Button { Content = "Cancelar", IsCancel = true, Width = 80 };
            ok.Click += Ok_Click;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel styles = new StackPanel { Orientation = Orientation.Horizontal };
            italic.Margin = new Thickness(16, 0, 0, 0);
            styles.Children.Add(bold);
            styles.Children.Add(italic);

            Grid grid = new Grid { Margin = new Thickness(10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, "Fonte", family);
            AddRow(grid, "Tamanho", size);
            AddRow(grid, "", styles);
            AddRow(grid, "Cor", color);
            AddRow(grid, "", new Border { Child = preview, Height = 60, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(4) });
            AddRow(grid, "", buttons);
            Content = grid;

            family.SelectionChanged += (s, e) => UpdatePreview();
            color.SelectionChanged += (s, e) => UpdatePreview();
            size.TextChanged += (s, e) => UpdatePreview();
            bold.Click += (s, e) => UpdatePreview();
            italic.Click += (s, e) => UpdatePreview();
            Font = new FontInfo(new FontFamily("Segoe UI"), 14, FontStyles.Normal, FontStretches.Normal, FontWeights.Normal, new SolidColorBrush(Colors.Black));
        }

        public FontInfo Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
                if (value == null)
                {
                    return;
                }
                string name = value.Family.Source;
                family.SelectedItem = family.Items.Cast<FontFamily>().FirstOrDefault(f => f.Source == name);
                size.Text = value.Size.ToString(CultureInfo.CurrentCulture);
                bold.IsChecked = value.Weight.ToOpenTypeWeight() >= FontWeights.SemiBold.ToOpenTypeWeight();
                italic.IsChecked = value.Style != FontStyles.Normal;
                ComboBoxItem item = color.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (Color)i.Tag == value.Color);
                color.SelectedItem = item ?? AddColor(value.Color, value.Color.ToString());
            }
        }

        private static void AddRow(Grid grid, string label, UIElement control)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock text = new TextBlock { Text = label, Margin = new Thickness(0, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
            ((FrameworkElement)control).Margin = new Thickness(0, 4, 0, 4);
            Grid.SetRow(text, row);
            Grid.SetRow(control, row);
            Grid.SetColumn(control, 1);
            grid.Children.Add(text);
            grid.Children.Add(control);
        }

        private ComboBoxItem AddColor(Color c, string name)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Rectangle { Width = 24, Height = 12, Fill = new SolidColorBrush(c), Stroke = Brushes.Gray, Margin = new Thickness(0, 0, 6, 0) });
            panel.Children.Add(new TextBlock { Text = name });
            ComboBoxItem item = new ComboBoxItem { Content = panel, Tag = c };
            color.Items.Add(item);
            return item;
        }

        // Null while the size is not a positive number.
        private FontInfo Build()
        {
            if (!double.TryParse(size.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double points) || points <= 0)
            {
                return null;
            }
            FontFamily f = family.SelectedItem as FontFamily ?? font?.Family ?? new FontFamily("Segoe UI");
            Color c = color.SelectedItem is ComboBoxItem item ? (Color)item.Tag : Colors.Black;
            FontStretch stretch = font != null ? font.Stretch : FontStretches.Normal;
            return new FontInfo(f, points, italic.IsChecked == true ? FontStyles.Italic : FontStyles.Normal, stretch,
                bold.IsChecked == true ? FontWeights.Bold : FontWeights.Normal, new SolidColorBrush(c));
        }

        private void UpdatePreview()
        {
            FontInfo f = Build();
            if (f != null)
            {
                preview.FontFamily = f.Family;
                preview.FontSize = Math.Min(f.Size, 40);
                preview.FontStyle = f.Style;
                preview.FontWeight = f.Weight;
                preview.Foreground = f.BrushColor;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            FontInfo result = Build();
            if (result == null)
            {
                MessageBox.Show(this, "Tamanho inválido.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            font = result;
            DialogResult = true;
        }
    }
}
