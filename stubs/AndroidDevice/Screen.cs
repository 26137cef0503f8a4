// Part of the device that plays an Android phone: what is on the screen, read from the Xamarin.Forms
// pages as a person would read it: the page, its title, the tabs and toolbar, then each visible
// control in order, numbered from 1. Built on the main thread by ScreenReader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace AndroidDevice
{
    public enum ControlKind
    {
        Label,
        Entry,
        Editor,
        Picker,
        DatePicker,
        Button,
        ImageButton,
        ToolbarItem,
        Tap,
        SwipeGesture,
        Switch,
        CheckBox,
        Slider,
        Tab,
        List,
        Item,
        Carousel,
        Map,
        Pin,
        Refresh,
    }

    public sealed class ScreenControl
    {
        internal ScreenControl(ControlKind kind, string label, Element element)
        {
            Kind = kind;
            Label = label ?? string.Empty;
            Element = element;
        }

        /// <summary>
        /// The number shown before the control, from 1.
        /// </summary>
        public int Index { get; internal set; }

        public ControlKind Kind { get; }

        /// <summary>
        /// What the control is found by: a label's or button's text, an entry's label, an image
        /// button's image name, an item's text.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// The control's value: an entry's text, a picker's selected item, a switch's on/off, a
        /// slider's value, a date (yyyy-MM-dd), a map's region.
        /// </summary>
        public string Value { get; internal set; }

        /// <summary>
        /// A picker's items, an item's swipe items, a carousel's items.
        /// </summary>
        public IReadOnlyList<string> Options { get; internal set; } = Array.Empty<string>();

        public bool IsEnabled { get; internal set; } = true;

        /// <summary>
        /// A selected collection item, the current tab or carousel item.
        /// </summary>
        public bool IsSelected { get; internal set; }

        public bool IsPassword { get; internal set; }

        /// <summary>
        /// Nesting: 1 for a list's items and what is inside them.
        /// </summary>
        public int Depth { get; internal set; }

        /// <summary>
        /// The Xamarin.Forms element: the Entry, Button, Picker..., the view holding a tap gesture,
        /// an item's view, the tab's page, the ToolbarItem, the Pin.
        /// </summary>
        public Element Element { get; }

        /// <summary>
        /// For an item: the bound object. For a carousel item position: its index.
        /// </summary>
        public object Item { get; internal set; }

        /// <summary>
        /// For an item: its list (CollectionView, CarouselView, ListView). For a tab: the TabbedPage.
        /// For a span's tap: the Label.
        /// </summary>
        public Element Owner { get; internal set; }

        internal object Gesture { get; set; }

        internal IReadOnlyList<SwipeItem> SwipeItems { get; set; } = Array.Empty<SwipeItem>();

        public bool IsTappable =>
            Kind == ControlKind.Button || Kind == ControlKind.ImageButton || Kind == ControlKind.ToolbarItem ||
            Kind == ControlKind.Tap || Kind == ControlKind.Tab || Kind == ControlKind.Item || Kind == ControlKind.Pin ||
            Kind == ControlKind.Switch || Kind == ControlKind.CheckBox;

        public override string ToString()
        {
            var text = new StringBuilder();
            text.Append(new string(' ', 2 + Depth * 4));
            text.Append('[').Append(Index).Append("] ");
            switch (Kind)
            {
                case ControlKind.Label:
                    text.Append(Label);
                    break;
                case ControlKind.Entry:
                case ControlKind.Editor:
                    text.Append(Kind == ControlKind.Entry ? "entry" : "editor").Append(" \"").Append(Label).Append("\": ");
                    text.Append(IsPassword && !string.IsNullOrEmpty(Value) ? new string('*', Value.Length) : Value);
                    break;
                case ControlKind.Picker:
                    text.Append("picker \"").Append(Label).Append("\": ").Append(Value ?? "(none)");
                    text.Append("   {").Append(string.Join(" | ", Options)).Append('}');
                    break;
                case ControlKind.DatePicker:
                    text.Append("date \"").Append(Label).Append("\": ").Append(Value);
                    break;
                case ControlKind.Button:
                    text.Append("button \"").Append(Label).Append('"');
                    break;
                case ControlKind.ImageButton:
                    text.Append("image button \"").Append(Label).Append('"');
                    break;
                case ControlKind.ToolbarItem:
                    text.Append("toolbar \"").Append(Label).Append('"');
                    break;
                case ControlKind.Tap:
                    text.Append("tap \"").Append(Label).Append('"');
                    break;
                case ControlKind.SwipeGesture:
                    text.Append("swipe ").Append(Value).Append(" \"").Append(Label).Append('"');
                    break;
                case ControlKind.Switch:
                    text.Append("switch \"").Append(Label).Append("\": ").Append(Value);
                    break;
                case ControlKind.CheckBox:
                    text.Append("check box \"").Append(Label).Append("\": ").Append(Value);
                    break;
                case ControlKind.Slider:
                    text.Append("slider \"").Append(Label).Append("\": ").Append(Value);
                    if (Options.Count == 2)
                        text.Append("   (").Append(Options[0]).Append("..").Append(Options[1]).Append(')');
                    break;
                case ControlKind.Tab:
                    text.Append("tab \"").Append(Label).Append('"').Append(IsSelected ? " (current)" : string.Empty);
                    break;
                case ControlKind.List:
                    text.Append("list ").Append(Label).Append(": ").Append(Value);
                    break;
                case ControlKind.Item:
                    text.Append(IsSelected ? "* " : "- ").Append(Label);
                    if (Options.Count > 0)
                        text.Append("   <swipe: ").Append(string.Join(", ", Options)).Append('>');
                    break;
                case ControlKind.Carousel:
                    text.Append("carousel: ").Append(Value);
                    break;
                case ControlKind.Map:
                    text.Append("map: ").Append(Value);
                    break;
                case ControlKind.Pin:
                    text.Append("pin \"").Append(Label).Append("\" at ").Append(Value);
                    break;
                case ControlKind.Refresh:
                    text.Append("pull to refresh").Append(Value == "refreshing" ? " (refreshing)" : string.Empty);
                    break;
            }
            if (!IsEnabled)
                text.Append("   (disabled)");
            return text.ToString();
        }
    }

    public sealed class Screen
    {
        internal Screen(Page page, string title, string header, IReadOnlyList<ScreenControl> controls, IReadOnlyList<Dialog> dialogs)
        {
            Page = page;
            Title = title;
            Header = header;
            Controls = controls;
            Dialogs = dialogs;
        }

        /// <summary>
        /// The page shown: the top popup, else the top modal page, else the current tab's page.
        /// </summary>
        public Page Page { get; }

        public string Title { get; }

        internal string Header { get; }

        public IReadOnlyList<ScreenControl> Controls { get; }

        /// <summary>
        /// Dialogs waiting for an answer, the one on top last.
        /// </summary>
        public IReadOnlyList<Dialog> Dialogs { get; }

        public Dialog Dialog => Dialogs.LastOrDefault();

        /// <summary>
        /// The labels' and controls' texts, one per line.
        /// </summary>
        public IEnumerable<string> Texts => Controls.Select(control => control.Label).Concat(Controls.Select(control => control.Value)).Where(text => !string.IsNullOrEmpty(text));

        /// <summary>
        /// True when a control's label or value contains the text (case-insensitive).
        /// </summary>
        public bool Contains(string text)
        {
            return (Title ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   Texts.Any(t => t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Finds a control by number ("3" or "#3") or by its label: exact first, then the label's
        /// start, then anywhere in it (case-insensitive), among the controls the filter accepts.
        /// Throws when nothing or, for a partial match, more than one control matches.
        /// </summary>
        public ScreenControl Find(string target, Func<ScreenControl, bool> filter = null)
        {
            filter = filter ?? (control => true);
            var trimmed = (target ?? string.Empty).Trim();
            var number = trimmed.StartsWith("#") ? trimmed.Substring(1) : trimmed;
            if (int.TryParse(number, out var index))
            {
                var byIndex = Controls.FirstOrDefault(control => control.Index == index);
                if (byIndex == null)
                    throw new ArgumentException($"There is no control [{index}] on the screen.");
                if (!filter(byIndex))
                    throw new ArgumentException($"[{index}] ({byIndex.Kind}) can't do that.");
                return byIndex;
            }

            var candidates = Controls.Where(filter).ToList();
            var exact = candidates.FirstOrDefault(control => string.Equals(control.Label, trimmed, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;
            foreach (var match in new Func<ScreenControl, bool>[]
                     {
                         control => control.Label.StartsWith(trimmed, StringComparison.OrdinalIgnoreCase),
                         control => control.Label.IndexOf(trimmed, StringComparison.OrdinalIgnoreCase) >= 0,
                     })
            {
                var found = candidates.Where(match).ToList();
                if (found.Count == 1)
                    return found[0];
                if (found.Count > 1)
                    throw new ArgumentException($"'{trimmed}' matches {string.Join(", ", found.Select(c => $"[{c.Index}] {c.Label}"))}.");
            }
            throw new ArgumentException($"Nothing on the screen that can do that is called '{trimmed}'.");
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine(Header);
            foreach (var control in Controls)
                text.AppendLine(control.ToString());
            foreach (var dialog in Dialogs)
                text.AppendLine(dialog.ToString());
            return text.ToString().TrimEnd();
        }
    }
}
