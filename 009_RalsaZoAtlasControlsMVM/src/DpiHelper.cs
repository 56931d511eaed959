/*
 * Converts between device pixels and WPF device-independent units using a system DPI that the
 * static constructor reads once. It reads the non-public SystemParameters properties DpiX and Dpi
 * through reflection; if that fails, it logs the error and uses 96 on both axes. Two scale
 * matrices are built from the ratio to 96. For example, at 144 DPI, DeviceToLogical scales by
 * 96/144, so device point (150, 300) becomes (100, 200), while LogicalFromDevice scales the other
 * way by 1.5.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class DpiHelper
    {

        private static Matrix TransformToDipMatrix;
        private static Matrix TransformFromDipMatrix;

        static DpiHelper()
        {
            Double dpiX;
            Double dpiY;
            try
            {
                PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                dpiX = (int)dpiXProperty.GetValue(null, null);
                dpiY = (int)dpiYProperty.GetValue(null, null);
            }
            catch(Exception e)
            {
                AtlasEventLog.Write("Failed to get system DPI", e);
                dpiX = 96.0;
                dpiY = 96.0;
            }

            Matrix m = Matrix.Identity;
            m.Scale(96.0 / dpiX, 96.0 / dpiY);
            TransformToDipMatrix = m;

            Matrix m2 = Matrix.Identity;
            m2.Scale(dpiX / 96.0, dpiY / 96.0);
            TransformFromDipMatrix = m2;
        }

        /// <summary>
        /// The two corners are converted separately, and the two-point Rect constructor orders
        /// them, so the result is always a valid rectangle.
        /// </summary>
        public static Rect DeviceToLogical(Rect rect)
        {
            Point topLeft = DpiHelper.DeviceToLogical(rect.TopLeft);
            Point bottomRight = DpiHelper.DeviceToLogical(rect.BottomRight);
            return new Rect(topLeft, bottomRight);
        }

        public static Point DeviceToLogical(Point point)
        {
            return TransformToDipMatrix.Transform(point);
        }

        public static Point LogicalFromDevice(Point point)
        {
            return TransformFromDipMatrix.Transform(point);
        }
    }
}
