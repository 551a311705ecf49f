/*
 * Builds the two candidate positions that a WPF custom-placement popup, such as a tooltip, tries
 * around its target: first on the sides named by VerticalPlacement and HorizontalPlacement, then
 * mirrored to the opposite sides. Each axis is computed on its own into a two-element array of
 * offsets. Index 0 holds the preferred side and index 1 the mirrored side, and the two arrays are
 * then paired into CustomPopupPlacement values.
 */
using TaltaZa.WPF.Enums;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TaltaZa.WPF.Behaviors
{
    public class CustomToolTipPrioritizedPlacementBehavior : CustomToolTipPlacementBehavior
    {
        /// <summary>
        /// WPF tries the returned placements in array order, so the preferred one must stay first.
        /// The primary axis tells WPF which way to move a popup that overlaps a screen edge.
        /// </summary>
        protected override CustomPopupPlacement[] CalculatePopupPlacement(Size popupSize, Size targetSize, Point offset)
        {
            double[] popupVerticalPlacementPoints = GetPopupVerticalPlacementPoints(VerticalPlacement, popupSize.Height, targetSize.Height, offset.Y);
            double[] popupHorizontalPlacementPoints = GetPopupHorizontalPlacementPoints(HorizontalPlacement, popupSize.Width, targetSize.Width, offset.X);

            CustomPopupPlacement popupVerticalPlacement = new CustomPopupPlacement(new Point(popupHorizontalPlacementPoints[0], popupVerticalPlacementPoints[0]), PopupPrimaryAxis.Vertical);
            // Takes element 1 of both axes, so the fallback flips the horizontal and vertical
            // sides together; an axis set to Center stays put because both of its elements are
            // equal.
            CustomPopupPlacement popupHorizontalPlacement = new CustomPopupPlacement(new Point(popupHorizontalPlacementPoints[1], popupVerticalPlacementPoints[1]), PopupPrimaryAxis.Horizontal);

            return new CustomPopupPlacement[] {
        popupVerticalPlacement,
        popupHorizontalPlacement,
      };
        }

        private static double[] GetPopupHorizontalPlacementPoints(HorizontalPlacement horizontalplacement, double popupWidth, double targetWidth, double horizontalOffset)
        {
            // Both slots start at the caller's offset, so each case only adds its side-specific
            // shift. With target width 100, popup width 40 and offset 0, Left gives -40 and 100,
            // Right gives 100 and -40, and Center gives 30 twice.
            double[] points = Enumerable.Repeat(horizontalOffset, 2).ToArray();
            switch (horizontalplacement)
            {
                case HorizontalPlacement.Left:
                points[0] += -popupWidth;
                points[1] += targetWidth;
                break;
                case HorizontalPlacement.Center:
                points[0] += targetWidth / 2 - popupWidth / 2;
                points[1] = points[0];
                break;
                case HorizontalPlacement.Right:
                points[0] += targetWidth;
                points[1] += -popupWidth;
                break;
                default:
                // Any value other than the three handled ones throws instead of placing the popup.
                throw new System.Exception("Unsupported placement type");
            }
            return points;
        }

        private static double[] GetPopupVerticalPlacementPoints(VerticalPlacement verticalPlacement, double popupHeight, double targetHeight, double verticalOffset)
        {
            // Same scheme as the horizontal case but with heights: Top places the popup above the
            // target first, and Bottom places it below.
            double[] points = Enumerable.Repeat(verticalOffset, 2).ToArray();

            switch (verticalPlacement)
            {
                case VerticalPlacement.Top:
                points[0] += -popupHeight;
                points[1] += targetHeight;
                break;
                case VerticalPlacement.Center:
                points[0] += targetHeight / 2 - popupHeight / 2;
                points[1] = points[0];
                break;
                case VerticalPlacement.Bottom:
                points[0] += targetHeight;
                points[1] += -popupHeight;
                break;
                default:
                throw new System.Exception("Unsupported placement type");
            }
            return points;
        }
    }
}
