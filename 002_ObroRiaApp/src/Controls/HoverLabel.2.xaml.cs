/*
 * A label with text and two buttons, each button exposed through a content value, an icon Style
 * and a bubbling click event. LabelText is copied into the HoverLabelContent element by its change
 * callback; the content and icon properties have no callbacks, so this class only stores them. The
 * two private click handlers re-raise a click as Button1Click or Button2Click from the HoverLabel
 * itself, so outer elements can handle one named event per button.
 */
using System.Windows;

namespace ObroRia.App.Controls
{
    #region custom dependency properties

    public partial class HoverLabel
    {
        /// <summary>
        /// The default is string.Empty and the callback runs only after a change, so until then
        /// HoverLabelContent keeps the text from its markup.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            nameof(LabelText), typeof(string), typeof(HoverLabel), new PropertyMetadata(string.Empty, OnLabelTextChanged));

        public static readonly DependencyProperty Button1ContentProperty = DependencyProperty.Register(
            nameof(Button1Content), typeof(object), typeof(HoverLabel));

        public static readonly DependencyProperty Button1IconProperty = DependencyProperty.Register(
            nameof(Button1Icon), typeof(Style), typeof(HoverLabel));

        /// <summary>
        /// Bubble routing lets any ancestor handle the click by attaching to
        /// HoverLabel.Button1Click.
        /// </summary>
        public static readonly RoutedEvent Button1ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Button1Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverLabel));

        public static readonly DependencyProperty Button2ContentProperty = DependencyProperty.Register(
            nameof(Button2Content), typeof(object), typeof(HoverLabel));

        public static readonly DependencyProperty Button2IconProperty = DependencyProperty.Register(
            nameof(Button2Icon), typeof(Style), typeof(HoverLabel));

        public static readonly RoutedEvent Button2ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Button2Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverLabel));
    }

    #endregion

    #region property callbacks

    public partial class HoverLabel
    {
        public HoverLabel()
        {
            InitializeComponent();
        }

        private static void OnLabelTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is HoverLabel control)
            {
                control.HoverLabelContent.Text = (string)args.NewValue;
            }
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public object Button1Content
        {
            get => GetValue(Button1ContentProperty);
            set => SetValue(Button1ContentProperty, value);
        }

        public Style Button1Icon
        {
            get => (Style)GetValue(Button1IconProperty);
            set => SetValue(Button1IconProperty, value);
        }

        public event RoutedEventHandler Button1Click
        {
            add => AddHandler(Button1ClickEvent, value);
            remove => RemoveHandler(Button1ClickEvent, value);
        }

        private void Button1ClickHandler(object sender, RoutedEventArgs e)
        {
            // The new arguments carry no source, so RaiseEvent sets it to this HoverLabel. The
            // incoming e is not marked handled, so the inner click keeps bubbling as well.
            RaiseEvent(new RoutedEventArgs(Button1ClickEvent));
        }

        public object Button2Content
        {
            get => GetValue(Button2ContentProperty);
            set => SetValue(Button2ContentProperty, value);
        }

        public Style Button2Icon
        {
            get => (Style)GetValue(Button2IconProperty);
            set => SetValue(Button2IconProperty, value);
        }

        public event RoutedEventHandler Button2Click
        {
            add => AddHandler(Button2ClickEvent, value);
            remove => RemoveHandler(Button2ClickEvent, value);
        }

        private void Button2ClickHandler(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(Button2ClickEvent));
        }
    }

    #endregion
}
