/*
 * Runs actions when properties appear in, change in or leave an address space, using three lookup
 * tables of predicates paired with handlers. Creation events run the matching creator at once; the
 * matching methods run at once after loading completes, or are queued until RunBeforeChange drains
 * them; matching value-change handlers are subscribed to the property's ValueChanged event, or
 * queued the same way. The handlers keep reserve channel settings, selection lists of channel
 * servers, logical channel types, GUIDs and paired voltage/current coefficients in step. Shared
 * state (queues, subscriptions, the enum cache) is guarded by locking on the collection itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grid;

namespace TalriVex
{
  public class ActionProperty : Internal.General, IActionProperty, IDisposable
  {

    /// <summary>
    /// The predicate delegate is the key of each lookup table below; only the handler paired with a
    /// matching predicate is run or subscribed.
    /// </summary>
    protected delegate bool FnPropertySelect(IProperty prop);
    protected delegate void FnPropertyEvent(IProperty prop);
    protected delegate void FnValueChangeProperty(object sender, PropertyValueChangedArg propArg);
    /// <summary>
    /// Handlers run on every PropertyCreated event for a matching property, whether loading has
    /// completed or not.
    /// </summary>
    protected readonly Dictionary<FnPropertySelect, FnPropertyEvent> _collectionCreaters;
    /// <summary>
    /// Handlers run through Reactor, immediately after loading has completed and otherwise deferred
    /// into _loadingActions.
    /// </summary>
    protected readonly Dictionary<FnPropertySelect, FnPropertyEvent> _collectionMethods;
    /// <summary>
    /// Handlers attached to ValueChanged by AddReactors; only the first matching predicate is used
    /// for a given property.
    /// </summary>
    protected readonly Dictionary<FnPropertySelect, FnValueChangeProperty> _collectionReactors;
    public interface IOnChangerHandler
    {
      void OnChangeHandler(object sender, PropertyValueChangedArg e);
    }

    #region private        
    /// <summary>
    /// A server was renamed, so its cached enum entry is rebuilt (only if it was already cached),
    /// and every tracked reserve selection list is rebuilt to show the new name.
    /// </summary>
    private void OnChangeNameChannelServer(object sender, PropertyValueChangedArg propArg)
    {
      var prop = propArg.Property;
      if (prop.Owner == null) return;
      var configChannel = prop.Owner.GetLogicalChannel(null);
      lock (FEnumValueChannels)
        if (EnumValueChannels.ContainsKey(configChannel))
          EnumValueChannels[configChannel] = EnumChannel(configChannel);
      RefreshEnumForSettingsReserveChannel();
    }

    /// <summary>
    /// Properties whose owner no longer resolves to a logical channel make
    /// CreateEnumReserveChannelsServer return false and are dropped from tracking. They are
    /// collected first and removed afterwards because the set cannot change while it is being
    /// enumerated.
    /// </summary>
    public void RefreshEnumForSettingsReserveChannel()
    {
      var propsDeletes = new List<IProperty>();
      lock (_propertsSelectReserveChannel)
      {
        foreach (var prop in _propertsSelectReserveChannel)
        {
          if (!CreateEnumReserveChannelsServer(prop)) propsDeletes.Add(prop);
        }
        foreach (var prop in propsDeletes)
        {
          _propertsSelectReserveChannel.Remove(prop);
        }
      }
    }

    private void OnChangeReserveChannel(object sender, PropertyValueChangedArg propArg)
    {
      SetSettingsReserveChannel(propArg.Property);
    }

    private void SetSettingsReserveChannel(IProperty prop)
    {
      var owner = prop.Owner;
      if (owner == null) return;
      // The reserve is active only when the selected value is not a boxed uint 0; zero is the
      // first entry of the selection list built below.
      var value = !prop.Value.Equals((uint)0);
      if (value)
      {
        var idChannel = FunctFinders.FindProperty(owner, PropertyType.PROP_CHANNEL_NUMBER, 1);
        if (idChannel != null)
          idChannel.Value = prop.Value;
      }
      owner.SetPropertyValue(PropertyType.PROP_RESERVE_ACTIVE, value);
      var controllerChannel = Functions.GetController(owner);
      if (controllerChannel != null)
      {
        var controller = new Model.Controller(controllerChannel);
        var numberMainChannel = controller.ChannelMain.NumberSection;
        var reserveChannel = controller.ChannelReserve;
        if (reserveChannel != null)
        {
          var reserveChannelObject = reserveChannel.Object;
          if (reserveChannelObject == null) return;
          // The reserve channel object takes the main channel's section number and is then offered
          // to the server chosen by its parent's criterion number.
          reserveChannelObject.SetPropertyValue(PropertyType.PROP_NUMBER, numberMainChannel);
          var serverReserve = GetReserveChannelServer(reserveChannelObject.Parent);
          if (serverReserve != null)
            FunctDictionary.AddAllowSelectObjectToParent(serverReserve, reserveChannelObject, FunctController.IsChannelConfigProtocol, FAddressSpace);
        }
      }
    }

    private IObject GetReserveChannelServer(IObject configChannelServer)
    {
      if (configChannelServer == null) return null;
      // A missing or non-positive criterion number means no reserve server; otherwise, for
      // example, criterion 3 picks the first controller channel whose number is 3.
      var findNumber = configChannelServer.GetPropertyValue(PropertyType.PROP_CRITERION_NUMBER, 0);
      if (findNumber <= 0) return null;
      return Functions.GetChannelsControllersList(configChannelServer).FirstOrDefault(reserveChannel => findNumber == reserveChannel.GetNumber(1));
    }

    private void SetLogicalTypeChannel(IProperty prop)
    {
      var configChannel = prop.Owner;
      if (configChannel == null) return;
      var typeChannelConfig = (EProtocolChannel)prop.Value;
      // A reserve channel takes its type from the server selected by its parent's criterion; any
      // other channel takes it from its nearest CONFIG_SERVER ancestor.
      var serverChannel = FunctController.IsReserveChannelToServer(configChannel) ? GetReserveChannelServer(configChannel.Parent) : configChannel.GetFirstParentByType(ObjectType.CONFIG_SERVER);
      if (serverChannel != null)
      {
        typeChannelConfig = FunctProperty.GetPropertyStaticValue<EProtocolChannel>(serverChannel, PropertyType.PROP_CONF_COMM_LINE_TYPE, typeChannelConfig);
        // The server's line type wins over the property's value. It is written back only when it
        // differs, and this property type also has a ValueChanged reactor that calls back into
        // this method.
        if (!((int)typeChannelConfig).Equals(prop.Value)) prop.Value = (int)typeChannelConfig;
      }
      var channel = new Model.ChannelController(configChannel);
      channel.TypeChannel = typeChannelConfig;
    }

    /// <summary>
    /// Selection properties whose enum lists must be rebuilt when a server name changes; entries
    /// are removed on deletion or when no logical channel can be found.
    /// </summary>
    private readonly HashSet<IProperty> _propertsSelectReserveChannel = new HashSet<IProperty>();

    public IDictionary<IObject, OPCBase.IEnumValue> EnumValueChannels
    {
      get { return FEnumValueChannels; }
      set { FEnumValueChannels = value; }
    }

    /// <summary>
    /// Cache of one enum entry per server object, filled by EnumChannel and cleared in Dispose.
    /// </summary>
    private IDictionary<IObject, OPCBase.IEnumValue> FEnumValueChannels = new Dictionary<IObject, OPCBase.IEnumValue>();

    /// <summary>
    /// Applies the current selection, records the property for later rebuilds, then fills its enum
    /// list of selectable servers.
    /// </summary>
    private void SetEnumForReserveChannel(IProperty prop)
    {
      SetSettingsReserveChannel(prop);
      lock (_propertsSelectReserveChannel)
      {
        _propertsSelectReserveChannel.Add(prop);
      }
      CreateEnumReserveChannelsServer(prop);
    }

    private bool CreateEnumReserveChannelsServer(IProperty prop)
    {
      var configChannel = prop.Owner.GetLogicalChannel(null);
      if (configChannel == null) return false;
      prop.ValueEnum = CreateEnumReserveChannelsServer(configChannel);
      return true;
    }

    private OPCBase.IEnumDefinition CreateEnumReserveChannelsServer(IObject channel)
    {
      var listValues = new OPCBase.EnumDefinition(
        1000000000, 
        "Виртуальное",  
        new List<OPCBase.IEnumValue>());
      // Entry 0 always comes first, so a value of 0 means no reserve channel is selected.
      listValues.Values.Add(new OPCBase.EnumValue(0,0,"0", "Отсутствует", ""));
      var rootChannel = channel.GetRoot();
      if (rootChannel != null)
      {
        lock (FEnumValueChannels)
        {
          var isReserve = channel.CheckTag(TagID.RESERVE);
          foreach (var childGlobal in rootChannel.Children.Where(child => Functions.EqualType(child, ObjectType.CONFIG_SERVER) && (!ReferenceEquals(child, channel))))
          {
            // Only servers with the same RESERVE tag state as this channel are offered. For
            // example, with servers A (number 1) and B (number 2, reserve) under the root and a
            // non-reserve channel, the list is [0, A].
            if (isReserve != childGlobal.CheckTag(TagID.RESERVE)) continue;
            listValues.Values.Add(FEnumValueChannels.ContainsKey(childGlobal) ? FEnumValueChannels[childGlobal] : EnumChannel(childGlobal));
          }
        }
      }
      return listValues;
    }

    private OPCBase.IEnumValue EnumChannel(IObject channel)
    {
      var numChannel = channel.GetNumber(1);
      // Builds the entry from the server number (value and key), its invariant-culture text, its
      // name and its GUID, and stores it in the cache as a side effect.
      return FEnumValueChannels[channel] = 
        new OPCBase.EnumValue(
          numChannel, 
          numChannel, 
          numChannel.ToString(System.Globalization.CultureInfo.InvariantCulture), 
          channel.Name, 
          FunctProperty.GetGUID(channel));
    }

    /// <summary>
    /// Returns true while deferred actions or reactor subscriptions are still queued.
    /// </summary>
    public bool RunBeforeChange() { 
      return RunLoadAction();
    }

    /// <summary>
    /// Handler attached to each property, kept so the handler can be detached on deletion or
    /// Dispose.
    /// </summary>
    private readonly IDictionary<IProperty, EventHandler<PropertyValueChangedArg>> _propertsSubscriptionEventHandleValueChange = new Dictionary<IProperty, EventHandler<PropertyValueChangedArg>>(); 
    /// <summary>
    /// One handler per reactor method, so every property using the same method is given the same
    /// delegate instance.
    /// </summary>
    private readonly IDictionary<FnValueChangeProperty, EventHandler<PropertyValueChangedArg>> _delegatesEventHandleValueChange = new Dictionary<FnValueChangeProperty, EventHandler<PropertyValueChangedArg>>(); 
    #endregion

    #region ctor Dtor
    public ActionProperty()
    {
      _queueAddReactors = new HashSet<IProperty>();
      _loadingActions = new Dictionary<IProperty, FnPropertyEvent>();

      _collectionCreaters = new Dictionary<FnPropertySelect, FnPropertyEvent>
      {
        { FunctProperty.IsNewGUID, CreateGUID },
      };

      _collectionMethods = new Dictionary<FnPropertySelect, FnPropertyEvent>
      {
        { FunctProperty.IsSelectReserveChannel, SetEnumForReserveChannel }, 
        { FunctProperty.IsLogicalTypeChannel, SetLogicalTypeChannel},
      };

      _collectionReactors = new Dictionary<FnPropertySelect, FnValueChangeProperty>
      {
        { FunctProperty.IsSelectReserveChannel, OnChangeReserveChannel }, 
        { FunctProperty.IsNameChannelServer, OnChangeNameChannelServer },
        { FunctProperty.IsKoeffCEE, OnChangeKoeffCEE },
        { FunctProperty.IsLogicalTypeChannel, OnChangeLogicalTypeChannel },
      };
    }

    public void Dispose()
    {      
      // Detaches every tracked ValueChanged handler before the tracking table is cleared.
      foreach (var prop in _propertsSubscriptionEventHandleValueChange) prop.Key.ValueChanged -= prop.Value;
      lock (_propertsSubscriptionEventHandleValueChange)
        _propertsSubscriptionEventHandleValueChange.Clear();
      ((IAddressSpaceEventsOld)FAddressSpace).PropertyCreated -= addressSpaceEvents_PropertyCreated;
      ((IAddressSpaceEventsOld)FAddressSpace).PropertyRemoved -= addressSpaceEvents_PropertyDeleted;
      ((IAddressSpaceEventsOld)FAddressSpace).LoadingBegin -= addressSpaceEvents_LoadingBegin;

      lock (_propertsSelectReserveChannel) 
        _propertsSelectReserveChannel.Clear();

      lock (FEnumValueChannels) 
        FEnumValueChannels.Clear();

      lock (_loadingActions) 
        _loadingActions.Clear();
      
      lock (_delegatesEventHandleValueChange) 
        _delegatesEventHandleValueChange.Clear();
      GC.SuppressFinalize(this);
    }
    #endregion

    #region IActionProperty
    #region events
    protected void addressSpaceEvents_LoadingBegin(object sender, EventArgs e)
    {
      try
      {
        // A new load resets the completed flag and discards method actions queued from an earlier
        // load; queued reactor subscriptions are kept.
        lock (_loadingActions) { FLoadingCompleted = false; _loadingActions.Clear(); }
      }
      catch (Exception ex)
      {
        ThrowTALSATORError(ex, "Event LoadingBegin: " + this);
      }
    }

    protected void addressSpaceEvents_PropertyCreated(object sender, PropertyCreatedArg e)
    {
      try { PropertyCreated(e.Property, e.Source); }
      catch (Exception ex) { ThrowTALSATORError(ex, "PropertyCreated: " + this); }
    }
  
    private void addressSpaceEvents_PropertyDeleted(object sender, PropertyCreatedArg e)
    {
      try { PropertyDeleted(e.Property); }
      catch (Exception ex) { ThrowTALSATORError(ex, "PropertyDeleted: " + this); }
    }
    #endregion

    #region private delegates
    /// <summary>
    /// Properties that need a ValueChanged reactor but were created before loading completed.
    /// </summary>
    private readonly HashSet<IProperty> _queueAddReactors;
    private bool FLoadingCompleted;
    protected readonly IDictionary<IProperty, FnPropertyEvent> _loadingActions; 

    public bool LoadingCompleted
    {
      // Loading counts as complete only when the flag is set and the locker has no clients.
      get { lock (_loadingActions) return FLoadingCompleted && Locker.CountClients <= 0; }
      set { lock (_loadingActions) FLoadingCompleted = value; }
    }

    private IAddressSpaceCommon FAddressSpace;
    public IAddressSpaceCommon AddressSpace
    {
      get { return FAddressSpace; }
      // Setting the address space subscribes to its creation, removal and loading events; Dispose
      // removes these subscriptions.
      set {
        FAddressSpace = value;
        ((IAddressSpaceEventsOld)FAddressSpace).PropertyCreated += addressSpaceEvents_PropertyCreated;
        ((IAddressSpaceEventsOld)FAddressSpace).PropertyRemoved += addressSpaceEvents_PropertyDeleted;
        ((IAddressSpaceEventsOld)FAddressSpace).LoadingBegin += addressSpaceEvents_LoadingBegin;
      }
    }

    public LockerClients Locker { get; set; }

    public void Reactor(IProperty prop)
    {
      foreach (var itFn in _collectionMethods.Where(it => it.Key(prop)))
      {
        if (LoadingCompleted) RunActor(itFn.Value, prop);
        else lock (_loadingActions) _loadingActions[prop] = itFn.Value;
      }
    }

    private void PropertyCreated(IProperty prop, Source source)
    {
      if (prop.Owner == null) return;
      // Methods are dispatched first, creators then run unconditionally, and the reactor
      // subscription comes last, either now or through the queue.
      Reactor(prop);
      foreach (var itFn in _collectionCreaters.Where(it => it.Key(prop)))
      {
        RunActor(itFn.Value, prop);
      }
      if (!_collectionReactors.Any(it => it.Key(prop))) return;
      if (LoadingCompleted) AddReactors(prop);
      else lock(_queueAddReactors) _queueAddReactors.Add(prop);
    }

    private void PropertyDeleted(IProperty property)
    {
      if (property.Owner == null) return;
      lock (_propertsSubscriptionEventHandleValueChange)
      {
        foreach (var eventIt in _propertsSubscriptionEventHandleValueChange.Where(p => p.Key == property))
          eventIt.Key.ValueChanged -= eventIt.Value;
        _propertsSubscriptionEventHandleValueChange.Remove(property);
      }
      lock (_propertsSelectReserveChannel) 
        _propertsSelectReserveChannel.Remove(property);
    }

    protected void AddReactors(IProperty prop)
    {
      var keyItem = _collectionReactors.Keys.FirstOrDefault(fn => fn(prop));
      if (keyItem == null) return;
      EventHandler<PropertyValueChangedArg> handler;
      var action = _collectionReactors[keyItem];
      lock (_delegatesEventHandleValueChange)
      {
        if (_delegatesEventHandleValueChange.ContainsKey(action)) handler = _delegatesEventHandleValueChange[action];
        else
        {
          handler = action.Invoke;
          _delegatesEventHandleValueChange[action] = handler;
        }
      }
      // Recording the handler before subscribing lets PropertyDeleted and Dispose detach exactly
      // this delegate.
      lock (_propertsSubscriptionEventHandleValueChange) { _propertsSubscriptionEventHandleValueChange[prop] = handler; }
      prop.ValueChanged += handler;
    }

    private bool RunLoadAction()
    {
      KeyValuePair<IProperty, FnPropertyEvent> pair;
      IProperty prop;
      lock (_loadingActions) pair = _loadingActions.FirstOrDefault();
      // A default pair has a null Value, which ends the loop when the queue is empty. Draining
      // also stops as soon as the locker reports a change in progress, leaving the rest for a
      // later call.
      for ( ; pair.Value != null; )
      {
        if (Locker.InProgressChange) break;
        lock (_loadingActions) _loadingActions.Remove(pair);
        RunActor(pair.Value, pair.Key);
        lock (_loadingActions) pair = _loadingActions.FirstOrDefault();
      }
      // Reactor subscriptions wait until every pending method action has run.
      lock (_loadingActions) if (_loadingActions.Any()) return true;
      lock (_queueAddReactors) prop = _queueAddReactors.FirstOrDefault();
      for (; prop != null; )
      {
        if (Locker.InProgressChange) break;
        lock (_queueAddReactors) _queueAddReactors.Remove(prop);
        AddReactors(prop);
        lock (_queueAddReactors) prop = _queueAddReactors.FirstOrDefault();
      }
      lock (_loadingActions) lock (_queueAddReactors) return _loadingActions.Any() || _queueAddReactors.Any();
    }
    #endregion
    #endregion        

    #region private method
    private void RunActor(FnPropertyEvent functor, IProperty prop)
    {
      // Any exception from the handler goes to ThrowTALSATORError along with this instance's text
      // instead of escaping to the event source.
      try { functor(prop); }
      catch (Exception ex){ ThrowTALSATORError(ex, ToString()); }
    }

    private void CreateGUID(IProperty prop)
    {
      // A new GUID string replaces a value that is null, "0", shorter than the 36-character
      // hyphenated form, or not parseable as a GUID.
      if (prop != null) { Guid guid; if (prop.Value == null || (prop.Value).Equals("0") || prop.Value.ToString().Length < 36 || !Guid.TryParse((string)prop.Value, out guid)) prop.Value = Guid.NewGuid().ToString(); }
    }

    private void OnChangeLogicalTypeChannel(object sender, PropertyValueChangedArg propArg)
    {
      var propertyTypeChannel = propArg.Property;
      if (propertyTypeChannel.Owner != null) SetLogicalTypeChannel(propertyTypeChannel);
    }

    private void OnChangeKoeffCEE(object sender, PropertyValueChangedArg propArg)
    {
      var prop = propArg.Property;
      if (prop.Owner == null) return;
      PropertyType type;
      switch (prop.Definition.Type)
      {
        case PropertyType.PROP_KOEFF_U: type = PropertyType.PROP_TOTAL_KOEFF_U; break;
        case PropertyType.PROP_KOEFF_I: type = PropertyType.PROP_TOTAL_KOEFF_I; break;
        case PropertyType.PROP_TOTAL_KOEFF_U: type = PropertyType.PROP_KOEFF_U; break;
        case PropertyType.PROP_TOTAL_KOEFF_I: type = PropertyType.PROP_KOEFF_I; break;
        default: return;
      }
      var otherProp = prop.Owner.PropertyByType(type);
      if (otherProp == null) return;
      if (prop.Definition.Type == PropertyType.PROP_TOTAL_KOEFF_U || prop.Definition.Type == PropertyType.PROP_TOTAL_KOEFF_I)
      {
        // A total such as "10000/100" becomes 100 in the plain coefficient, which is written only
        // if it differs.
        var totalKoeff = CalculateTotalKoeff(prop.Value);
        if (Convert.ToDouble(otherProp.Value) != totalKoeff) otherProp.Value = totalKoeff;
      }
      else
      {
        // A plain coefficient of 50 against a total of "10000/100" (100) rewrites the total as
        // "50/1".
        if (Convert.ToDouble(prop.Value) != CalculateTotalKoeff(otherProp.Value)) otherProp.Value = prop.Value + "/1"; 
      }
    }

    private double[] SplitKoeffCEE(object value)
    {
      var koeffs = new double[2];
      // Text without '/' makes str[1] throw, so the denominator falls back to 1.0. A part that
      // cannot be converted also becomes 1.0, so "220/100" gives [220, 100] and "5" gives [5, 1].
      var str = value.ToString().Split('/');

      try { koeffs[0] = Convert.ToDouble(str[0].Trim()); }
      catch (Exception) { koeffs[0] = 1.0; }

      try { koeffs[1] = Convert.ToDouble(str[1].Trim()); }
      catch (Exception) { koeffs[1] = 1.0; }

      return koeffs;
    }

    private double CalculateTotalKoeff(object value)
    {
      var koeffs = SplitKoeffCEE(value);
      // For example, "220/100" gives 2.2, and "5" gives 5 because the denominator defaults to 1.
      return (koeffs[0] / koeffs[1]);
    }
    #endregion
  }
}
