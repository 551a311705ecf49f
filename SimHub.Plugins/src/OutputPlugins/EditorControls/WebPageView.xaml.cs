/*
 * Hosts a browser from CWebBrowserFactory inside the panel b. A new browser is created on every
 * Loaded and removed on Unloaded or Dispose. Changing Adress reloads the page only once a browser
 * exists; before that, InitBrowser picks the address up. Exceptions thrown while loading are
 * swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.EditorControls;

/// <summary>
/// WebPageView.xaml 的交互逻辑
/// </summary>
public partial class WebPageView : UserControl, IDisposable
{
    public static readonly DependencyProperty AdressProperty = DependencyProperty.Register(nameof(Adress), typeof(string), typeof(WebPageView), new PropertyMetadata("", addressChanged));
    public static readonly DependencyProperty AllowTransparencyProperty = DependencyProperty.Register(nameof(AllowTransparency), typeof(bool), typeof(UserControl), new PropertyMetadata(false, transparencychanged));
    /// <summary>
    /// Holds the browser instance that Loaded creates and that Unloaded or Dispose tears down.
    /// </summary>
    protected ICWebBrowser myBrowser;

    public WebPageView()
    {
        this.InitializeComponent();
        this.Unloaded += this.WebPageView_Unloaded;
        this.Loaded += this.WebPageView_Loaded;
    }

    private void WebPageView_Loaded(object sender, RoutedEventArgs e)
    {
        this.InitBrowser();
    }

    private void WebPageView_Unloaded(object sender, RoutedEventArgs e)
    {
        this.RemoveBrowser();
    }

    private void RemoveBrowser()
    {
        if (this.myBrowser != null)
        {
            // The browser is taken out of the visual tree before it is disposed.
            this.b.Children.Clear();
            if (this.myBrowser != null)
            {
                this.myBrowser.Dispose();
            }
        }
    }

    /// <summary>
    /// Loaded can fire more than once, so any earlier browser is removed and disposed before a new
    /// one is made.
    /// </summary>
    private void InitBrowser()
    {
        this.b.Children.Clear();
        if (this.myBrowser != null)
        {
            this.myBrowser.Dispose();
        }

        this.myBrowser = CWebBrowserFactory.GetInstance(false);
        this.b.Children.Add(this.myBrowser as UIElement);
        (this.myBrowser as FrameworkElement).DataContext = null;
        try
        {
            // A failed load is ignored so that loading the control does not throw.
            this.myBrowser.Load(this.Adress);
        }
        catch
        {
        }
    }

    public string Adress
    {
        get => (string)GetValue(AdressProperty);
        set => SetValue(AdressProperty, value);
    }

    public object Browser { get; }

    public bool AllowTransparency
    {
        get => (bool)GetValue(AllowTransparencyProperty);
        set => SetValue(AllowTransparencyProperty, value);
    }

    private static void transparencychanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void addressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // Before Loaded there is no browser yet, and the new address is used later by
            // InitBrowser.
            if ((d as WebPageView).myBrowser != null)
            {
                (d as WebPageView).myBrowser.Load((string)e.NewValue);
            }
        }
        catch
        {
        }
    }


    /// <summary>
    /// Disposing only removes the hosted browser; the Loaded and Unloaded handlers stay attached.
    /// </summary>
    public void Dispose()
    {
        this.RemoveBrowser();
    }
}
