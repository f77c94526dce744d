/*
 * Builds property objects for the address space, choosing the kind from the definition's DLMS spec
 * string. Specs with a registered parser get a ModelProperty that holds that parser, and all
 * others get a plain Property. Every property made by one factory shares its single _sync object
 * and takes a new id and handle from PropertyIdGenerator.
 */
using System;
using System.Collections.Generic;
using Grid;
using VELRENIA.Utils;
using Thread.Utils;
using VELRENIA.Model.DLMS;

namespace VELRENIA.Model.AddressSpaceExtentions
{
    public class VelreniaPropertyFactory : IPropertyFactory
    {
        private readonly ISynchronizable _sync = new SlimSync();
        private readonly Dictionary<string, PropertyValueParser> _parsers = new Dictionary<string, PropertyValueParser>();

        public VelreniaPropertyFactory()
        {
            // One parser instance serves all three Clock keys, so the clock value and both DST
            // bounds hold the same parser object.
            var dateParser = new SerializedValueParser<OctetDateTime>();
            _parsers[DLMS.Codes.Clock.Data] = dateParser;
            _parsers[DLMS.Codes.Clock.DstBegin] = dateParser;
            _parsers[DLMS.Codes.Clock.DstEnd] = dateParser;
        }

        public IPropertyBase CreateInstance(IPropertyDefinition definition, Source source)
        {
            Property retVal;

            PropertyValueParser parser;
            // Matching is an exact, case-sensitive comparison of strings against the Codes.Clock
            // constants.
            if (_parsers.TryGetValue(definition.DLMSSpecs(), out parser))
            {
                retVal = new ModelProperty(parser, _sync, PropertyIdGenerator.GetId(), PropertyIdGenerator.GetHandle(),
                    definition, source);
            }
            else
            {
                retVal = new Property(_sync, PropertyIdGenerator.GetId(), PropertyIdGenerator.GetHandle(),
                    definition, source);
            }

            // DevRandomID properties start with a fresh Guid string, so two properties made from
            // one definition differ.
            if (definition.Type == PropDataType.DevRandomID)
            {
                retVal.SetOnlyValue(Guid.NewGuid().ToString());
            }
            return retVal;
        }
    }
}
