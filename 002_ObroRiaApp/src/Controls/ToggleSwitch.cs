/*
 * Switch-style toggle built on ToggleButton, so its checked state, clicking, and Checked and
 * Unchecked events all come from the base class. It adds only dependency properties: a header, on
 * and off content with their templates, and a loading flag, which its control template is expected
 * to display. The class itself contains no drawing or state logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObroRia.App.Controls
{
    /// <summary>
    /// These attributes name the elements a control template should supply. The class never looks
    /// them up, so nothing here fails when a template lacks them.
    /// </summary>
    [TemplatePart(Name = "HeaderContentPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "OffContentPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "OnContentPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "OuterBorder", Type = typeof(System.Windows.Shapes.Rectangle))]
    [TemplatePart(Name = "SwitchKnobBounds", Type = typeof(System.Windows.Shapes.Rectangle))]
    [TemplatePart(Name = "SwitchKnob", Type = typeof(Grid))]
    [TemplatePart(Name = "SwitchKnobOn", Type = typeof(System.Windows.Shapes.Ellipse))]
    [TemplatePart(Name = "SwitchKnobOff", Type = typeof(System.Windows.Shapes.Ellipse))]
    public class ToggleSwitch : ToggleButton
    {
        /// <summary>
        /// Header and HeaderTemplate follow the usual content-plus-template pairing: the template,
        /// when set, decides how the header object is rendered.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), new PropertyMetadata(null));
        public object Header 
        { 
            get => GetValue(HeaderProperty); 
            set => SetValue(HeaderProperty, value); 
        }

        /// <summary>
        /// OnContent defaults to the string "On" and OffContent to "Off", so the switch has labels
        /// without any setup; any object can replace them.
        /// </summary>
        public static readonly DependencyProperty OnContentProperty = 
            DependencyProperty.Register("OnContent", typeof(object), typeof(ToggleSwitch), new PropertyMetadata("On"));
        public object OnContent 
        { 
            get => GetValue(OnContentProperty); 
            set => SetValue(OnContentProperty, value); 
        }
        public static readonly DependencyProperty OffContentProperty = 
            DependencyProperty.Register("OffContent", typeof(object), typeof(ToggleSwitch), new PropertyMetadata("Off"));
        public object OffContent 
        { 
            get => GetValue(OffContentProperty); 
            set => SetValue(OffContentProperty, value); 
        }
        public static readonly DependencyProperty HeaderTemplateProperty = 
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(ToggleSwitch), new PropertyMetadata(null));
        public DataTemplate HeaderTemplate 
        { 
            get => (DataTemplate) GetValue(HeaderTemplateProperty); 
            set => SetValue(HeaderTemplateProperty, value); 
        }
        public static readonly DependencyProperty OnContentTemplateProperty = 
            DependencyProperty.Register("OnContentTemplate", typeof(DataTemplate), typeof(ToggleSwitch), new PropertyMetadata(null));
        public DataTemplate OnContentTemplate 
        { 
            get => (DataTemplate) GetValue(OnContentTemplateProperty); 
            set => SetValue(OnContentTemplateProperty, value); 
        }
        public static readonly DependencyProperty OffContentTemplateProperty = 
            DependencyProperty.Register("OffContentTemplate", typeof(DataTemplate), typeof(ToggleSwitch), new PropertyMetadata(null));
        public DataTemplate OffContentTemplate 
        { 
            get => (DataTemplate) GetValue(OffContentTemplateProperty); 
            set => SetValue(OffContentTemplateProperty, value); 
        }
        /// <summary>
        /// This is a plain flag with no callback. Nothing here blocks toggling while it is true, so
        /// any loading display or disabling must come from the template or the caller.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = 
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(ToggleSwitch), new PropertyMetadata(false));
        public bool IsLoading 
        {
            get => (bool) GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public ToggleSwitch()
        {
            // Points theme style lookup at ToggleSwitch, so its own default style is used instead
            // of ToggleButton's.
            DefaultStyleKey = typeof(ToggleSwitch);
        }
    }
}
