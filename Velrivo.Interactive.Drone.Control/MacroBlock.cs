/*
 * Holds six arrays of 8 × 8 = 64 Int16 values each, all zero-initialized and allocated up front by
 * the constructor.
 */
using System;
using System.Collections.Generic;

namespace Velrivo.Interactive.Drone.Control
{
    internal class MacroBlock
    {
        private const Int32 CONST_BlockWidth = 8;
        private const Int32 CONST_BlockSize = CONST_BlockWidth * CONST_BlockWidth;
        internal List<Int16[]> DataBlocks { get; set; }

        internal MacroBlock()
        {
            DataBlocks = new List<Int16[]>();

            // Each array is created separately, so writing into one block leaves the others
            // untouched.
            for (Int32 counter = 0; counter < 6; counter++)
            {
                DataBlocks.Add(new Int16[CONST_BlockSize]);
            }
        }
    }
}
