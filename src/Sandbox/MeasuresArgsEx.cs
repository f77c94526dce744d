/*
 * Event payload carrying a sequence of object measures, stored exactly as passed to the
 * constructor and read-only from outside.
 */
using System;
using System.Collections.Generic;
using Grid.Measures;

namespace Sandbox
{
    public class MeasuresArgsEx : EventArgs
    {
        public IEnumerable<Grid.Measures.ObjectMeasure> Measures { get; private set; }

        public MeasuresArgsEx(IEnumerable<Grid.Measures.ObjectMeasure> measures)
        {
            Measures = measures;
        }
    }
}
