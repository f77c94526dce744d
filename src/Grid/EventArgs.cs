using System;

namespace Grid
{
    /// <summary>
    /// A property changed: IPropertyBase.Changed and IAddressSpace.PropertyChanged.
    /// </summary>
    public class PropertyBaseChangedEventArg : EventArgs
    {
        public PropertyBaseChangedEventArg(IPropertyBase property, object newValue, bool valueChanged)
        {
            Property = property;
            NewValue = newValue;
            ValueChanged = valueChanged;
        }

        public IPropertyBase Property { get; }
        public object NewValue { get; }
        /// <summary>false when only the timestamp or the quality changed.</summary>
        public bool ValueChanged { get; }
    }

    public class LinkBaseCreatedEventArg : EventArgs
    {
        public LinkBaseCreatedEventArg(ILinkBase link)
        {
            Link = link;
        }

        public ILinkBase Link { get; }
    }

    public class LinkBaseRemovedEventArg : EventArgs
    {
        public LinkBaseRemovedEventArg(ILinkBase link)
        {
            Link = link;
        }

        public ILinkBase Link { get; }
    }

    public class ObjectBaseCreatedEventArg : EventArgs
    {
        public ObjectBaseCreatedEventArg(IObjectBase obj)
        {
            Object = obj;
        }

        public IObjectBase Object { get; }
    }

    public class ObjectBaseRemovedEventArg : EventArgs
    {
        public ObjectBaseRemovedEventArg(IObjectBase obj)
        {
            Object = obj;
        }

        public IObjectBase Object { get; }
    }

    /// <summary>
    /// The value of an older-generation property changed (IProperty.ValueChanged).
    /// </summary>
    public class PropertyValueChangedArg : EventArgs
    {
        public PropertyValueChangedArg(IProperty property, object newValue)
        {
            Property = property;
            NewValue = newValue;
        }

        public IProperty Property { get; }
        public object NewValue { get; }
    }

    /// <summary>
    /// A property was added to or removed from the space, and by what.
    /// </summary>
    public class PropertyCreatedArg : EventArgs
    {
        public PropertyCreatedArg(IProperty property, Source source)
        {
            Property = property;
            Source = source;
        }

        public IProperty Property { get; }
        public Source Source { get; }
    }

    public class ObjectArg : EventArgs
    {
        public ObjectArg(IObject obj)
        {
            Object = obj;
        }

        public IObject Object { get; }
    }

    /// <summary>
    /// A link was made, and by what (a load, the explorer, …).
    /// </summary>
    public class LinkCreatedArg : EventArgs
    {
        public LinkCreatedArg(ILink link, Source source)
        {
            Link = link;
            Source = source;
        }

        public ILink Link { get; }
        public Source Source { get; }
    }

    public class BeforeDeleteArg : EventArgs
    {
    }

    public class ObjectNameChangedArg : EventArgs
    {
    }

    public class ObjectDescriptionChangedArg : EventArgs
    {
    }

    public class ObjectChangedArg : EventArgs
    {
    }

    public class ObjectIDChangedArg : EventArgs
    {
    }

    /// <summary>
    /// A failure inside the rule engine, with the text it was logged under (IError.Error).
    /// </summary>
    public class ErrorArgs : EventArgs
    {
        public ErrorArgs(Exception exception, string comment)
        {
            Exception = exception;
            Comment = comment;
        }

        public Exception Exception { get; }
        public string Comment { get; }
    }
}
