// Stand-in for the imaging-store WPF UI library (xmlns "http://kodakimagingstore.com/ui"), written from what
// CalneVio.Documents's views set: an image reference, a hyperlink, a selectable item style and panel, and two attached settings.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;

[assembly: XmlnsDefinition("http://kodakimagingstore.com/ui", "KisWpfApplication")]

namespace KisWpfApplication
{
    /// <summary>An image named by its URL, kept as a resource.</summary>
    public class ImageFormat
    {
        public string Url { get; set; }
    }

    /// <summary>A text link that opens its target (an absolute URL) in the browser when clicked.</summary>
    public class KuiHyperlink : TextBlock
    {
        private readonly Hyperlink _link = new Hyperlink();
        private readonly Run _run = new Run();

        public KuiHyperlink()
        {
            _link.Inlines.Add(_run);
            Inlines.Add(_link);
            _link.Click += (s, e) =>
            {
                Uri target;
                if (Uri.TryCreate(TargetUrl, UriKind.Absolute, out target))
                    Process.Start(target.AbsoluteUri);
            };
        }

        public new string Text
        {
            get { return _run.Text; }
            set { _run.Text = value; }
        }

        public string TargetUrl { get; set; }

        public TextAlignment Align
        {
            get { return TextAlignment; }
            set { TextAlignment = value; }
        }
    }

    /// <summary>The tracking name of an element for usage statistics (none are sent).</summary>
    public static class WebAnalytics
    {
        public static readonly DependencyProperty TrackingNameProperty =
            DependencyProperty.RegisterAttached("TrackingName", typeof(string), typeof(WebAnalytics));

        public static string GetTrackingName(DependencyObject d) { return (string)d.GetValue(TrackingNameProperty); }
        public static void SetTrackingName(DependencyObject d, string value) { d.SetValue(TrackingNameProperty, value); }
    }

    /// <summary>Turns keyboard navigation (arrow keys, Tab inside) on for an items control.</summary>
    public static class KeyboardNavigationHelper
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(KeyboardNavigationHelper),
                new PropertyMetadata(false, (d, e) =>
                {
                    if ((bool)e.NewValue)
                    {
                        KeyboardNavigation.SetDirectionalNavigation(d, KeyboardNavigationMode.Contained);
                        KeyboardNavigation.SetTabNavigation(d, KeyboardNavigationMode.Once);
                    }
                }));

        public static bool GetIsEnabled(DependencyObject d) { return (bool)d.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject d, bool value) { d.SetValue(IsEnabledProperty, value); }
    }

    public enum BorderMode { None, Always, TemplateSpecified }

    public enum HoverItemStyle { None, Background, Border }

    /// <summary>
    /// A list item container style: padding and border, a background for selected and hovered items and a border
    /// brush for the selected one. Its content is the item's layout: it is loaded as a template (as WPF loads a
    /// DataTemplate's content) and becomes each item's content template, so every item gets its own copy.
    /// </summary>
    [ContentProperty("Content")]
    public class DecoratedItemStyle : Style
    {
        private readonly DataTemplate _itemTemplate = new DataTemplate();

        public DecoratedItemStyle()
        {
            TargetType = typeof(ListBoxItem);
        }

        [XamlDeferLoad("System.Windows.TemplateContentLoader, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
            "System.Windows.FrameworkElement, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")]
        public TemplateContent Content
        {
            get { return _itemTemplate.Template; }
            set
            {
                _itemTemplate.Template = value;
                Setters.Add(new Setter(ContentControl.ContentTemplateProperty, _itemTemplate));
            }
        }

        public BorderMode BorderMode { get; set; }

        public HoverItemStyle HoverItemStyle { get; set; }

        public Thickness BorderThickness
        {
            set { Setters.Add(new Setter(Control.BorderThicknessProperty, value)); }
        }

        public Thickness Padding
        {
            set { Setters.Add(new Setter(Control.PaddingProperty, value)); }
        }

        public Brush SelectedBackground
        {
            set { AddTrigger(ListBoxItem.IsSelectedProperty, Control.BackgroundProperty, value); }
        }

        public Brush HoverBackground
        {
            set { AddTrigger(UIElement.IsMouseOverProperty, Control.BackgroundProperty, value); }
        }

        public Brush ActiveBorderBrush
        {
            set { AddTrigger(ListBoxItem.IsSelectedProperty, Control.BorderBrushProperty, value); }
        }

        private void AddTrigger(DependencyProperty condition, DependencyProperty property, object value)
        {
            var trigger = new Trigger { Property = condition, Value = true };
            trigger.Setters.Add(new Setter(property, value));
            Triggers.Add(trigger);
        }
    }

    /// <summary>A panel around an item that shows a highlight while the item is selected.</summary>
    public class DecoratedPanel : Border
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DecoratedPanel),
                new PropertyMetadata(false, (d, e) => ((DecoratedPanel)d).BorderThickness = new Thickness((bool)e.NewValue ? 1 : 0)));

        public DecoratedPanel()
        {
            BorderBrush = SystemColors.HighlightBrush;
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }
}
