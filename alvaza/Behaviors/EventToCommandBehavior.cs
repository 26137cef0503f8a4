/*
 * Bridges a view event to a page-model command by reflection. Attaching looks up the event named
 * EventName on the view's runtime type and adds a delegate built over OnEvent. Detaching removes
 * that same delegate. The view's BindingContext is mirrored so that Command bindings resolve.
 * EventName must be set before the behavior is attached, since the event is looked up only then.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace alvaza.Behaviors
{
    /// <summary>
    /// Runs Command with the event's args each time the attached view raises the event named by
    /// EventName. The behavior takes the view's BindingContext, so Command binds to the page model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        Delegate eventHandler;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // A behavior does not inherit the view's BindingContext, so it is copied here and kept
            // in step by OnBindingContextChanged.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            RegisterEvent(bindable);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            DeregisterEvent(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        void RegisterEvent(View view)
        {
            if (string.IsNullOrEmpty(EventName))
            {
                return;
            }

            // A misspelled or absent event name fails loudly here instead of never firing.
            var eventInfo = view.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"{view.GetType().Name} has no event named {EventName}");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent takes (object, object), so it binds to any handler type whose args are a
            // reference type, e.g. EventHandler<TextChangedEventArgs>.
            eventHandler = method.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(view, eventHandler);
        }

        void DeregisterEvent(View view)
        {
            if (eventHandler == null)
            {
                return;
            }

            // The stored delegate is used because removal only works with the same instance that
            // was added.
            var eventInfo = view.GetType().GetRuntimeEvent(EventName);
            eventInfo?.RemoveEventHandler(view, eventHandler);
            eventHandler = null;
        }

        void OnEvent(object sender, object eventArgs)
        {
            var command = Command;
            // A null Command, or one that refuses these args, makes the event a no-op.
            if (command != null && command.CanExecute(eventArgs))
            {
                command.Execute(eventArgs);
            }
        }
    }
}
