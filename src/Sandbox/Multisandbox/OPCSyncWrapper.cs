using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Grid;
using Valnevia.Journal;
using DataMinerJournalCode = Valnevia.Journal.Code;
using NLog;
using OPCBase;
using OPCSync;
using Thread.Utils;
using IAddressSpace = Grid.IAddressSpace;
using IPropertyDefinition = Grid.IPropertyDefinition;
using ObjectType = Grid.ObjectType;

namespace Sandbox.Multisandbox
{
  /// <summary>
  /// Обертка над двунаправленной синхронизацией.
  /// </summary>
  /// <remark> Осуществляет синхронизацию адресного простраства и OPC-сервера данных.
  /// Обеспечивает синхронизацию между адресным пространством и наборами адресных пространств песочниц плагинов.
  /// </remark>
  public class OPCSyncWrapper : IDisposable
  {
    #region Delegates and Events

    /// <summary> Добавление канала. </summary> 
    public event EventHandler<ChannelEventArgs> ChannelAdded;
    /// <summary> удаление канала. </summary> 
    public event EventHandler<ChannelEventArgs> SandboxRemoved;

    #endregion Delegates and Events
    #region Private fields

    /// <summary>
    /// Адресное пространство.
    /// </summary>
    public IAddressSpace AddressSpace { get; private set; }

    /// <summary>
    /// Менеджер распределяющий каналы по адресным пространствам плагинов
    /// </summary>
    private PluginsAddressSpacesManager _manager;


    /// <summary>
    /// Идентификатор корневого объекта графа коммуникаций.
    /// </summary>
    private readonly int _communicationRoot;

    /// <summary>
    /// Логгер.
    /// </summary>
    private readonly Logger _logger;

    /// <summary>
    /// Максимальное число  адресных пространств плагинов для цДП.
    /// </summary>
    private readonly int _maxSandboxCount;

    #endregion Private fields
    #region Constructors

    /// <summary>
    /// Инициализация нового экземпляра класса <see cref="OPCSyncWrapper"/>.
    /// </summary>  
    /// <param name="addressSpace"> Адреное пространство. </param>    
    public OPCSyncWrapper(IAddressSpace addressSpace,
      ObjectConsts communicationRootTypeId, int maxSandboxCount)
    {
      _logger = NLog.LogManager.GetCurrentClassLogger();

      _maxSandboxCount = maxSandboxCount;

      AddressSpace = addressSpace;

      _communicationRoot = (int)communicationRootTypeId;

      // The manager is built before Generate, which fills it from the existing channels.
      _manager = new PluginsAddressSpacesManager(addressSpace, communicationRootTypeId, maxSandboxCount,
        PluginsAddressSpace_PropertyChanged);
      _manager.ChannelAdded += _manager_ChannelAdded;
      _manager.SandboxRemoved += _manager_SandboxRemoved;

      Generate(maxSandboxCount);
    }

    #endregion Constructors
    #region IDisposable Members

    /// <summary>
    /// Освобождение неуправляемых ресурсов.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }
    public List<PluginsAddressSpaceContext> PluginsAddressSpaces
    {
      get { return _manager.PluginsAddressSpaces; }
    }

    /// <summary>
    /// Освобождение неуправляемых ресурсов.
    /// </summary>
    /// <param name="disposing">Признак необходимости освобождения неуправляемых ресурсов.</param>
    protected void Dispose(bool disposing)
    {
      if (disposing)
      {
        // удаление обработчиков событий адресного пространства
        AddressSpace.LinkCreated -= AddressSpace_LinkCreated;
        AddressSpace.LinkRemoved -= AddressSpace_LinkRemoved;
        AddressSpace.PropertyChanged -= AddressSpace_PropertyChanged;

        _manager.ChannelAdded -= _manager_ChannelAdded;
        _manager.SandboxRemoved -= _manager_SandboxRemoved;

        _manager.Dispose();
        // The cast means the address space passed in must be the concrete AddressSpace type.
        Parallel.ForEach(((AddressSpace) AddressSpace).LoadedObjects, obj =>
        {
          // Unlinks every loaded object from OPC data after the copies are disposed, so nothing
          // points into freed copies.
          obj.OpcObject = null;
          foreach (IPropertyBase prop in obj.Properties)
          {
            prop.OpcProperty = null;
          }
        });
      }

      GC.SuppressFinalize(this);
    }

    #endregion IDisposable Members
    #region Private methods

    /// <summary>
    /// Генирация объектов библиотеки.
    /// </summary>
    /// <param name="maxSandboxCount">Максимально возможное число песочниц</param>
    private void Generate(int maxSandboxCount)
    {
      _logger.Log(LogLevel.Info, "Генерация адресных пространств плагинов");

      var timer = Stopwatch.StartNew();

      // StartNew already started the timer; calling Start again has no effect.
      timer.Start();

      IObjectBase communicationRoot = GetRoot();
      if (communicationRoot != null)
      {
        // Channels are the Worker-type children of the communication root; with no root found, no
        // copies are created at load time.
        IEnumerable<IObjectBase> channels = communicationRoot.ChildrenOfType(ObjectType.Worker);
        _manager.LoadChanelsObjects(channels);
      }

      // Subscribing only after loading means the initial channels are not added a second time
      // through LinkCreated.
      Init();

      timer.Stop();

      _logger.Log(LogLevel.Info, string.Format("Генерация адресных пространств плагинов завершено за {0} мс.", timer.ElapsedMilliseconds));

    }

