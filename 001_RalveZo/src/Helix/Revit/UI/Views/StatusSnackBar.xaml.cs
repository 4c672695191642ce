/*
 * Shows status messages in a Material Design snackbar. Each message becomes a button with a
 * colored icon and the text, and clicking it runs whatever command is bound to ShowStatusReport.
 * The constructor parses the button template from XAML once, and every enqueued button shares it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using RalveZo.Helix.Revit.UI.Helpers.Enum;
using MaterialDesignThemes.Wpf;
using Brushes = System.Windows.Media.Brushes;

namespace RalveZo.Helix.Revit.UI.Views
{
    public partial class StatusSnackBar
    {
        private ControlTemplate blankButtonControlTemplate;

        public StatusSnackBar()
        {
            InitializeComponent();

            blankButtonControlTemplate = MakeBlankButtonTemplate();
        }


        #region Properties

        /// <summary>
        /// Registered so the command can be bound from XAML; the default is null, so until bound,
        /// clicking a message button runs nothing.
        /// </summary>
        public static readonly DependencyProperty ShowStatusReportProperty = DependencyProperty.Register(
            nameof(ShowStatusReport), typeof(ICommand), typeof(StatusSnackBar), new PropertyMetadata(default(ICommand)));

        public ICommand ShowStatusReport
        {
            get => (ICommand)GetValue(ShowStatusReportProperty);
            set => SetValue(ShowStatusReportProperty, value);
        }

        #endregion





        #region Method

        public void EnqueueSnackBarMessage(string message, ReportType reportType)
        {
            var snackbarQueue = snackbarMessage.MessageQueue;

            // If the snackbar has no queue attached, the message is dropped without any error.
            if (snackbarQueue is null)
            {
                return;
            }

            SolidColorBrush iconColor;

            // Icon color encodes severity: green for Success, light yellow for Notification, and
            // pink for Fail and any other value.
            switch (reportType)
            {
                case ReportType.Success:
                    iconColor = new SolidColorBrush(Colors.LightGreen);
                    break;
                case ReportType.Notification:
                    iconColor = new SolidColorBrush(Colors.LightGoldenrodYellow);
                    break;
                case ReportType.Fail:
                    iconColor = new SolidColorBrush(Colors.Pink);
                    break;
                default:
                    iconColor = new SolidColorBrush(Colors.Pink);
                    break;
            }

            var panel = new StackPanel
            {
                Name = "snackPanel",
                Orientation = Orientation.Horizontal
            };

            var icon = new PackIcon
            {
                Kind = PackIconKind.Incognito,
                Foreground = iconColor,
                Margin = new Thickness(0, 0, 5, 0)
            };

            var textBlock = new TextBlock
            {
                Text = message
            };

            panel.Children.Add(icon);
            panel.Children.Add(textBlock);

            var stackBtn = new Button()
            {
                Content = panel,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(0),
                Command = ShowStatusReport,
                Foreground = new SolidColorBrush(Colors.WhiteSmoke),
                Template = blankButtonControlTemplate
            };

       

            // Passes the button as content, "❌" as action text, and an empty action handler that
            // takes the message as its argument. Promote is false, and neverConsiderToBeDuplicate
            // is true, so repeated identical messages all appear. Each shows for 2.75 seconds.
            snackbarQueue.Enqueue(stackBtn, "❌", param => { } , message,
                false, true, TimeSpan.FromSeconds(2.75));
        }


        ControlTemplate MakeBlankButtonTemplate()
        {
            // Holds only a vertically centered ContentPresenter, so the button shows its content
            // without the default button chrome.
            var xamlTemplate = "<ControlTemplate TargetType=\"Button\"><Grid VerticalAlignment=\"Center\"><ContentPresenter/></Grid></ControlTemplate>";

            // The default prefix must map to the WPF presentation namespace, or the parser cannot
            // resolve ControlTemplate, Grid and ContentPresenter.
            var xmlns = new ParserContext();
            xmlns.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            xmlns.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            xmlns.XmlnsDictionary.Add("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            xmlns.XmlnsDictionary.Add("sys", "clr-namespace:System;assembly=mscorlib");

            // If the parse result is not a ControlTemplate, the as cast yields null.
            return XamlReader.Parse(xamlTemplate, xmlns) as ControlTemplate;
        }

        #endregion
    }
}
