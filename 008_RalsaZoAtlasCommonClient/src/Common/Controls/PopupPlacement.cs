/*
 * Supplies custom popup placements and an attached property that installs one on a popup. Each
 * placement method turns the popup size and target size into a single position relative to the
 * target's top-left corner, with no preferred axis for repositioning, and each Callback property
 * wraps one method in a new delegate. Setting CustomPosition copies the delegate into the
 * CustomPopupPlacementCallback property of the element it is set on.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RalsaZo.Atlas.CommonClient.Common.Controls
{
    public static class PopupPlacement
    {
        public static readonly DependencyProperty CustomPositionProperty =
                                                   DependencyProperty.RegisterAttached("CustomPosition", typeof(CustomPopupPlacementCallback), typeof(PopupPlacement),
                                                   new PropertyMetadata(OnCustomPlacementSet));

        /// <summary>
        /// Puts the popup above the target with right edges aligned: a 200 by 100 popup over an 80
        /// by 30 target lands at (-120, -100).
        /// </summary>
        public static CustomPopupPlacement[] LeftUp(Size size, Size targetSize, Point offset)
        {
            Point targetLocation = new Point(-(size.Width - targetSize.Width), -size.Height);

            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(targetLocation, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacementCallback LeftUpCallback => new CustomPopupPlacementCallback(LeftUp);

        /// <summary>
        /// Centres the popup horizontally just below the target, relative to the given offset:
        /// popup width 200 and a target of 80 by 30 shift the offset by (-60, 30).
        /// </summary>
        public static CustomPopupPlacement[] MiddleBottom(Size size, Size targetSize, Point offset)
        {
            var tooltip = new System.Windows.Controls.ToolTip();
            offset.Offset(-(size.Width - targetSize.Width) / 2, targetSize.Height);

            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacementCallback MiddleBottomCallback => new CustomPopupPlacementCallback(MiddleBottom);

        /// <summary>
        /// Aligns left edges and places the popup just below the target, shifting the offset down
        /// by the target's height.
        /// </summary>
        public static CustomPopupPlacement[] LeftBottom(Size size, Size targetSize, Point offset)
        {
            offset.Offset(0, targetSize.Height);

            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        /// <summary>
        /// Aligns right edges just below the target: popup width 200 and a target of 80 by 30 shift
        /// the offset by (-120, 30).
        /// </summary>
        public static CustomPopupPlacement[] RightBottom(Size size, Size targetSize, Point offset)
        {
            offset.Offset(-(size.Width - targetSize.Width), targetSize.Height);

            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacement[] RightMiddle(Size size, Size targetSize, Point offset)
        {
            // Centres vertically beside the target; heights 30 and 50 give +5 and -5 against a
            // target of 40.
            offset.Offset(targetSize.Width, -(size.Height - targetSize.Height) / 2);

            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(offset, PopupPrimaryAxis.None)
            };
        }

        public static CustomPopupPlacementCallback RightBottomCallback => new CustomPopupPlacementCallback(RightBottom);

        public static CustomPopupPlacementCallback LeftBottomCallback => new CustomPopupPlacementCallback(LeftBottom);

        public static CustomPopupPlacementCallback RightMiddleCallback => new CustomPopupPlacementCallback(RightMiddle);

        public static CustomPopupPlacementCallback GetCustomPosition(DependencyObject obj)
        {
            return (CustomPopupPlacementCallback)obj.GetValue(CustomPositionProperty);
        }
        public static void SetCustomPosition(DependencyObject obj, CustomPopupPlacementCallback value)
        {
            obj.SetValue(CustomPositionProperty, value);
        }
        /// <summary>
        /// Uses dynamic binding, so the target needs a settable CustomPopupPlacementCallback
        /// property of that delegate type, which is checked only at run time.
        /// </summary>
        private static void OnCustomPlacementSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as dynamic).CustomPopupPlacementCallback = (CustomPopupPlacementCallback)e.NewValue;
        }
    }
}
