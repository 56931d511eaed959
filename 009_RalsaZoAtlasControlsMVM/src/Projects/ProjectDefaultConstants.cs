/*
 * Supplies default page geometry and project-type rules. DefaultPageSize starts from a 1400 by 787
 * base and keeps one side fixed by orientation, deriving the other from an aspect ratio such as
 * the 16:9 or 9:16 that DefaultAspectRatio returns. SizeRatioByHeight and SizeRatioByWidth scale
 * any ratio from one given side. A zero ratio component gives Infinity or NaN rather than an
 * exception.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public class ProjectDefaultConstants
    {
        public const int MaxLastModifiedProjectsCount = 10;
        public const double ThumbnailHeight = 120;

        private const double PageWidth = 1400;
        private const double PageHeight = 787;

        private static Size HorizontalAspectRatio
        {
            get { return new Size(16, 9); }
        }

        private static Size VerticalAspectRatio
        {
            get { return new Size(9, 16); }
        }

        public static Size DefaultPageSize(RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.PageOrientation orientation, Size aspectRatio)
        {
            double? width = PageWidth;
            double? height = PageHeight;

            switch (orientation)
            {
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.PageOrientation.Horizontal:
                    // Horizontal keeps the 1400 width; with 16:9 the height becomes 9 / 16 * 1400
                    // = 787.5.
                    height = aspectRatio.Height/aspectRatio.Width*width;
                    break;
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.PageOrientation.Vertical:
                    // Vertical keeps the 787 height; with 9:16 the width becomes 9 / 16 * 787 =
                    // 442.6875.
                    width = aspectRatio.Width/aspectRatio.Height*height;
                    break;
                default:
                    // Any orientation other than the two handled values throws.
                    throw new ArgumentOutOfRangeException();
            }

            return new Size((double) width, (double) height);
        }

        public static Size DefaultAspectRatio(RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.PageOrientation orientation)
        {
            switch (orientation)
            {
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.PageOrientation.Horizontal:
                    {
                        return HorizontalAspectRatio;
                    }
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.PageOrientation.Vertical:
                    {
                        return VerticalAspectRatio;
                    }
                default:
                    throw new ArgumentOutOfRangeException(string.Format("GetAspectRatio failed: Unsupported page orientation {0}.", orientation));
            }
        }

        public static Size SizeRatioByHeight(Size aspectRatio, double height)
        {
            // For example, a 16:9 ratio at height 120 gives width 16 / 9 * 120 ≈ 213.33.
            return new Size(aspectRatio.Width / aspectRatio.Height * height, height);
        }

        public static Size SizeRatioByWidth(Size aspectRatio, double width)
        {
            // For example, a 16:9 ratio at width 90 gives height 9 / 16 * 90 = 50.625.
            double height = aspectRatio.Height/aspectRatio.Width*width;
            return new Size(width, height);
        }

        public static IList<RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType> SwitchTargetProjectTypes(RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType fromType)
        {
            // Dashboard, Drilldown and Content all return the same Dashboard and Drilldown
            // targets, so Content is never a target; other types throw.
            switch (fromType)
            {
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Dashboard:
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Drilldown:
                    return new[] { RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Dashboard, RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Drilldown };
                case RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Content:
                    return new[] { RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Dashboard, RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Drilldown };
                default:
                    throw new ArgumentOutOfRangeException("Unsupported project type " + fromType);
            }
        }

        public static IList<RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType> GetSupportedDrillDownProjectTypes()
        {
            // Returns a new fixed-size array each call, so callers may not Add or Remove through
            // the IList (NotSupportedException).
            return new[]
                {
                        RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Drilldown,
                        RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.ProjectType.Content
                };
        }
    }
}
