// Stand-in for MaterialDesignThemes.Wpf and MaterialDesignColors (compile-time WPF controls and types):
// only the members the add-in's views use. WPF itself does not run here.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>A content panel with a card's look.</summary>
    public class Card : ContentControl { }

    public enum PackIconKind { Incognito }

    /// <summary>An icon chosen by its kind.</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    /// <summary>Messages waiting to be shown by a Snackbar, oldest first.</summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> messages = new Queue<object>();

        public void Enqueue<TArgument>(object content, object actionContent, Action<TArgument> actionHandler,
            TArgument actionArgument, bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            lock (messages)
                messages.Enqueue(content);
        }
    }

    /// <summary>Shows the messages of its queue.</summary>
    public class Snackbar : Control
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null));

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }
    }

    /// <summary>{materialDesign:MessageQueue}: a new queue.</summary>
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }
}

namespace MaterialDesignColors
{
    /// <summary>A named colour with the colour to draw on it.</summary>
    public class Hue
    {
        public Hue(string name, Color color, Color foreground) { }
    }
}
