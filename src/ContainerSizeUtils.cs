/*
 * Adds a configured number of extra rows to container heights. A container being sized gets the
 * full current delta through AdjustHeight. Containers that are already loaded are shifted by the
 * change since the last application through ApplyToLoaded. InitBaseline records the delta that
 * loaded containers already carry, so a later ApplyToLoaded adds only the difference.
 */
using UnityEngine;

namespace SolviZo
{
    internal static class ContainerSizeUtils
    {
        // The delta most recently applied to the currently loaded containers.
        private static int _appliedDelta;

        /// <summary>
        /// Reads as zero while the mod is disabled, so turning the mod off makes ApplyToLoaded take
        /// the added rows back out.
        /// </summary>
        private static int Delta => SolviZoPlugin.ModEnabled.Value ? SolviZoPlugin.ContainerExtraRows.Value : 0;

        public static void InitBaseline()
        {
            _appliedDelta = Delta;
        }

        public static void AdjustHeight(Container container)
        {
            int delta = Delta;
            if (delta == 0)
            {
                return;
            }
            // The height is clamped to at least one row. For example, a height of 2 with a delta
            // of -3 gives Max(1, -1) = 1.
            container.m_height = Mathf.Max(1, container.m_height + delta);
        }

        // Applies the (new - previous) delta to the currently loaded containers.
        public static void ApplyToLoaded()
        {
            int delta = Delta;
            // Example: the applied delta is 2 and the config now gives 5, so 3 rows are added;
            // dropping back to 0 would subtract 5.
            int difference = delta - _appliedDelta;
            if (difference == 0)
            {
                return;
            }
            // The new baseline is recorded before the loop, so a second call with the same setting
            // finds a difference of 0 and stops early.
            _appliedDelta = delta;
            foreach (Container container in Boxes.RegisteredContainers())
            {
                if (container == null)
                {
                    continue;
                }
                container.m_height = Mathf.Max(1, container.m_height + difference);
                // Invoked after every height change so the container refreshes its rows to match
                // the new height.
                Access.ContainerUpdateRows.Invoke(container, null);
            }
        }
    }
}
