/*
 * Dialog content contract: flags choose which of OK, Yes, No, Cancel, Apply and Reset show and
 * whether OK is enabled, with matching handlers, async OK and Cancel forms, and a Closed hook. It
 * also holds a plain and a translatable title, bottom button content, a lower bar flag, a WinForms
 * DialogResult, the owning SHDialog and a width limit switch.
 */
using System.Threading.Tasks;
using WelraLix;

namespace SimHub.Plugins.UI
{
    public interface ISHDialogContent
    {
        bool ShowOk { get; }
        bool ShowYes { get; }
        bool ShowNo { get; }
        bool ShowCancel { get; }
        bool ShowApply { get; }
        bool ShowReset { get; }
        bool IsOkEnabled { get; }
        bool Ok();
        Task<bool> OkAsync();
        Task<bool> CancelAsync();
        bool Cancel();
        bool Apply();
        void Reset();
        void Closed();
        bool Yes();
        bool No();

        string Title { get; set; }

        ITranslatableString TranslatableTitle { get; set; }

        object LeftBottomButtonContent { get; }

        object RightBottomButtonContent { get; }

        bool ShowLowerContentBar { get; }

        System.Windows.Forms.DialogResult DialogResult { get; set; }

        SHDialog Dialog { get; set; }

        bool EnableLimitedWidth { get; set; }
    }
}
