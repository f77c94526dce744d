using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using OPCBase;
using IDictionary = Grid.IDictionary;

namespace Sandbox.Multisandbox
{
  /// <summary>
  /// Адресное пространство песочницы плагина.
  /// На основе адреного пространства реального времени создает отдельный экземпляр адресного пространства для использования 
  /// в плагинах, в соответствии с выделенной песочницей.
  /// </summary>
  public class PluginsAddressSpaceContext : PluginsAddressSpaceBuilder
  {
    #region Private fields

    /// <summary>
    /// Holds IDs only; the channel objects stay in the builder, so MarkChannelDeleted changes the
    /// count but not the copy's content.
    /// </summary>
    private HashSet<int> _channelsIds;

    #endregion Private fields
    #region Constructors

    /// <summary>
    /// Инициализирует новый экземпляр <see cref="PluginsAddressSpaceContext"/>.
    /// </summary>
    /// <param name="dictionary">Справочник.</param>
    /// <param name="pluginsPropertyHandler">Метод обработки изменений значений свойств в адресном пространстве плагина.</param>
    public PluginsAddressSpaceContext(IDictionary dictionary, EventHandler<PropertyChangedArg> pluginsPropertyHandler)
      : base(dictionary, pluginsPropertyHandler)
    {
      _channelsIds = new HashSet<int>();
    }

    #endregion Constructors

    #region Public methods

    public void AddChannel(IObjectBase channel)
    {
      // Objects that are not logical channels are ignored without error.
      if (channel.IsLogicalChannel())
      {
        _channelsIds.Add(channel.Id);

        AddObjectWithSubobjects(channel);
      }
    }

    public void MarkChannelDeleted(IObjectBase channel)
    {
      // Removing an ID that is not present does nothing.
      _channelsIds.Remove(channel.Id);
    }

    /// <summary>
    /// Проверяет наличие канала с идентификатором <paramref name="channelId"/> в адресном пространстве.
    /// </summary>
    /// <param name="channelId">Идентификатор проверяемого логического канала.</param>
    /// <returns><value>true</value> - канал найден, иначе - <value>false</value>.</returns>
    public bool ContainsChannel(int channelId)
    {
      return _channelsIds.Contains(channelId);
    }

    #endregion Public methods

    #region Public properties

    /// <summary>
    /// Получает количество добавленных каналов.
    /// </summary>
    public int CountAddedChannels
    {
      get { return _channelsIds.Count(); }
    }

    /// <summary>
    /// Получает коллекцию идентификаторов добальнных каналов.
    /// </summary>
    public IEnumerable<int> ChannelsIds
    {
      get { return _channelsIds; }
    }

    /// <summary>
    /// Получает идентификатор адресного пространства плагина.
    /// </summary>
    public int PluginsAddressSpaceId
    {
      get
      {
        // Based on the object hash, so it is not guaranteed unique across copies and is not stable
        // between runs.
        return this.GetHashCode();
      }
    }
    #endregion Public properties
  }
}
