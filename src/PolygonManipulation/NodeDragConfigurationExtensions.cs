using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Manipulators.Translation;
using Tekla.Common.Geometry;
using QuavoVan.Common.PolygonManipulation.ContextualTools;
using QuavoVan.Common.Tools;

namespace QuavoVan.Common.PolygonManipulation
{
    /// <summary>
    /// Provides extension methods for <see cref="NodeDragConfiguration"/>;
    /// </summary>
    public static class NodeDragConfigurationExtensions
    {
        /// <summary>
        /// Creates a restricted translation behavior on the <see cref="NodeDragConfiguration"/>;
        /// </summary>
        public static RestrictedTolerationBehaviorSetting CreateRestrictedTolerationBehavior(this NodeDragConfiguration nodeConfiguration)
        {
            // An existing restricted setting is copied, not reused, so the new instance can be
            // changed without altering the one it came from; any other setting type is replaced by
            // fresh defaults.
            RestrictedTolerationBehaviorSetting result = nodeConfiguration.TolerationBehavior is RestrictedTolerationBehaviorSetting ? new RestrictedTolerationBehaviorSetting((RestrictedTolerationBehaviorSetting)nodeConfiguration.TolerationBehavior) : new RestrictedTolerationBehaviorSetting();
            // The configuration always ends up holding the returned instance, so callers edit the
            // active behavior through the result.
            nodeConfiguration.TolerationBehavior = result;
            return result;
        }

        /// <summary>
        /// Gets the enum type for the point tolerations;
        /// </summary>
        public static PointTolerationTypes GetPointTolerationTypes(this TolerationBehaviorSetting setting)
        {
            // Order matters: a plane restriction with a custom plane must be tested before the
            // default plane check, since both share the Plane type and differ only in whether a
            // plane is set.
            if (IsCustomPlaneTolerationForPoint(setting))
            {
                return PointTolerationTypes.CustomPlane;
            }

            if (IsDefaultPlaneTolerationForPoint(setting))
            {
                return PointTolerationTypes.DefaultPlane;
            }

            // A Longitudinal point restriction matches none of these checks and so falls through
            // to Unrestricted here.
            if (IsLineTolerationForPoint(setting))
            {
                return PointTolerationTypes.Line;
            }

            // Default (unrestricted too)
            return PointTolerationTypes.Unrestricted;
        }

        /// <summary>
        /// Determines whether the tolaration is 3D unrestricted;
        /// </summary>
        public static bool Is3DToleration(this TolerationBehaviorSetting setting)
        {
            return setting is UnrestrictedTolerationBehaviorSetting;
        }

        /// <summary>
        /// Determines whether the point is tolerated to custom plane;
        /// </summary>
        public static bool IsCustomPlaneTolerationForPoint(this TolerationBehaviorSetting setting)
        {
            // True only for a restricted setting of Plane type that has a custom plane set; any
            // other setting gives false.
            return setting.GetCustomPlaneTolerationForPoint() != null;
        }

        /// <summary>
        /// Gets the custom toleration plane;
        /// </summary>
        public static Plane3? GetCustomPlaneTolerationForPoint(this TolerationBehaviorSetting setting)
        {
            var restrainedSettings = setting as RestrictedTolerationBehaviorSetting;
            // A null or non-restricted setting, or a restriction other than Plane, yields null
            // rather than throwing.
            if (restrainedSettings == null || restrainedSettings.RestrictedPointHandleTolerationType != RestrictedTolerationTypes.Plane)
            {
                return null;
            }

            return restrainedSettings.CustomPointReferencePlane;
        }

        /// <summary>
        /// Determines whether the point is restricted to the default construction plane;
        /// </summary>
        public static bool IsDefaultPlaneTolerationForPoint(this TolerationBehaviorSetting setting)
        {
            var restrainedSettings = setting as RestrictedTolerationBehaviorSetting;
            if (restrainedSettings == null || restrainedSettings.RestrictedPointHandleTolerationType != RestrictedTolerationTypes.Plane)
            {
                return false;
            }

            // A Plane restriction with no custom plane means the default construction plane is
            // used.
            return restrainedSettings.CustomPointReferencePlane == null;
        }

        /// <summary>
        /// Determines whether the point is restricted to a line;
        /// </summary>
        public static bool IsLineTolerationForPoint(this TolerationBehaviorSetting setting)
        {
            var restrainedSettings = setting as RestrictedTolerationBehaviorSetting;
            return restrainedSettings != null && restrainedSettings.RestrictedPointHandleTolerationType == RestrictedTolerationTypes.Line;
        }

        /// <summary>
        /// Determines whether restricted to the along the line;
        /// </summary>
        public static bool IsAlongLineTolerationForPoint(this TolerationBehaviorSetting setting)
        {
            var restrainedSettings = setting as RestrictedTolerationBehaviorSetting;
            return restrainedSettings != null && restrainedSettings.RestrictedPointHandleTolerationType == RestrictedTolerationTypes.Longitudinal;
        }

        /// <summary>
        /// Determines whether the segment toleration is set as longitudinal.
        /// </summary>
        public static bool IsLongitudinalTolerationForSegment(this TolerationBehaviorSetting setting)
        {
            var restrainedSettings = setting as RestrictedTolerationBehaviorSetting;
            return restrainedSettings != null && restrainedSettings.RestrictedSegmentHandleTolerationType == RestrictedTolerationTypes.Longitudinal;
        }

        /// <summary>
        /// Determines whether the segment toleration is set as perpendicular;
        /// </summary>
        public static bool IsPerpendicularTolerationForSegment(this TolerationBehaviorSetting setting)
        {
            var restrainedSettings = setting as RestrictedTolerationBehaviorSetting;
            return restrainedSettings != null && restrainedSettings.RestrictedSegmentHandleTolerationType == RestrictedTolerationTypes.Perpendicular;
        }

        /// <summary>
        /// Gets the segment toleration types for the toleration behavior.
        /// </summary>
        public static SegmentTolerationTypes GetSegmentTolerationTypes(this TolerationBehaviorSetting setting)
        {
            // Longitudinal is tested before Perpendicular; a setting has one segment type, so the
            // order only fixes the fallback to Unrestricted.
            if (IsLongitudinalTolerationForSegment(setting))
            {
                return SegmentTolerationTypes.Longitudinal;
            }

            if (IsPerpendicularTolerationForSegment(setting))
            {
                return SegmentTolerationTypes.Perpendicular;
            }

            return SegmentTolerationTypes.Unrestricted;
        }

        /// <summary>
        /// Sets the toleration setup to allow the point(s) to move without limitations;
        /// </summary>
        public static void Set3DToleration(this NodeDragConfiguration configuration)
        {
            // An existing unrestricted setting is kept, so repeated calls do not replace the
            // instance.
            if (!(configuration.TolerationBehavior is UnrestrictedTolerationBehaviorSetting))
            {
                configuration.TolerationBehavior = new UnrestrictedTolerationBehaviorSetting();
            }
        }

        /// <summary>
        /// Gets the reference plane for the custom point.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>The custom plane reference.</returns>
        public static Plane3? GetCustomPointReferencePlane(this NodeDragConfiguration configuration)
        {
            var tolerationSetting = configuration.TolerationBehavior as RestrictedTolerationBehaviorSetting;
            // Returns null both when no custom plane is set and when the behavior is not
            // restricted at all.
            return tolerationSetting != null ? tolerationSetting.CustomPointReferencePlane : null;
        }
    }
}
