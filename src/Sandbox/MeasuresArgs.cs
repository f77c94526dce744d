/*
 * Event arguments carrying a sequence of object measures. The constructor stores the reference as
 * given and does not enumerate it.
 */
using System;
using System.Collections.Generic;
using OPCBase;
using Grid.Measures;
using OPCSandboxLib;
using Grid.Commands;

namespace Sandbox
{
    public class MeasuresArgs : EventArgs
    {
        public IEnumerable <ObjectMeasure> Measures { get; private set; }

        public MeasuresArgs(IEnumerable<ObjectMeasure> measures)
        {
            Measures = measures;
        }
    }

}
