namespace Grid.ModelObjects
{
    /// <summary>A connection point of the grid scheme.</summary>
    public interface IPointConnection : IObjectBase, IPointConnectionData
    {
    }

    public interface ISubscriber : IObjectBase, ISubscriberData
    {
    }

    /// <summary>A supply contract of a subscriber at a connection point.</summary>
    public interface IContract : IObjectBase, IContractData
    {
    }

    public interface ITransformerCell : IObjectBase, ITransformerCellData
    {
    }

    /// <summary>
    /// Walks the objects of a grid scheme (IGridSchemeData.Iterator). Nothing in the repository
    /// reads its members yet.
    /// </summary>
    public class SchemeObjectsIterator
    {
    }
}
