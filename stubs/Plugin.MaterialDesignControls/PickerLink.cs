// Part of the stand-in for Plugin.MaterialDesignControls' pickers: keeps an inner Forms Picker in step
// with a control's items and selected-item properties, both ways.
using System.Collections;
using Xamarin.Forms;

namespace Plugin.MaterialDesignControls
{
    internal sealed class PickerLink
    {
        private readonly BindableObject _owner;
        private readonly BindableProperty _itemsSourceProperty;
        private readonly BindableProperty _selectedItemProperty;
        private readonly Picker _picker;
        private bool _updatingPicker;

        public PickerLink(BindableObject owner, BindableProperty itemsSourceProperty, BindableProperty selectedItemProperty, Picker picker)
        {
            _owner = owner;
            _itemsSourceProperty = itemsSourceProperty;
            _selectedItemProperty = selectedItemProperty;
            _picker = picker;
            _picker.PropertyChanged += (sender, e) =>
            {
                // A choice made on the picker becomes the control's selected item.
                if (e.PropertyName == Picker.SelectedItemProperty.PropertyName && !_updatingPicker)
                    _owner.SetValue(_selectedItemProperty, _picker.SelectedItem);
            };
        }

        /// <summary>
        /// New items keep the control's selected item: the picker's own reset to nothing on a
        /// new list is not passed back.
        /// </summary>
        public void ItemsSourceChanged()
        {
            _updatingPicker = true;
            try
            {
                _picker.ItemsSource = (IList)_owner.GetValue(_itemsSourceProperty);
                _picker.SelectedItem = _owner.GetValue(_selectedItemProperty);
            }
            finally
            {
                _updatingPicker = false;
            }
        }

        public void SelectedItemChanged()
        {
            _updatingPicker = true;
            try
            {
                _picker.SelectedItem = _owner.GetValue(_selectedItemProperty);
            }
            finally
            {
                _updatingPicker = false;
            }
        }
    }
}
