/*
 * Pairs an OPC object and its sandbox wrapper with a Measure that starts as a fresh instance.
 */
using System;
using OPCBase;
using Grid.Measures;

namespace Sandbox
{
    public class ObjectMeasure
    {
        public IObject Object = null;
        public Object SandboxObject = null;

        public Measure Measure = new Measure();
    }
}
