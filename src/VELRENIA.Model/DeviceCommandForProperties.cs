/*
 * Base for commands whose device reply is decoded into a list of properties. Each instance takes a
 * fresh id and its own copy of the property list at construction. It parses the inflated reply
 * into those properties, then pushes aggregated values back to their sources on the same device.
 */
using System.Collections.Generic;
using System.Linq;
using VELRENIA.Model.DLMS;
using Sandbox;
using Grid;

namespace VELRENIA.Model
{
    public abstract class DeviceCommandForProperties : DeviceCommand
    {
        private List<IPropertyBase> _properties;

        protected override IEnumerable<string> ProcessResult()
        {
            // Result already holds the inflated reply; the serializer fills Properties from it and
            // returns its error strings.
            var errors = CommandSerializer.Read(Result, CommandType, Properties);

            //
            // update aggregation sources
            //

            var device = Agent.GetDevice();
            foreach (var property in Properties)
            {
                var aggregatedProperty = property as AggregatedProperty;
                if(aggregatedProperty == null)
                {
                    continue;
                }
                foreach (var source in aggregatedProperty.Sources)
                {
                    var sourceDevice = source.Owner.GetDevice();
                    // Only sources whose owner belongs to the agent's device are written, after
                    // which the aggregated property's own changes are undone.
                    if (sourceDevice != null && sourceDevice.Id == device.Id)
                    {
                        source.Set(aggregatedProperty.Value, aggregatedProperty.Timestamp, aggregatedProperty.Quality);
                        aggregatedProperty.UndoChanges();
                    }
                }
            }

            return errors;
        }

        public IEnumerable<IPropertyBase> Properties
        {
            get
            {
                return _properties;
            }
            protected set
            {
                // ToList takes a snapshot, so later changes to the caller's sequence don't reach
                // the command; a null value throws.
                _properties = value.ToList();
            }
        }

        public DeviceCommandForProperties(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties)
            : base(GenerateId(), sandboxConnection, agent, commandRootObject)
        {
            Properties = properties;
        }
    }
}
