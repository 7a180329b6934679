/*
 * Zooms MainContent with MainSlider and keeps the zoom in Settings.Instance.ResizeSliderValues
 * under the fixed key "RegAdvantages". It also opens HyperLink1 outside the window. The link
 * handler is attached on Loaded and detached on Closing. The button closes the window, and that
 * raises Window_Closed, which stores the slider value.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using ValdeRix.ViewModels;
using System.Windows.Threading;

namespace ValdeRix.Views
{
  public partial class RegAdvantages : Window
  {
    public RegAdvantages()
    {
      InitializeComponent();
    }

    void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Starts a process for the link's absolute URI. Setting Handled stops the window's own
      // navigation handling for the request.
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.HyperLink1.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
    }


    private void Window_Closing(object sender, EventArgs e)
    {
      // A new delegate instance still removes the one added on Loaded, because delegate equality
      // compares target and method.
      this.HyperLink1.RequestNavigate -= new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (MainContent.IsVisible)
      {
        // A slider value of 80 gives a 0.8 scale on both axes.
        ScaleTransform scaleTransform = new ScaleTransform(e.NewValue / 100, e.NewValue / 100);
        MainContent.LayoutTransform = scaleTransform;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      Dispatcher.BeginInvoke(new Action<object>(delegate(object o)
      {
        AdjustSlider();
      }), DispatcherPriority.Normal, new object[] { null });
    }

    void AdjustSlider()
    {
      try
      {
        // With a fixed key, every RegAdvantages window shares one stored zoom.
        string key = "RegAdvantages";
        if (Settings.Instance.ResizeSliderValues.ContainsKey(key))
        {
          this.MainSlider.Value = Settings.Instance.ResizeSliderValues[key];
        }
      }
      catch { }
    }

    void Button_Click(object sender, RoutedEventArgs e)
    {
      // Close raises Closing and then Closed, so the link handler is detached and the slider value
      // is saved.
      this.Close();
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      string key = "RegAdvantages";
      if (Settings.Instance.ResizeSliderValues.ContainsKey(key))
      {
        // The value is written only when it differs from the stored one. An unchanged zoom
        // therefore leaves the settings clean.
        if (Settings.Instance.ResizeSliderValues[key].CompareTo(MainSlider.Value) != 0)
        {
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
