using Grid;

namespace TalriVex.Static
{
	class PairObjects
	{
		// Проверяет идентификатор сервера (-1) и Объекта на соответствие: Канал УСО
		internal static bool IsLinkedServerAndChannel(IObject parent, IObject child)
		{
			// The server check is on the object type only; the child must be a logical channel.
			return parent.EqualType(ObjectType.Server) && child.IsLogicalChannel();
		}
		
		// Проверяет Первый объект и Объекта на соответствие: Физическое устройство
		internal static bool IsLinkedObjectWaitingAgentsAndDevice(IObject parent, IObjectDefinition def)
		{
			// The definition must be a device and the parent must be a channel or a device tagged
			// ABDevice.
			return def.IsDevice() && IsObjectWaitingAgents(parent);
		}

		internal static bool IsLinkedObjectWaitingAgentsAndDevice(IObject parent, IObject child)
		{
			// Matching types alone are not enough: there must also be an outgoing link from parent
			// to child with a defined relation.
			if (IsLinkedObjectWaitingAgentsAndDevice(parent, child.Definition))
			{
				var link = parent.GetOutgoingLinkTo(child);
				if (link != null && link.Relation != Relation.Undefined) { return true; }
			}
			return false;
		}

		// Проверяет Первый объект и Объекта на соответствие: агент
		internal static bool IsLinkedAgentAndDevice(IObject parent, IObjectDefinition def)
		{
			return (parent.Definition.IsAgent() && def.IsDevice());
		}

		internal static bool IsLinkedAgentAndDevice(IObject parent, IObject child)
		{
			return IsLinkedAgentAndDevice(parent, child.Definition);
		}

		// Проверяет первый объект на соответствие: Канал - физическое устройство, Прибор - контроллер КП
		internal static bool IsObjectWaitingAgents(IObject parent)
		{
			// Either a logical channel or an object tagged ABDevice can take agents.
			return parent.IsLogicalChannel() || parent.CheckTag(TagID.ABDevice);
		}

		// Методы проверки ссылки: Прибор - контроллер КП
		internal static bool IsLinkedObjectWaitingAgentsAndAgent(IObject parent, IObjectDefinition def)
		{
			return (def.IsAgent() && IsObjectWaitingAgents(parent));
		}

		internal static bool IsLinkedObjectWaitingAgentsAndAgent(IObject parent, IObject child)
		{
			return IsLinkedObjectWaitingAgentsAndAgent(parent, child.Definition);
		}

		// Проверяет первый объект на соответствие: точка
		public static bool IsLinkedPointAndAgent(IObject parent, IObject child)
		{
			// The parent needs a logical-object definition, and the child must be an agent with
			// one of the meter repository tags.
			return parent.Definition.IsLogicalObject() && Functions.IsAgentMeter(child);
		}
	}
}
