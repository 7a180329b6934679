/*
 * Zooms MainContent with MainSlider and keeps the zoom per DataContext type name in
 * Settings.Instance.ResizeSliderValues. OnApplyTemplate queues AdjustSlider to restore a saved
 * value, and Window_Closed stores the final value and marks the settings dirty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValdeRix.ViewModels;
using System.Windows.Threading;

namespace ValdeRix.Views
{
  public partial class IdiomsTests : Window
  {
    public IdiomsTests()
    {
      InitializeComponent();
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (MainContent.IsVisible)
      {
        // The slider works in percent, so a value of 150 gives a uniform 1.5 scale. The change is
        // skipped while MainContent is not visible.
        ScaleTransform scaleTransform = new ScaleTransform(e.NewValue / 100, e.NewValue / 100);
        MainContent.LayoutTransform = scaleTransform;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // The restore is queued on the dispatcher, so it runs later on the UI thread and not inside
      // OnApplyTemplate.
      Dispatcher.BeginInvoke(new Action<object>(delegate(object o)
      {
        AdjustSlider();
      }), DispatcherPriority.Normal, new object[] { null });
    }

    void AdjustSlider()
    {
      // Any exception here, including one from a null DataContext, is swallowed, and the slider
      // keeps its XAML value.
      try
      {
        string key = this.DataContext.GetType().Name;
        if (Settings.Instance.ResizeSliderValues.ContainsKey(key))
        {
          this.MainSlider.Value = Settings.Instance.ResizeSliderValues[key];
        }
      }
      catch { }
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      string key = this.DataContext.GetType().Name;
      if (Settings.Instance.ResizeSliderValues.ContainsKey(key))
      {
        if (Settings.Instance.ResizeSliderValues[key].CompareTo(MainSlider.Value) != 0)
        {
          // Remove then Add replaces the entry, because Add throws on a key that already exists.
          Settings.Instance.ResizeSliderValues.Remove(key);
          Settings.Instance.ResizeSliderValues.Add(key, MainSlider.Value);
          Settings.Instance.MarkDirty(true);
        }
      }
      else
      {
        Settings.Instance.ResizeSliderValues.Add(key, MainSlider.Value);
        Settings.Instance.MarkDirty(true);
      }
    }
  }
}
