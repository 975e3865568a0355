/*
 * Groups a fixed number of freshly allocated MacroBlock objects into a list, filled once at
 * construction.
 */
using System;
using System.Collections.Generic;

namespace Velrivo.Interactive.Drone.Control
{
    internal class ImageSlice
    {
        internal List<MacroBlock> MacroBlocks { get; set; }

        internal ImageSlice(int macroBlockCount)
        {
            MacroBlocks = new List<MacroBlock>();

            // A zero or negative count leaves the list empty.
            for (int index = 0; index < macroBlockCount; index++)
            {
                MacroBlocks.Add(new MacroBlock());
            }
        }
    }
}
