using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// Makes a plain Property of a definition, each with its own id and handle.
    /// </summary>
    public class PropertyFactory : IPropertyFactory
    {
        public IPropertyBase CreateInstance(IPropertyDefinition definition, Source source)
        {
            return new Property(new SlimSync(), PropertyIdGenerator.GetId(), PropertyIdGenerator.GetHandle(), definition, source);
        }
    }
}
