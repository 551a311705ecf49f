/*
 * Highlights whichever UI element is under the mouse and shows the translation entries attached to
 * it and its ancestors. Start hooks a once-per-frame rendering callback that finds the hovered
 * element. Whenever that element changes, the callback swaps the old adorner for a new
 * InspectorAdorner, which draws a blue frame and a panel listing each key with its translated
 * text. Static fields hold the hovered element, the adorner and its layer, so CollectCurrent and
 * Stop act on whatever the callback last set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using WelraLix;

namespace SimHubWPF.Translator.Inspector
{
    public static class TranslationInspectorService
    {
        /// <summary>
        /// The layer the current adorner was added to; RemoveAdorner needs it to take that adorner
        /// off again.
        /// </summary>
        private static AdornerLayer adornerLayer;
        private static UIElement lastElement;
        private static InspectorAdorner adorner;

        /// <summary>
        /// 最後にマウスで指した要素から親方向へ SLocStorage の添付情報を走査し、
        /// 翻訳情報のリストを返す。
        /// </summary>
        public static List<SLoc> CollectCurrent()
        {
            // Until the render callback has seen a hovered element, the result is an empty list.
            if (lastElement == null) return new List<SLoc>();
            return CollectTranslations(lastElement);
        }

        /// <summary>
        /// 要素ツリーを走査して翻訳情報を取得
        /// </summary>
        private static List<SLoc> CollectTranslations(DependencyObject element)
        {
            var result = new List<SLoc>();

            // Entries are gathered from the element itself first, then from each ancestor outward,
            // so the nearest ones come first in the list.
            var current = element;
            while (current != null)
            {
                var slocs = SLocStorage.GetAttached(current);
                if (slocs != null)
                    result.AddRange(slocs);

                current = GetParent(current);
            }

            return result;
        }

        private static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;

            // The visual parent is tried first, then the logical parent, and last the Parent
            // property of a FrameworkContentElement.
            var vis = VisualTreeHelper.GetParent(obj);
            if (vis != null)
                return vis;

            var logical = LogicalTreeHelper.GetParent(obj);
            if (logical != null)
                return logical;

            if (obj is FrameworkContentElement fce)
                return fce.Parent;

            return null;
        }

        public static void Start()
        {
            // OnRender then runs once per rendered frame until Stop detaches it.
            System.Windows.Media.CompositionTarget.Rendering += OnRender;
        }

        public static void Stop()
        {
            System.Windows.Media.CompositionTarget.Rendering -= OnRender;
            RemoveAdorner();
        }

        private static void OnRender(object sender, EventArgs e)
        {
            // When the mouse is over nothing, or over something that is not a DependencyObject,
            // the highlight is cleared.
            if (!(System.Windows.Input.Mouse.DirectlyOver is DependencyObject depObj))
            {
                RemoveAdorner();
                return;
            }

            var uiel = FindVisualAncestor<UIElement>(depObj);
            if (uiel == null)
            {
                RemoveAdorner();
                return;
            }

            // The adorner is rebuilt only when the hovered element changes, or when it was
            // removed. For example, after the mouse leaves and returns to the same element,
            // lastElement still matches but adorner is null.
            if (uiel != lastElement || adorner == null)
            {
                lastElement = uiel;
                UpdateAdorner(uiel);
            }
        }


        private static T FindVisualAncestor<T>(DependencyObject obj)
            where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T t)
                    return t;

                // A failed parent lookup ends the search with null, so OnRender clears the
                // highlight.
                try
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                catch
                {
                    // 非対応 DependencyObject の可能性
                    return null;
                }
            }
            return null;
        }

        private static void UpdateAdorner(UIElement element)
        {
            // This must run before adornerLayer is overwritten, because RemoveAdorner uses the
            // layer that holds the previous adorner.
            RemoveAdorner();
            if (element == null) return;

            adornerLayer = AdornerLayer.GetAdornerLayer(element);
            // With no adorner layer, adorner stays null, so OnRender tries again on the next
            // frame.
            if (adornerLayer == null) return;

            var tag = CollectTranslations(element);

            // 使い回ししない → 対象ごとに生成
            adorner = new InspectorAdorner(element, tag);
            adornerLayer.Add(adorner);
        }

        private static void RemoveAdorner()
        {
            if (adornerLayer != null && adorner != null)
            {
                adornerLayer.Remove(adorner);
                adorner = null;
            }
        }
    }

    public class InspectorAdorner : Adorner
    {
        private readonly UIElement adorned;
        private readonly List<SLoc> slocs;

        public InspectorAdorner(UIElement element, List<SLoc> slocs)
            : base(element)
        {
            adorned = element;
            this.slocs = slocs;
            // If the adorner could be hit, Mouse.DirectlyOver would report the adorner itself
            // instead of the element beneath it.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // 枠線
            var rect = new Rect(AdornedElement.RenderSize);
            dc.DrawRectangle(null, new Pen(Brushes.DeepSkyBlue, 2), rect);

            // 翻訳キー
            if (slocs != null && slocs.Count > 0)
            {
                var text = new FormattedText(
                    string.Join("\n", slocs.Select(s => $"{s.ResourceKey} → \"{s.Translate()}\"")),
                    System.Globalization.CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Consolas"),
                    12,
                    Brushes.Yellow,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);

                // The panel sits 4 units below the element with 4 units of padding on each side. A
                // 100×30 text gets a 108×38 box, with the text drawn 4 units in.
                var origin = new Point(0, rect.Height + 4);
                dc.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)),
                    null,
                    new Rect(origin, new Size(text.Width + 8, text.Height + 8)));
                dc.DrawText(text, new Point(origin.X + 4, origin.Y + 4));
            }
        }
    }
}
