/*
 * Shows an in-app message box built on SHDialogContentBase and reports the pressed button as a
 * WinForms DialogResult. Every Show overload funnels into ShowInternal. ShowInternal creates the
 * box, maps the WPF MessageBoxButton choice onto Show flags, awaits ShowDialogWindowAsync and
 * packages the result together with the DontAskAgain value. Overloads without an owner ask Win32
 * for the active window handle and look for a matching open WPF window. When none matches, null is
 * passed on as the owner.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using SimHub.Plugins.UI;
using FormDialogResult = System.Windows.Forms.DialogResult;

namespace SimHub.Plugins.Styles;

public partial class SHMessageBox : SHDialogContentBase {
    /// <summary>
    /// Set from the showDontAskAgain argument; DontAskAgain is the value read back once the dialog
    /// finishes.
    /// </summary>
    public static readonly DependencyProperty ShowDontAskAgainProperty = DependencyProperty.Register(nameof(ShowDontAskAgain),
        typeof(bool), typeof(SHMessageBox), new PropertyMetadata(false));

    public bool ShowDontAskAgain {
        get => (bool)GetValue(ShowDontAskAgainProperty);
        set => SetValue(ShowDontAskAgainProperty, value);
    }

    public static readonly DependencyProperty DontAskAgainProperty = DependencyProperty.Register(nameof(DontAskAgain),
        typeof(bool), typeof(SHMessageBox), new PropertyMetadata(false));

    public bool DontAskAgain {
        get => (bool)GetValue(DontAskAgainProperty);
        set => SetValue(DontAskAgainProperty, value);
    }

    /// <summary>
    /// Win32 call that returns the active window attached to the calling thread's message queue, or
    /// zero if there is none.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern nint GetActiveWindow();

    public SHMessageBox() {
        InitializeComponent();
    }

    /// <summary>
    /// Returned only by the overloads that take showDontAskAgain; its setters are internal, so only
    /// this assembly fills it.
    /// </summary>
    public class SHMessageBoxResult {
        public FormDialogResult DialogResult { get; internal set; }
        public bool DontAskAgain { get; internal set; }
    }

    /// <summary>
    /// Defaults to an empty caption, a single OK button and the information icon.
    /// </summary>
    public static async Task<FormDialogResult> Show(string messageBoxText) {
        return await Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public static async Task<FormDialogResult> Show(FrameworkElement owner, string messageBoxText) {
        return await Show(owner, messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public static async Task<FormDialogResult> Show(string messageBoxText,
        string caption,
        MessageBoxButton messageBoxButton,
        MessageBoxImage messageBoxImage) {
        var hwnd = GetActiveWindow();

        // FirstOrDefault yields null when no open application window has the active handle.
        return await Show(Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(window => new WindowInteropHelper(window).Handle == hwnd), messageBoxText, caption, messageBoxButton,
            messageBoxImage);
    }

    /// <summary>
    /// Caption-only shortcut with OK and the information icon, visible only within this assembly.
    /// </summary>
    internal static async Task<FormDialogResult> Show(string messageBoxText, string caption) {
        return await Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public static async Task<FormDialogResult> Show(FrameworkElement owner,
        string messageBoxText,
        string caption,
        MessageBoxButton messageBoxButton,
        MessageBoxImage messageBoxImage) {
        // The don't-ask-again value is discarded here, since this path always passes false.
        var result = await ShowInternal(owner, messageBoxText, caption, messageBoxButton, messageBoxImage, false);
        return result.DialogResult;
    }

    public static async Task<SHMessageBoxResult> Show(string messageBoxText,
        string caption,
        MessageBoxButton messageBoxButton,
        MessageBoxImage messageBoxImage,
        bool showDontAskAgain) {
        var hwnd = GetActiveWindow();

        // Same owner lookup as the overload above, but the full result is returned so callers can
        // read DontAskAgain.
        return await ShowInternal(Application.Current.Windows
            .OfType<Window>()
            .FirstOrDefault(window => new WindowInteropHelper(window).Handle == hwnd), messageBoxText, caption, messageBoxButton, messageBoxImage, showDontAskAgain);
    }    

    public static async Task<SHMessageBoxResult> ShowInternal(FrameworkElement owner,
        string messageBoxText,
        string caption,
        MessageBoxButton messageBoxButton,
        MessageBoxImage messageBoxImage,
        bool showDontAskAgain) {
        var box = new SHMessageBox {
            Message = messageBoxText,
            MessageBoxImage = messageBoxImage,
            Title = caption,
            ShowDontAskAgain = showDontAskAgain
        };

        // A MessageBoxButton value with no matching case leaves every button flag untouched.
        switch (messageBoxButton) {
            case MessageBoxButton.OK:
                box.ShowOk = true;
                break;
            case MessageBoxButton.OKCancel:
                box.ShowOk = true;
                box.ShowCancel = true;
                break;
            case MessageBoxButton.YesNo:
                box.ShowYes = true;
                box.ShowNo = true;
                break;
            case MessageBoxButton.YesNoCancel:
                box.ShowYes = true;
                box.ShowNo = true;
                box.ShowCancel = true;
                break;
        }

        // DontAskAgain is read only after the awaited dialog task completes, so it holds the box's
        // value at that moment.
        return new SHMessageBoxResult {
            DialogResult = await box.ShowDialogWindowAsync(owner),
            DontAskAgain = box.DontAskAgain
        };
    }

    /// <summary>
    /// None by default, meaning no icon kind is selected.
    /// </summary>
    public static readonly DependencyProperty MessageBoxImageProperty = DependencyProperty.Register(nameof(MessageBoxImage), typeof(MessageBoxImage), typeof(SHMessageBox), new PropertyMetadata(MessageBoxImage.None));

    public MessageBoxImage MessageBoxImage
    {
        get => (MessageBoxImage)GetValue(MessageBoxImageProperty);
        set => SetValue(MessageBoxImageProperty, value);
    }

    /// <summary>
    /// Empty string by default, so binding to Message never yields null unless null is set
    /// explicitly.
    /// </summary>
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(SHMessageBox), new PropertyMetadata(string.Empty));

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }
}
