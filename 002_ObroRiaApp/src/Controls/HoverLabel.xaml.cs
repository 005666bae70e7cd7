/*
 * Backs a templated label with up to two optional action buttons, and exposes its text, padding,
 * hover background, button content, icons and confirmation content as dependency properties for
 * XAML to set or bind. LabelText reaches the named HoverLabelContent text element through a change
 * callback, not through a binding. Each button click first raises a bubbling routed event for the
 * host to handle. Then, if that button's confirmation value is set, it shows the button's popup
 * for a short time as feedback.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ObroRia.Common;

namespace ObroRia.App.Controls
{
    public partial class HoverLabel
    {

        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register("HoverBackground", typeof (string), typeof (HoverLabel),
                                        new PropertyMetadata("#eeeeee"));

        public object HoverBackground
        {
            get { return GetValue(HoverBackgroundProperty); }
            set { SetValue(HoverBackgroundProperty, value); }
        }

        /// <summary>
        /// The default gives 10 units of left padding, 6 of right padding and none at the top or
        /// bottom.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register(
                "Padding", typeof (Thickness), typeof (HoverLabel), new PropertyMetadata(new Thickness(10,0,6,0)));

        public Thickness Padding
        {
            get { return (Thickness) GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof (string), typeof (HoverLabel),
            new PropertyMetadata(string.Empty, OnLabelTextChanged));

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes. While LabelText keeps its default
        /// empty string, HoverLabelContent keeps whatever text the markup gives it, until LabelText
        /// is first set to something different.
        /// </summary>
        private static void OnLabelTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            HoverLabel w = obj as HoverLabel;
            if (w != null)
            {
                w.HoverLabelContent.Text = (string)args.NewValue;
            }
        }
        
        public static readonly DependencyProperty Button1ContentProperty =
            DependencyProperty.Register("Button1Content", typeof(object), typeof(HoverLabel));

        public object Button1Content
        {
            get { return GetValue(Button1ContentProperty); }
            set { SetValue(Button1ContentProperty, value); }
        }

        /// <summary>
        /// Turns the confirmation popup on or off: when this is null, a click only raises
        /// Button1Click.
        /// </summary>
        public static readonly DependencyProperty Button1ConfirmProperty =
            DependencyProperty.Register("Button1Confirm", typeof(object), typeof(HoverLabel));

        public object Button1Confirm
        {
            get { return GetValue(Button1ConfirmProperty); }
            set { SetValue(Button1ConfirmProperty, value); }
        }
        
        public static readonly DependencyProperty Button1IconProperty =
            DependencyProperty.Register("Button1Icon", typeof (Style), typeof (HoverLabel));

        public Style Button1Icon
        {
            get { return (Style) GetValue(Button1IconProperty); }
            set { SetValue(Button1IconProperty, value); }
        }

        public static readonly RoutedEvent Button1ClickEvent =
            EventManager.RegisterRoutedEvent("Button1Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverLabel));

        public event RoutedEventHandler Button1Click
        {
            add { AddHandler(Button1ClickEvent, value); }
            remove { RemoveHandler(Button1ClickEvent, value); }
        }

        /// <summary>
        /// The markup wires this handler to the first button. The routed event is raised before the
        /// confirmation check, so handlers run on every click whether or not the popup appears.
        /// </summary>
        private void Button1ClickHandler(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(Button1ClickEvent));

            if (Button1Confirm == null)
                return;

            // A click while the popup is already open does not restart the timer, so the popup
            // still closes 600 ms after the click that opened it.
            if (!Button1Popup.IsOpen)
            {
                Button1Popup.IsOpen = true;
                // The continuation is not tied to the UI thread, so closing the popup goes back
                // through the Dispatcher. Setting IsOpen from another thread would throw, because
                // WPF elements belong to the thread that created them.
                Task.Delay(600).ContinueWith(_ => Dispatcher.Invoke(() => Button1Popup.IsOpen = false));
            }
        }

        public static readonly DependencyProperty Button2ContentProperty =
            DependencyProperty.Register("Button2Content", typeof(object), typeof(HoverLabel));

        public object Button2Content
        {
            get { return GetValue(Button2ContentProperty); }
            set { SetValue(Button2ContentProperty, value); }
        }

        public static readonly DependencyProperty Button2ConfirmProperty =
            DependencyProperty.Register("Button2Confirm", typeof(object), typeof(HoverLabel));

        public object Button2Confirm
        {
            get { return GetValue(Button2ConfirmProperty); }
            set { SetValue(Button2ConfirmProperty, value); }
        }
        
        public static readonly DependencyProperty Button2IconProperty =
            DependencyProperty.Register("Button2Icon", typeof(Style), typeof(HoverLabel));

        public Style Button2Icon
        {
            get { return (Style)GetValue(Button2IconProperty); }
            set { SetValue(Button2IconProperty, value); }
        }

        public static readonly RoutedEvent Button2ClickEvent =
            EventManager.RegisterRoutedEvent("Button2Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverLabel));

        public event RoutedEventHandler Button2Click
        {
            add { AddHandler(Button2ClickEvent, value); }
            remove { RemoveHandler(Button2ClickEvent, value); }
        }

        /// <summary>
        /// This follows the same flow as Button1ClickHandler, using the second button's
        /// confirmation value, popup and routed event.
        /// </summary>
        private void Button2ClickHandler(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(Button2ClickEvent));

            if (Button2Confirm == null)
                return;

            if (!Button2Popup.IsOpen)
            {
                Button2Popup.IsOpen = true;
                Task.Delay(600).ContinueWith(_ => Dispatcher.Invoke(() => Button2Popup.IsOpen = false));
            }
        }

        public HoverLabel()
        {
            InitializeComponent();
        }
    }
}