    private IObjectBase GetRoot()
    {
      // The root may be a top-level object or one level below it through a link; deeper roots are
      // not found.
      IObjectBase communicationRoot = AddressSpace.Roots.FirstOrDefault(o => o.Definition.ID == _communicationRoot);

      if (communicationRoot == null)
      {
        foreach (IObjectBase root in AddressSpace.Roots)
        {
          ILinkBase communicationRootLink = root.Links.FirstOrDefault(l => l.To.Definition.ID == _communicationRoot);

          if (communicationRootLink != null)
          {
            communicationRoot = communicationRootLink.To;
            break;
          }
        }
      }
      return communicationRoot;
    }


    private void Init()
    {

      // подписка на событие изменения значения свойства
      AddressSpace.PropertyChanged += AddressSpace_PropertyChanged;

      // подписка на события создания и удаления ссылки
      AddressSpace.LinkCreated += AddressSpace_LinkCreated;
      AddressSpace.LinkRemoved += AddressSpace_LinkRemoved;
    }

    private void _manager_ChannelAdded(object sender, ChannelEventArgs e)
    {
      e.Raise(sender, ref ChannelAdded);
    }

    private void _manager_SandboxRemoved(object sender, ChannelEventArgs e)
    {
      e.Raise(sender, ref SandboxRemoved);
    }


    /// <summary>
    /// Добавление новой связи в адресное пространство.
    /// </summary>
    /// <param name="sender">Источник событий.</param>
    /// <param name="e">Параметр события.</param>
    private void AddressSpace_LinkCreated(object sender, LinkBaseCreatedEventArg e)
    {
      // Only links marked ForOPC change the copies; any other link is ignored.
      if (!((ILink)e.Link).ForOPC)
        return;

      _manager.AddObject(e.Link.To);
    }

    /// <summary>
    /// Удаление новой связи из адресного пространства.
    /// </summary>
    /// <param name="sender">Источник событий.</param>
    /// <param name="e">Параметр события.</param>
    private void AddressSpace_LinkRemoved(object sender, LinkBaseRemovedEventArg e)
    {
      if (!((ILink)e.Link).ForOPC)
        return;

      _manager.DeleteObject(e.Link.To);
    }

    /// <summary>
    /// Изменение значения свойства.
    /// </summary>
    /// <remarks>См. так же WriteObjectCommand.Execute.</remarks>
    private void AddressSpace_PropertyChanged(object sender, PropertyBaseChangedEventArg e)
    {
      // При изменении любого свойства из адресного пространства
      // оно записывается во все свой экземпляры OPC-свойств, в том числе
      // и то OPC-свойство, в результате изменения которого произошло событие
      // Попытка записи значения приводит к обработке события изменения значения 
      // OPC-свойства в PluginsAddressSpace_PropertyChanged, что ведет к записи во все
      // экземпляры адресного пространства. Если не останавливать запись,
      // то произойдет бесконечная рекурсия.

      // не записывать если свойство пришло из адресного пространства  OPC-сервера.
      if (sender == this)
        return;

      // не записывать если нет связаного с этим свосвом OPC-свойства.
      if (e.Property.OpcProperty == null)
        return;


      // A failed write is recorded in the journal and the log and not rethrown, so the live space
      // keeps handling events.
      try
      {
        // запись во все экземпляры свойства
        SimpleSync.SetPropertiesValue(e.Property.Owner, e.Property);
      }
      catch (Exception ex)
      {
        JournalWriter.Put("Grid.DataMiner", DataMinerJournalCode.UnexpectedError,
            string.Format("{0}.{1}", e.Property.Owner.FullName(), e.Property.Definition.Name), ex.Message);
        Logger logger = NLog.LogManager.GetCurrentClassLogger();
        logger.Error(ex, "Сбой при попытке записи свойства {0}.{1} в песочницу", e.Property.Owner.FullName(),
         e.Property.Definition.Name);
      }
    }

    /// <summary>
    /// Изменение значения OPCEASE свойства.
    /// </summary>
    /// <remarks>См. так же WriteObjectCommand.Execute.</remarks>
    private void PluginsAddressSpace_PropertyChanged(object sender, PropertyChangedArg propertyChangedArg)
    {
      var property = propertyChangedArg.Property.Tag as IPropertyBase;

      // Tag is null for properties detached in DeleteObject, so late events from a removed object
      // are dropped.
      if (property == null) return;

      // Enum values arrive as OPC numbers and are mapped back through OPCValue; a number with no
      // matching entry gives null.
      object newValue = property.Definition.LinkedWithEnum()
        ? OpcEnumValueToValue(property.Definition, Convert.ToInt32(propertyChangedArg.NewValue))
        : propertyChangedArg.NewValue;

      // Passing this as the sender is what stops AddressSpace_PropertyChanged from writing the
      // value straight back out.
      property.Set(this, newValue, propertyChangedArg.NewTimestamp, (Quality) (int) propertyChangedArg.NewQuality);
    }

    private object OpcEnumValueToValue(IPropertyDefinition propertyDefinition, int opcEnumValue)
    {
      IEnumValue enumValue =
        propertyDefinition.ValueEnum.Values.FirstOrDefault(ev => ev.OPCValue == opcEnumValue);
      if (enumValue == null)
      {
        return null;
      }
      return enumValue.Value;
    }

    #endregion Private methods
  }
}
