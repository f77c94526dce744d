/*
 * Groups the DLMS properties of a set of source objects into one AggregatedProperty per DLMSSpecs
 * string, so a shared value is viewed and edited once. Assigning SourceObjects rebuilds the
 * groups. RenewAggregateProperties with fullUpdate false only prunes or refreshes the existing
 * groups. The list and the lookup map are changed together under a lock on the instance. Each
 * renewal ends by broadcasting AggreagatorMessage.Renew through the MVVM Light messenger. The
 * remaining public methods fan out over the current groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using VELRENIA.Model.Messages;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
	public class PropertyAggregator
	{
		/// <summary>
		/// Keyed by DLMSSpecs; holds the same instances as _aggregatedProperties, which keeps build
		/// order.
		/// </summary>
		private readonly Dictionary<string, AggregatedProperty>
			_propertyMap = new Dictionary<string, AggregatedProperty>();

		private readonly List<AggregatedProperty>
			_aggregatedProperties = new List<AggregatedProperty>();

		private IEnumerable<IObjectBase> _sourceObjects;

		public PropertyAggregator()
		{
			RecursiveMode = true;
		}

		public bool RecursiveMode { get; set; }

		public IEnumerable<IObjectBase> SourceObjects
		{
			get
			{
				lock (this)
				{
					return (_sourceObjects);
				}
			}
			set
			{
				// The lock is held through the full rebuild; C# monitors are re-entrant, so the
				// nested lock in RenewAggregateProperties does not block. A null value makes the
				// rebuild's foreach throw.
				lock (this)
				{
					_sourceObjects = value;
					RenewAggregateProperties(true);
				}
			}
		}

		public IEnumerable<AggregatedProperty> AggregatedProperties
		{
			get
			{
				return (_aggregatedProperties);
			}
		}

		public AggregatedProperty PropertyWithDLMSCode(string dlmsCode)
		{
			AggregatedProperty originalProperty;
			// Returns null when no group has this key.
			return (_propertyMap.TryGetValue(dlmsCode, out originalProperty) ? originalProperty : null);
		}

		public void UndoChanges()
		{
			if (AggregatedProperties == null)
				return;

			foreach (AggregatedProperty property in AggregatedProperties)
			{
				property.UndoChanges();
			}
		}

		public void ApplyValues()
		{
			foreach (AggregatedProperty property in AggregatedProperties)
			{
				property.ApplyValue();
			}
		}

		public void RevoteModaValue()
		{
			if (AggregatedProperties == null)
				return;

			foreach (AggregatedProperty property in AggregatedProperties)
			{
				property.RevoteModaValue();
			}
		}

		public bool HaveDirtyProperty()
		{
			return (AggregatedProperties != null && AggregatedProperties.Any(aggregatedProperty => aggregatedProperty.Dirty));
		}

		/// <summary>
		/// Возвращает DLMS-объекты вместе со связанными объектами-инициаторами
		/// </summary>
		private IEnumerable<IObject> WithLinked(IEnumerable<IObject> objects)
		{
			// Only initiators are recorded, so an initiator shared by several DLMS objects is
			// yielded once.
			HashSet<IObject> processed = new HashSet<IObject>();

			foreach (IObject o in objects)
			{
				yield return o;

				if (!o.CheckTag(TagID.DLMS))
					continue;

				// An INSTANCE link to a new DLMS-tagged target wins and skips the definition-based
				// search below.
				ILink linkToInitiator = o.Links.FirstOrDefault(l => l.Relation == Relation.INSTANCE);
				if (linkToInitiator != null && linkToInitiator.To.CheckTag(TagID.DLMS) && !processed.Contains(linkToInitiator.To))
				{
					yield return linkToInitiator.To;

					processed.Add(linkToInitiator.To);
					continue;
				}

				// Otherwise the definition's INSTANCE relation names the initiator's definition,
				// which is then looked up among the device's children.
				IObjectRelation relation =
						o.Definition.Relations.FirstOrDefault(r => r.Type == Relation.INSTANCE && r.Object.CheckTag(TagID.DLMS));

				if (relation == null)
					continue;

				IObject device = o.GetDeviceOrFree();

				if (device == null)
					continue;

				IObject initiator = device.FindChildByDefinition(relation.Object, 0);

				if (initiator != null && !processed.Contains(initiator))
				{
					yield return initiator;

					processed.Add(initiator);
				}
			}
		}

		public IDictionary<IObjectBase, List<IPropertyBase>> DirtyObjects()
		{
			Dictionary<IObjectBase, List<IPropertyBase>> result = new Dictionary<IObjectBase, List<IPropertyBase>>();

			// ApplyValue is called on every writable group that is neither uncertain nor almost
			// good, so calling this method changes state.
			foreach (AggregatedProperty aggregateProperty in
				AggregatedProperties.Where(p => !p.Quality.IsUncertain() && !p.IsAlmostGood() && !p.ReadOnly()))
			{
				aggregateProperty.ApplyValue();

				foreach (IPropertyBase source in aggregateProperty.Sources)
				{
					if (source.Quality != Quality.GOOD)
						continue;

					// Keyed by the device of the owner's parent, so GOOD sources from several
					// objects on one device share a list.
					IObjectBase device = source.Owner.Parent().GetDevice();

					List<IPropertyBase> propertyList;

					if (!result.TryGetValue(device, out propertyList))
					{
						propertyList = new List<IPropertyBase>();
						result[device] = propertyList;
					}

					propertyList.Add(source);
				}
			}

			return (result);
		}

		public int GenerationCounter { get; private set; }

		public void
			RenewAggregateProperties(bool fullUpdate)
		{
			lock (this)
			{
				Dictionary<string, List<IPropertyBase>> propertyMap =
					new Dictionary<string, List<IPropertyBase>>();

				foreach (IObjectBase objectBase in SourceObjects)
				{
					foreach (IPropertyBase property in objectBase.DLMSProperties(RecursiveMode))
					{
						// Properties whose DLMS_META specification contains NotForGet are never
						// aggregated.
						if (property.ProtocolSpecification("DLMS_META").Contains("NotForGet"))
							continue;

						
						string dlmsSpecs = property.DLMSSpecs();

						// Two source objects exposing the same specs give one list with two
						// entries.
						if (!propertyMap.ContainsKey(dlmsSpecs))
							propertyMap[dlmsSpecs] = new List<IPropertyBase>();

						propertyMap[dlmsSpecs].Add(property);
					}
				}

				if (fullUpdate)
				{
					_propertyMap.Clear();
					_aggregatedProperties.Clear();

					foreach (string key in propertyMap.Keys)
					{
						List<IPropertyBase> sources = propertyMap[key];

						// The first source supplies the definition for the whole group.
						AggregatedProperty aggregatedProperty = new AggregatedProperty(sources.First().Definition) { Sources = sources };

						_aggregatedProperties.Add(aggregatedProperty);
						_propertyMap[key] = aggregatedProperty;
					}

					// Counts only full rebuilds, when group instances are replaced.
					GenerationCounter++;
				}
				else
				{
					// Iterates a copy because groups are removed inside the loop; specs found only
					// in the new scan get no group here.
					foreach (AggregatedProperty aggregatedProperty in _aggregatedProperties.ToList())
					{
						string dlmsSpecs = aggregatedProperty.DLMSSpecs();

						if (!propertyMap.ContainsKey(dlmsSpecs))
						{
							_aggregatedProperties.Remove(aggregatedProperty);
							_propertyMap.Remove(dlmsSpecs);
						}
						else
						{
							_propertyMap[dlmsSpecs].Sources = propertyMap[dlmsSpecs];
						}
					}
				}
			}

			// Sent after the lock is released, for both full and partial renewals.
			Messenger.Default.Send<AggreagatorMessage>(AggreagatorMessage.Renew);
		}
	}
}
