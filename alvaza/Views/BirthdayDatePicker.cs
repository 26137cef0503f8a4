/*
 * Builds a label stacked above a date picker and binds both to this view's own properties. Because
 * the bindings use source: this, they follow LabelText and Date whatever BindingContext the page
 * supplies. A picked date is written to Date, and Date's two-way default then pushes it on to the
 * page model.
 */
using System;
using Xamarin.Forms;

namespace alvaza.Views
{
    /// <summary>
    /// A labelled date picker; Date is two-way by default, so the page model gets the picked date.
    /// </summary>
    public class BirthdayDatePicker : ContentView
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(BirthdayDatePicker), null);

        /// <summary>
        /// DateTime.Today is read once, when the static field is initialised. The default is
        /// therefore the day the type was first used, not the day each control is created.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(BirthdayDatePicker), DateTime.Today, BindingMode.TwoWay);

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public BirthdayDatePicker()
        {
            var label = new Label { FontFamily = "Medium", FontSize = 12 };
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));

            // Format "D" shows the long date pattern of the current culture.
            var datePicker = new DatePicker { Format = "D" };
            // This binding is two-way, so a date picked in the DatePicker reaches Date, and a Date
            // set from outside shows in the picker.
            datePicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(Date), BindingMode.TwoWay, source: this));

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { label, datePicker }
            };
        }
    }
}
