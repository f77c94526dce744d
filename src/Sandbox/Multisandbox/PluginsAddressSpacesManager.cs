/*
 * Spreads logical channels across a list of plugin address-space contexts that is capped at the
 * maximum sandbox count. Other objects go to the shared-objects context or to the context that
 * holds their logical channel. GetConnectionAddressSpace creates a new context while the list is
 * below the cap, copying shared objects into it. Once the cap is reached, it picks the context
 * with the fewest channels. DeleteObject detaches the OPC object from its source object, and when
 * a context's last channel goes, the context is dropped from the list and SandboxRemoved is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grid;
using NLog;
using OPCBase;
using OPCSync;
using Thread.Utils;
using IAddressSpace = Grid.IAddressSpace;
using IProperty = OPCBase.IProperty;

namespace Sandbox.Multisandbox
{
  /// <summary>
  /// Менеджер для управления многими адресными пространствами плагинов.
  /// </summary>
  /// <remarks>
  /// Выполняет распределение загруженных объектов по адреснымм пространствам плагинов и генерацию адресного пространства OPC.
  /// </remarks>
  public class PluginsAddressSpacesManager : IDisposable
  {
    #region Private fields

    /// <summary>
    /// Объект для блокировки.
    /// </summary>
    private readonly object _guard = new object();

    /// <summary>
    /// Логгер.
    /// </summary>
    private readonly Logger _logger;

    /// <summary>
    /// Генерируемое адресное пространство.
    /// </summary>
    private IAddressSpace _addressSpace;

    /// <summary>
    /// Идентификатор вершины дерева коммуникаций.
    /// </summary>
    private readonly ObjectConsts _communicationRootTypeId;

    /// <summary>
    /// Максимально возможное количество адресных пространств плагинов для цДП.
    /// </summary>
    private readonly int _maxSandboxCount;
    /// <summary>
    /// Stored so that every new context gets this handler and DeleteObject can unsubscribe the same
    /// handler from each OPC property it detaches.
    /// </summary>
    private EventHandler<PropertyChangedArg> _pluginsPropertyChanged;
    private SharedObjectsContext _sharedObjectsContext;

    /// <summary>
    /// OPC property IDs checked in DeleteObject: a property with ActivityOpcTag is set to false,
    /// and one with ChannelSchedulingModeOpcTag is set to 0.
    /// </summary>
    private const int ActivityOpcTag = 65;
    private const int ChannelSchedulingModeOpcTag = 0x1ce;

    #endregion Private fields

    #region Constructors

    /// <summary>
    /// Инициализирует новый экземпляр <see cref="PluginsAddressSpacesManager"/>.
    /// </summary>
    /// <param name="addressSpace">Адресное пространство.</param>
    /// <param name="communicationRootTypeId">Идентификатор типа корневого объекта дерева коммуникаций.</param>
    /// <param name="maxSandboxCount">Максимальное число песочниц.</param>
    /// <param name="pluginsPropertyHandler">Делегат обработки изменений значений свойств в адресном пространстве плагина.</param>
    public PluginsAddressSpacesManager(IAddressSpace addressSpace,
      ObjectConsts communicationRootTypeId,
      int maxSandboxCount, EventHandler<PropertyChangedArg> pluginsPropertyHandler)
    {
      _logger = NLog.LogManager.GetCurrentClassLogger();

      _addressSpace = addressSpace;
      _communicationRootTypeId = communicationRootTypeId;
      _maxSandboxCount = maxSandboxCount;
      _pluginsPropertyChanged = pluginsPropertyHandler;

      // Only a capacity; the list starts empty and is filled by GetConnectionAddressSpace.
      PluginsAddressSpaces = new List<PluginsAddressSpaceContext>(maxSandboxCount);


      // The shared context gets this same list instance, so later additions and removals are
      // visible to it.
      _sharedObjectsContext = new SharedObjectsContext(addressSpace, communicationRootTypeId, PluginsAddressSpaces);
    }
    #endregion Constructors

    #region IDisposable Members

    public void Dispose()
    {
      _sharedObjectsContext.Dispose();

      // Contexts are disposed in parallel, after the shared-objects context.
      Parallel.ForEach(PluginsAddressSpaces, context => context.Dispose());
    }

    #endregion IDisposable Members

    #region Public methods
    
    /// <summary>
    /// Used for bulk loading: each channel is placed like in AddObject, but no ChannelAdded event
    /// is raised and the list is changed without taking _guard.
    /// </summary>
    public void LoadChanelsObjects(IEnumerable<IObjectBase> channels)
    {
      foreach (IObjectBase channel in channels)
      {
        PluginsAddressSpaceContext ctx = null;
        bool addedNewSandbox = false;

        // With a cap of 2 and channels A, B, C: A creates context 1, B creates context 2, and C
        // goes to context 1, the first one holding the minimum count of 1.
        ctx = GetConnectionAddressSpace(out addedNewSandbox);

        if (ctx != null)
        {
          ctx.AddChannel(channel);
        }
        else
        {
          _logger.Error(string.Format("Сбой при добавлении канала Id={0} Name={1}. Не найдено адресное пространство", channel.Id, channel.Name));
        }
      }
    }

    /// <summary>
    /// Добавление объекта адресного пространства OPC.
    /// </summary>
    /// <param name="obj">Объект.</param>
    public void AddObject(IObjectBase obj)
    {
      var addedObj = obj;

      // A logical channel is placed in a context and ChannelAdded reports whether a new sandbox
      // was created; the return keeps it from also being routed as a child object.
      if (addedObj.IsLogicalChannel())
      {
        PluginsAddressSpaceContext ctx = null;
        bool addedNewSandbox = false;

        ctx = GetConnectionAddressSpace(out addedNewSandbox);

        if (ctx != null)
        {
          ctx.AddChannel(obj);

          new ChannelEventArgs(addedObj, ctx, addedNewSandbox).Raise(this, ref ChannelAdded);
        }
        else
        {
          _logger.Error(string.Format("Сбой при добавлении канала Id={0} Name={1}. Не найдено адресное пространство", addedObj.Id, addedObj.Name));
        }
        return;
      }

      IObjectBase logicalChannel = addedObj.GetLogicalChannel();
      // The OPCParentDataActive tag is checked before the channel lookup, so a tagged object goes
      // to the shared context even if it has a logical channel; an untagged object whose channel
      // is in no context is only logged.
      if (addedObj.CheckTag(TagID.OPCParentDataActive))
      {
        _sharedObjectsContext.AddSharedObject(addedObj);
      }
      else if (logicalChannel != null)
      {
        PluginsAddressSpaceContext parentPluginSacndbox = null;
        bool find;
        // The lookup runs under _guard, the lock DeleteObject takes for removal; the AddObject
        // call on the found context happens outside the lock.
        lock (_guard)
        {
          parentPluginSacndbox =
            PluginsAddressSpaces.FirstOrDefault(pa => pa.ContainsChannel(logicalChannel.Id));
          find = parentPluginSacndbox != null;
        }

        if (find)
        {
          parentPluginSacndbox.AddObject(addedObj);
        }
        else
        {
          _logger.Error(string.Format("Добавление объекта Id={0} Name={1} невозможно. ",
                    addedObj.Id, addedObj.Name) +
                    string.Format("Не найдено адресное пространство канала Id={0} Name={1}", logicalChannel.Id,
                                                                        logicalChannel.Name));
        }
      }
    }

    /// <summary>
    /// Удаление объекта из адресного пространства OPC.
    /// </summary>
    /// <param name="obj">Объект.</param>
    public void DeleteObject(IObjectBase obj)
    {
      IObjectBase deletedObj = obj;

      if (deletedObj == null)
        return;

      if (deletedObj.CheckTag(TagID.OPCParentDataActive))
      {
        // Links to the shared object are removed from the contexts while its OPC object is still
        // set, before it is cleared below.
        _sharedObjectsContext.RemoveAllLinksToSharedObject(deletedObj.OpcObject);
      }

      OPCBase.IObject opcObj = null;
      opcObj = deletedObj.OpcObject;
      // An object never mapped to OPC ends here, so its channel bookkeeping below is skipped too.
      if (opcObj == null)
        return;

      // Clearing Tag makes the wrapper's plugin property handler ignore later changes, since it
      // returns when Tag is not an IPropertyBase.
      opcObj.Tag = null;
      foreach (IProperty prop in opcObj.Properties)
      {
        prop.Tag = null;
        prop.Changed -= _pluginsPropertyChanged;

        int propOpcId = prop.Definition.ID;
        if (propOpcId == ChannelSchedulingModeOpcTag)
        {
          prop.Value = 0;
        }
      }
      // Все дочерние объекты в родительском контексте становятся неактивными
      foreach (IProperty prop in opcObj.Properties)
      {
        int propOpcId = prop.Definition.ID;
        if (propOpcId == ActivityOpcTag)
        {
          prop.Value = false;
        }
      }
      // Clearing the links on the source side makes the wrapper's AddressSpace_PropertyChanged
      // skip these properties, because it returns when OpcProperty is null.
      deletedObj.OpcObject = null;

      foreach (IPropertyBase prop in deletedObj.Properties)
      {
        prop.OpcProperty = null;
      }

      if (deletedObj.IsLogicalChannel())
      {
        // First throws if no context holds this channel id.
        PluginsAddressSpaceContext needed = PluginsAddressSpaces.First(a => a.ContainsChannel(deletedObj.Id));
        needed.MarkChannelDeleted(deletedObj);

        // Example: a context with channels 5 and 7 stays after 7 is deleted (count 1); deleting 5
        // brings the count to 0, so its shared objects are removed by PluginsAddressSpaceId, the
        // context leaves the list and SandboxRemoved is raised with the flag true.
        if (needed.CountAddedChannels == 0)
        {
          _sharedObjectsContext.RemoveAddressSpaceObjects(needed.PluginsAddressSpaceId);
                    bool removed = false;
                    lock (_guard)
                    {
                        removed = PluginsAddressSpaces.Remove(needed);
                    }

          if (removed)
          {
            new ChannelEventArgs(deletedObj, needed, true).Raise(this, ref SandboxRemoved);
          }
          else
          {
            _logger.Error(string.Format("Удаление канала Id={0} невозможно. Канал не найден", deletedObj.Id));
          }
        }
      }
    }

    #endregion Public methods

    #region Public properties
    /// <summary>
    /// Список адреных пространств плагинов.
    /// </summary>
    public List<PluginsAddressSpaceContext> PluginsAddressSpaces { get; private set; }

    #endregion Public properties
    #region Events

    public event EventHandler<ChannelEventArgs> ChannelAdded;

    public event EventHandler<ChannelEventArgs> SandboxRemoved;

    #endregion
    private PluginsAddressSpaceContext GetConnectionAddressSpace(out bool addedNewAddressSpace)
    {
      addedNewAddressSpace = false;
      
      // Below the cap, a new context is created and gets copies of the current shared objects
      // before it joins the list.
      if (PluginsAddressSpaces.Count < _maxSandboxCount)
      {
        var newSandbox = new PluginsAddressSpaceContext(_addressSpace.Dictionary, _pluginsPropertyChanged);


        _sharedObjectsContext.CopySharedObjectsTo(newSandbox);

        PluginsAddressSpaces.Add(newSandbox);
        addedNewAddressSpace = true;
        return newSandbox;
      }

      // With a cap of 0 or less the list is still empty here, and Min throws.
      int countAddedChannels =
        PluginsAddressSpaces.Min(space => space.CountAddedChannels);
      PluginsAddressSpaceContext selectedSandbox =
        PluginsAddressSpaces.First(space => space.CountAddedChannels == countAddedChannels);
      return selectedSandbox;
    }

    private IEnumerable<IEnumerable<IObjectBase>>
      GetCahnnelsObjectsForSandbox(IEnumerable<IObjectBase> channels)
    {
      int countChannels = channels.Count();
      // Ceiling division: 10 channels with a cap of 4 give (10 + 3) / 4 = 3 per group, so i takes
      // the values 0, 3, 6 and 9, giving groups of 3, 3, 3 and 1; with no channels the size is 0
      // and the loop does not run.
      int countForSandbox = (countChannels + _maxSandboxCount - 1) / _maxSandboxCount;
      var list = new List<IObjectBase[]>();

      for (int i = 0; i < countChannels; i += countForSandbox)
      {
        list.Add(channels.Skip(i).Take(countForSandbox).ToArray());
      }

      return list;
    }
  }
}
