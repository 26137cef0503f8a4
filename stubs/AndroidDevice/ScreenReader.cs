// Part of the device that plays an Android phone: reads the shown page into a Screen. It walks the
// visible Xamarin.Forms views in order; lists show their items, each item's view made from the
// list's ItemTemplate (or DataTemplateSelector) with the item as BindingContext, as the list's
// renderer would make it. Runs on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    internal sealed class ScreenReader
    {
        private readonly ItemViews _itemViews;
        private readonly List<ScreenControl> _controls = new List<ScreenControl>();

        public ScreenReader(ItemViews itemViews)
        {
            _itemViews = itemViews;
        }

        public Screen Read(IReadOnlyList<Dialog> dialogs)
        {
            _controls.Clear();
            var platform = AppPlatform.Current;
            if (platform == null)
                return new Screen(null, null, "== (the app is not running) ==", Array.Empty<ScreenControl>(), dialogs);
            if (platform.Activity.IsFinishing)
                return new Screen(null, null, "== the home screen (the app was left; launch opens it again) ==", Array.Empty<ScreenControl>(), dialogs);

            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var current = platform.CurrentPage;
            var shown = (Page)popup ?? current;
            string header;

            if (popup != null)
            {
                header = $"== popup [{popup.GetType().Name}] over {Describe(current)} ==";
                WalkPage(popup);
            }
            else if (current != null)
            {
                var notes = new List<string>();
                if (platform.ModalStack.Count > 0)
                    notes.Add("modal");
                var navigation = current.Parent as NavigationPage;
                if (navigation != null && navigation.Navigation.NavigationStack.Count > 1)
                    notes.Add("back: to " + Describe(navigation.Navigation.NavigationStack[navigation.Navigation.NavigationStack.Count - 2]));
                if (current.IsBusy)
                    notes.Add("busy");
                header = $"== {Describe(current)} ==" + (notes.Count > 0 ? " (" + string.Join("; ", notes) + ")" : string.Empty);

                foreach (var item in ToolbarItems(current))
                {
                    // Toolbar items of every order are listed together here. On Android, items
                    // with ToolbarItemOrder.Secondary sit in the overflow menu and show only once
                    // that menu is opened.
                    Add(new ScreenControl(ControlKind.ToolbarItem, item.Text ?? ImageName(item.IconImageSource) ?? "toolbar item", item)
                    {
                        IsEnabled = item.IsEnabled,
                    }, 0);
                }
                WalkPage(current);
                AddTabs(platform);
            }
            else
            {
                header = "== (no page) ==";
            }

            return new Screen(shown, shown?.Title, header, _controls.ToArray(), dialogs);
        }

        private static string Describe(Page page)
        {
            if (page == null)
                return "(nothing)";
            var title = string.IsNullOrEmpty(page.Title) ? string.Empty : $"\"{page.Title}\" ";
            return $"{title}[{page.GetType().Name}]";
        }

        private void Add(ScreenControl control, int depth)
        {
            control.Depth = depth;
            control.Index = _controls.Count + 1;
            _controls.Add(control);
        }

        private static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            var items = new List<ToolbarItem>(page.ToolbarItems);
            for (var parent = page.Parent as Page; parent != null; parent = parent.Parent as Page)
                items.AddRange(parent.ToolbarItems);
            return items;
        }

        private void AddTabs(AppPlatform platform)
        {
            var page = platform.ModalStack.LastOrDefault() ?? platform.Application.MainPage;
            while (page != null)
            {
                switch (page)
                {
                    case MultiPage<Page> tabs:
                        foreach (var child in tabs.Children)
                        {
                            Add(new ScreenControl(ControlKind.Tab, child.Title, child)
                            {
                                Owner = tabs,
                                IsSelected = child == tabs.CurrentPage,
                            }, 0);
                        }
                        page = tabs.CurrentPage;
                        break;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
        }

        private void WalkPage(Page page)
        {
            if (page is ContentPage contentPage)
                Walk(contentPage.Content, 0, null, false);
        }

        /// <summary>
        /// Adds the element's controls. label: the label of a labelled wrapper (a LabelText
        /// control) for the inputs inside it. quiet: labels are not listed (their text is the
        /// label of a tap, swipe or item already listed).
        /// </summary>
        private void Walk(Element element, int depth, string label, bool quiet)
        {
            if (element == null)
                return;
            // Only IsVisible hides a view here. A view with Opacity 0, with no size, or scrolled
            // out of a ScrollView is still read and numbered, unlike a real screen, where such a
            // view cannot be seen.
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            if (element is View view && !(element is Label) && view.GestureRecognizers.Count > 0)
            {
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                var swipe = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault();
                if (tap != null || swipe != null)
                {
                    var text = TextOf(view);
                    if (tap != null)
                        Add(new ScreenControl(ControlKind.Tap, text, view) { Gesture = tap, IsEnabled = view.IsEnabled }, depth);
                    if (swipe != null)
                        Add(new ScreenControl(ControlKind.SwipeGesture, text, view) { Gesture = swipe, Value = swipe.Direction.ToString().ToLowerInvariant() }, depth);
                    quiet = true;
                }
            }

            switch (element)
            {
                case Label labelView:
                    AddLabel(labelView, depth, label, quiet);
                    return;
                case Entry entry:
                    Add(new ScreenControl(ControlKind.Entry, label ?? entry.Placeholder ?? "entry", entry)
                    {
                        Value = entry.Text ?? string.Empty,
                        IsPassword = entry.IsPassword,
                        IsEnabled = entry.IsEnabled && !entry.IsReadOnly,
                    }, depth);
                    return;
                case Editor editor:
                    Add(new ScreenControl(ControlKind.Editor, label ?? editor.Placeholder ?? "editor", editor)
                    {
                        Value = editor.Text ?? string.Empty,
                        IsEnabled = editor.IsEnabled && !editor.IsReadOnly,
                    }, depth);
                    return;
                case Picker picker:
                    Add(new ScreenControl(ControlKind.Picker, PickerLabel(picker, label), picker)
                    {
                        Value = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null,
                        Options = picker.Items.ToArray(),
                        IsEnabled = picker.IsEnabled,
                    }, depth);
                    return;
                case DatePicker datePicker:
                    Add(new ScreenControl(ControlKind.DatePicker, label ?? SiblingText(datePicker) ?? "date", datePicker)
                    {
                        Value = datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        IsEnabled = datePicker.IsEnabled,
                    }, depth);
                    return;
                case Button button:
                    Add(new ScreenControl(ControlKind.Button, button.Text ?? ImageName(button.ImageSource) ?? "button", button) { IsEnabled = button.IsEnabled }, depth);
                    return;
                case ImageButton imageButton:
                    Add(new ScreenControl(ControlKind.ImageButton, ImageButtonName(imageButton), imageButton) { IsEnabled = imageButton.IsEnabled }, depth);
                    return;
                case Switch switchView:
                    Add(new ScreenControl(ControlKind.Switch, label ?? SiblingText(switchView) ?? "switch", switchView)
                    {
                        Value = switchView.IsToggled ? "on" : "off",
                        IsEnabled = switchView.IsEnabled,
                    }, depth);
                    return;
                case CheckBox checkBox:
                    Add(new ScreenControl(ControlKind.CheckBox, label ?? SiblingText(checkBox) ?? "check box", checkBox)
                    {
                        Value = checkBox.IsChecked ? "checked" : "not checked",
                        IsEnabled = checkBox.IsEnabled,
                    }, depth);
                    return;
                case Slider slider:
                    Add(new ScreenControl(ControlKind.Slider, label ?? SiblingText(slider) ?? "slider", slider)
                    {
                        Value = Number(slider.Value),
                        Options = new[] { Number(slider.Minimum), Number(slider.Maximum) },
                        IsEnabled = slider.IsEnabled,
                    }, depth);
                    return;
                case Map map:
                    AddMap(map, depth);
                    return;
                case CarouselView carousel:
                    AddCarousel(carousel, depth);
                    return;
                case StructuredItemsView list:
                    AddList(list, depth);
                    return;
                case RefreshView refreshView:
                    Add(new ScreenControl(ControlKind.Refresh, "pull to refresh", refreshView)
                    {
                        Value = refreshView.IsRefreshing ? "refreshing" : string.Empty,
                        IsEnabled = refreshView.IsEnabled,
                    }, depth);
                    Walk(refreshView.Content, depth, label, quiet);
                    return;
                case SwipeView swipeView:
                    Walk(swipeView.Content, depth, label, quiet);
                    return;
                case Image _:
                case BoxView _:
                case ActivityIndicator _:
                case IndicatorView _:
                    return;
            }

            // A labelled wrapper (a Material control, a labelled date picker): its inputs are
            // shown under its LabelText, and the label showing that text is not listed again.
            var labelText = LabelTextOf(element);
            if (labelText != null)
            {
                label = labelText;
                quiet = true;
            }

            foreach (var child in Children(element))
                Walk(child, depth, label, quiet);
        }

        private static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentView contentView:
                    return new Element[] { contentView.Content };
                case ScrollView scrollView:
                    return new Element[] { scrollView.Content };
                default:
                    return ((IElementController)element).LogicalChildren.ToArray();
            }
        }

        private static string LabelTextOf(Element element)
        {
            if (!(element is ContentView))
                return null;
            var property = element.GetType().GetProperty("LabelText", BindingFlags.Public | BindingFlags.Instance);
            return property?.PropertyType == typeof(string) ? (string)property.GetValue(element) ?? string.Empty : null;
        }

        private string PickerLabel(Picker picker, string label)
        {
            if (label == null)
                return picker.Title ?? SiblingText(picker) ?? "picker";
            // The second picker of a double picker (same label, listed already).
            var earlier = _controls.Count(control => control.Kind == ControlKind.Picker && control.Label.StartsWith(label, StringComparison.Ordinal) &&
                                                     control.Element.Parent == picker.Parent);
            return earlier == 0 ? label : $"{label} ({earlier + 1})";
        }

        private void AddLabel(Label label, int depth, string wrapperLabel, bool quiet)
        {
            var text = LabelText(label);
            var tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
                Add(new ScreenControl(ControlKind.Tap, text, label) { Gesture = tap, IsEnabled = label.IsEnabled }, depth);
            else if (!quiet && !string.IsNullOrWhiteSpace(text) && text != wrapperLabel)
                Add(new ScreenControl(ControlKind.Label, text, label), depth);

            if (label.FormattedText != null)
            {
                foreach (var span in label.FormattedText.Spans)
                {
                    var spanTap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (spanTap != null)
                        Add(new ScreenControl(ControlKind.Tap, span.Text, span) { Gesture = spanTap, Owner = label }, depth);
                }
            }
        }

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
                return string.Concat(label.FormattedText.Spans.Select(span => span.Text));
            return label.Text;
        }

        /// <summary>
        /// The visible labels' texts inside a view, or its images' names when it has no text.
        /// </summary>
        internal static string TextOf(Element element)
        {
            var texts = new List<string>();
            var images = new List<string>();
            Collect(element, texts, images);
            return texts.Count > 0 ? string.Join(" / ", texts) : string.Join(" / ", images);
        }

        private static void Collect(Element element, List<string> texts, List<string> images)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                        texts.Add(text.Trim());
                    return;
                case Button button:
                    if (!string.IsNullOrWhiteSpace(button.Text))
                        texts.Add(button.Text.Trim());
                    return;
                case Image image:
                    var name = ImageName(image.Source);
                    if (name != null)
                        images.Add(name);
                    return;
                case Entry _:
                case Editor _:
                case StructuredItemsView _:
                case Map _:
                    return;
            }
            foreach (var child in Children(element))
                Collect(child, texts, images);
        }

        /// <summary>
        /// The text of the first label beside the control (before it, else after it), which is
        /// what a person reads as its label.
        /// </summary>
        private static string SiblingText(View view)
        {
            if (!(view.Parent is Layout<View> layout))
                return null;
            var siblings = layout.Children.Where(child => child != view && child.IsVisible).ToList();
            var index = layout.Children.IndexOf(view);
            var ordered = siblings.Where(s => layout.Children.IndexOf(s) < index).Reverse()
                .Concat(siblings.Where(s => layout.Children.IndexOf(s) > index));
            foreach (var sibling in ordered)
            {
                var texts = new List<string>();
                Collect(sibling, texts, new List<string>());
                if (texts.Count > 0)
                    return texts[0];
            }
            return null;
        }

        internal static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file when !string.IsNullOrEmpty(file.File):
                    return System.IO.Path.GetFileNameWithoutExtension(file.File);
                case UriImageSource uri when uri.Uri != null:
                    return uri.Uri.ToString();
                default:
                    return null;
            }
        }

        private static string ImageButtonName(ImageButton button)
        {
            if (!string.IsNullOrEmpty(button.AutomationId))
                return button.AutomationId;
            return ImageName(button.Source) ?? button.CommandParameter?.ToString() ?? "image button";
        }

        internal static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        private void AddMap(Map map, int depth)
        {
            var region = map.VisibleRegion;
            Add(new ScreenControl(ControlKind.Map, "map", map)
            {
                Value = region == null
                    ? "no region"
                    : $"{Number(region.Center.Latitude)}, {Number(region.Center.Longitude)}, radius {Number(region.Radius.Kilometers)} km",
            }, depth);
            foreach (var pin in map.Pins.ToArray())
            {
                Add(new ScreenControl(ControlKind.Pin, pin.Label ?? "pin", pin)
                {
                    Value = $"{Number(pin.Position.Latitude)}, {Number(pin.Position.Longitude)}",
                }, depth + 1);
            }
        }

        private void AddList(StructuredItemsView list, int depth)
        {
            var items = Items(list.ItemsSource);
            Add(new ScreenControl(ControlKind.List, list.GetType().Name, list)
            {
                Value = items.Count == 1 ? "1 item" : $"{items.Count} items",
            }, depth);

            WalkSupplement(list, list.Header, depth + 1);
            if (items.Count == 0)
                WalkSupplement(list, list.EmptyView, depth + 1);

            var selectable = list as SelectableItemsView;
            var views = _itemViews.Views(list, items);
            // Every item of the source gets a view and a number here. A real CollectionView or
            // ListView on Android builds views only for the items on or near the screen and shows
            // the rest only after scrolling.
            for (var i = 0; i < items.Count; i++)
            {
                var view = views[i];
                var swipeItems = SwipeItemsOf(view);
                var text = TextOf(view);
                if (string.IsNullOrEmpty(text))
                    text = items[i]?.ToString() ?? string.Empty;
                var selected = selectable != null &&
                               (Equals(selectable.SelectedItem, items[i]) || selectable.SelectedItems?.Contains(items[i]) == true);
                Add(new ScreenControl(ControlKind.Item, text, view)
                {
                    Item = items[i],
                    Owner = list,
                    IsSelected = selected,
                    SwipeItems = swipeItems,
                    Options = swipeItems.Select(item => item.Text).ToArray(),
                }, depth + 1);
                Walk(view, depth + 2, null, true);
            }

            WalkSupplement(list, list.Footer, depth + 1);
        }

        private void AddCarousel(CarouselView carousel, int depth)
        {
            var items = Items(carousel.ItemsSource);
            var position = items.Count == 0 ? -1 : Math.Max(0, Math.Min(carousel.Position, items.Count - 1));
            var views = _itemViews.Views(carousel, items);
            Add(new ScreenControl(ControlKind.Carousel, "carousel", carousel)
            {
                Value = items.Count == 0 ? "empty" : $"item {position + 1} of {items.Count}: {TextOrItem(views[position], items[position])}",
                Options = items.Select((item, i) => TextOrItem(views[i], item)).ToArray(),
                Item = position,
            }, depth);
            // Only the current item is read, as in a CarouselView without peek insets. A real
            // CarouselView with PeekAreaInsets also shows part of the neighbouring items.
            if (position >= 0)
                Walk(views[position], depth + 1, null, false);
            if (items.Count == 0)
                WalkSupplement(carousel, carousel.EmptyView, depth + 1);
        }

        private static string TextOrItem(View view, object item)
        {
            var text = TextOf(view);
            return string.IsNullOrEmpty(text) ? item?.ToString() ?? string.Empty : text;
        }

        /// <summary>
        /// A list's header, footer or empty view: a view, bound to the list's BindingContext, as
        /// the renderer binds it.
        /// </summary>
        private void WalkSupplement(ItemsView list, object supplement, int depth)
        {
            if (supplement is View view)
            {
                if (!ReferenceEquals(view.BindingContext, list.BindingContext))
                    BindableObject.SetInheritedBindingContext(view, list.BindingContext);
                Walk(view, depth, null, false);
            }
        }

        private static IReadOnlyList<SwipeItem> SwipeItemsOf(Element view)
        {
            var swipeView = Find<SwipeView>(view);
            if (swipeView == null)
                return Array.Empty<SwipeItem>();
            return new[] { swipeView.LeftItems, swipeView.RightItems, swipeView.TopItems, swipeView.BottomItems }
                .Where(items => items != null)
                .SelectMany(items => items.OfType<SwipeItem>())
                .Where(item => item.IsVisible)
                .ToArray();
        }

        private static T Find<T>(Element element) where T : Element
        {
            if (element == null)
                return null;
            if (element is T found)
                return found;
            return Children(element).Select(Find<T>).FirstOrDefault(child => child != null);
        }

        internal static IReadOnlyList<object> Items(IEnumerable source)
        {
            return source == null ? Array.Empty<object>() : source.Cast<object>().ToArray();
        }
    }

    /// <summary>
    /// The views made for each list's items, kept while the items stay, as a list keeps its
    /// item views (so a view's state and bindings live on between two looks at the screen).
    /// </summary>
    internal sealed class ItemViews
    {
        private readonly ConditionalWeakTable<ItemsView, List<(object Item, DataTemplate Template, View View)>> _views =
            new ConditionalWeakTable<ItemsView, List<(object, DataTemplate, View)>>();

        public IReadOnlyList<View> Views(ItemsView list, IReadOnlyList<object> items)
        {
            // Views are kept per list and per item, so an item keeps the same view between reads.
            // A real Android CollectionView instead reuses a scrolled-away view for another item
            // and rebinds it, so a view's own state does not stay with its item there.
            var cache = _views.GetOrCreateValue(list);
            var result = new List<(object Item, DataTemplate Template, View View)>(items.Count);
            foreach (var item in items)
            {
                var template = list.ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, list);

                var index = cache.FindIndex(entry => Same(entry.Item, item) && entry.Template == template);
                if (index >= 0)
                {
                    result.Add(cache[index]);
                    cache.RemoveAt(index);
                    continue;
                }
                result.Add((item, template, Create(list, template, item)));
            }
            cache.Clear();
            cache.AddRange(result);
            return result.Select(entry => entry.View).ToArray();
        }

        private static bool Same(object a, object b)
        {
            return ReferenceEquals(a, b) || a != null && (a is string || a.GetType().IsValueType) && a.Equals(b);
        }

        private static View Create(ItemsView list, DataTemplate template, object item)
        {
            var content = template?.CreateContent();
            var view = content as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.Parent = list;
            return view;
        }
    }
}
