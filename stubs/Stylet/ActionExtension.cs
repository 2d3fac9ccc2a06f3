// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xaml;

namespace Stylet
{
    /// <summary>
    /// {s:Action Foo}: on an ICommand property, a command that calls the public method Foo of the element's
    /// DataContext (passing CommandParameter if Foo takes one parameter); on an event, a handler that calls
    /// Foo (passing the event args if Foo takes one parameter).
    /// </summary>
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension(string method)
        {
            Method = method;
        }

        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (target == null || !(target.TargetObject is DependencyObject element))
            {
                // Inside a template: WPF asks again for each element built from it.
                return this;
            }
            IRootObjectProvider rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
            ActionInvoker invoker = new ActionInvoker(element, rootProvider?.RootObject as DependencyObject, Method);

            Type handlerType = null;
            Type propertyType = null;
            switch (target.TargetProperty)
            {
                case DependencyProperty dependencyProperty:
                    propertyType = dependencyProperty.PropertyType;
                    break;
                case EventInfo eventInfo:
                    handlerType = eventInfo.EventHandlerType;
                    break;
            }
            if (propertyType != null && propertyType.IsAssignableFrom(typeof(ActionCommand)))
            {
                return new ActionCommand(invoker);
            }
            if (handlerType != null)
            {
                MethodInfo onEvent = typeof(ActionInvoker).GetMethod(nameof(ActionInvoker.OnEvent));
                Delegate handler = Delegate.CreateDelegate(handlerType, invoker, onEvent, false);
                if (handler != null)
                {
                    return handler;
                }
            }
            throw new InvalidOperationException($"{{Action {Method}}} can only be set on an ICommand property or on an event whose arguments derive from EventArgs.");
        }

        private sealed class ActionCommand : ICommand
        {
            private readonly ActionInvoker invoker;

            public ActionCommand(ActionInvoker invoker)
            {
                this.invoker = invoker;
            }

            /// <summary>
            /// Never raised here; Stylet's command raises it when the view model's guard property
            /// (CanFoo for an action Foo) changes.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Always true here; Stylet's command returns the CanFoo guard property when the view
            /// model has one.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                invoker.Invoke(parameter);
            }
        }

        private sealed class ActionInvoker
        {
            private readonly DependencyObject element;
            private readonly DependencyObject root;
            private readonly string methodName;

            public ActionInvoker(DependencyObject element, DependencyObject root, string methodName)
            {
                this.element = element;
                this.root = root;
                this.methodName = methodName;
            }

            /// <summary>
            /// Only zero- or one-parameter methods are found here; Stylet's event actions also
            /// accept a method taking the sender and the event args.
            /// </summary>
            public void OnEvent(object sender, EventArgs e)
            {
                Invoke(e);
            }

            /// <summary>Calls the method on the DataContext the element has now.</summary>
            public void Invoke(object argument)
            {
                // Stylet calls the method on the element's View.ActionTarget; here the target is
                // the element's DataContext, or the root's when the element has none.
                object model = DataContextOf(element) ?? DataContextOf(root);
                if (model == null || model == BindingOperations.DisconnectedSource)
                {
                    return;
                }
                MethodInfo[] candidates = model.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
                    .ToArray();
                MethodInfo withArgument = candidates.FirstOrDefault(m => m.GetParameters().Length == 1
                    && (argument == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(argument)));
                MethodInfo withoutArgument = candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (withArgument != null && (argument != null || withoutArgument == null))
                {
                    withArgument.Invoke(model, BindingFlags.DoNotWrapExceptions, null, new[] { argument }, null);
                }
                else if (withoutArgument != null)
                {
                    withoutArgument.Invoke(model, BindingFlags.DoNotWrapExceptions, null, null, null);
                }
                else
                {
                    throw new InvalidOperationException($"{model.GetType().FullName} has no public method {methodName} taking no parameter or one that accepts {argument?.GetType().Name ?? "null"}.");
                }
            }

            private static object DataContextOf(DependencyObject target)
            {
                return (target as FrameworkElement)?.DataContext;
            }
        }
    }
}
