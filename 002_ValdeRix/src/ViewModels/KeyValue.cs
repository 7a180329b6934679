/*
 * Pairs a string Key with an int Value, both stored as dependency properties so they can be set by
 * bindings and styles. Unset, Key reads null and Value reads 0.
 */
using System.Windows;

namespace ValdeRix.ViewModels
{
    public class KeyValue:DependencyObject
    {
        public KeyValue()
        {
        }

        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string), typeof(KeyValue));

        public string Key
        {
            set { SetValue(KeyProperty, value); }
            get { return (string)GetValue(KeyProperty); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(KeyValue));

        public int Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (int)GetValue(ValueProperty); }
        }
    }
}
