/*
 * Exposes the content control shown behind a dialog and an optional overlay element placed over
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TaltaZa.Dialogs
{
    /// <summary>
    /// ダイアログ表示時に操作を制御するための契約。
    /// </summary>
    public interface IDialogHost
    {
        ContentControl Host { get; }              // background コンテンツ
        FrameworkElement? Overlay { get; }
    }
}
