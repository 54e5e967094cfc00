/*
 * Reports whether the mass pickup or mass plant hotkey is held, each gated by the main switch and
 * its own feature switch, and gives the planting grid's cell count.
 */
namespace SolviZo
{
    internal static class MassActions
    {
        internal static bool PickupHotkeyHeld =>
            SolviZoPlugin.ModEnabled.Value
            && SolviZoPlugin.MassPickupEnabled.Value
            && !SeneaLCompat.Suppress(SeneaLCompat.Features.MassAction)
            && KeyboardExtensions.IsKeyHeld(SolviZoPlugin.MassActionHotkey.Value);

        internal static bool PlantHotkeyHeld =>
            SolviZoPlugin.ModEnabled.Value
            && SolviZoPlugin.MassPlantEnabled.Value
            && KeyboardExtensions.IsKeyHeld(SolviZoPlugin.MassActionHotkey.Value);

        /// <summary>
        /// Cells in the planting grid, width times length; for example 3 by 4 gives 12.
        /// </summary>
        internal static int GridSize =>
            SolviZoPlugin.PlantGridWidth.Value
            * SolviZoPlugin.PlantGridLength.Value;
    }
}
