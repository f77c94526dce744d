/*
 * Pairs an up action and a down action, each an ActionItem, and encodes them as one two-element
 * DLMS structure with the up item first. The set owns both items, and the constructor, Clear and
 * CopyFrom edit them in place rather than replace them.
 */
using System;
using System.IO;
using GuruxDLMS2;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	public class ActionSet : ISerializable,
	                         IEquatable<ActionSet>
	{
		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		private ActionItem _actionUp = new ActionItem();
		private ActionItem _actionDown = new ActionItem();

		public ActionItem ActionUp
		{
			get { return _actionUp; }
		}

		public ActionItem ActionDown
		{
			get { return _actionDown; }
		}

		/// <summary>
		/// The set counts as undefined only when both halves are undefined, so one usable direction
		/// is enough to make it defined.
		/// </summary>
		public bool Undefined
		{
			get { return ActionDown.Undefined && ActionUp.Undefined; }
		}

		public ActionSet() {}

		public ActionSet(string upScriptTable, ushort upScriptSelector, string downScriptTable, ushort downScriptSelector)
		{
			ActionUp.SetScriptLogicalName(upScriptTable);
			ActionUp.ScriptSelector = upScriptSelector;

			ActionDown.SetScriptLogicalName(downScriptTable);
			ActionDown.ScriptSelector = downScriptSelector;
		}

		public void Clear()
		{
			ActionUp.Clear();
			ActionDown.Clear();
		}

		public void CopyFrom(ActionSet source)
		{
			ActionUp.CopyFrom(source.ActionUp);
			ActionDown.CopyFrom(source.ActionDown);
		}

		/// <summary>
		/// Compares through ActionItem.Equals, so two sets match only when both directions have the
		/// same script name and selector.
		/// </summary>
		public bool Equals(ActionSet other)
		{
			return ActionDown.Equals(other.ActionDown) && ActionUp.Equals(other.ActionUp);
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();

			stream.Append((byte) DLMS_DATA_TYPE.STRUCTURE);

			stream.Append(ActionUp.SerializeWithType());
			stream.Append(ActionDown.SerializeWithType());

			return stream.ToArray();
		}

		public long Deserialize(byte[] buffer, long offset)
		{
			var stream = new MemoryStream(buffer);
			stream.Seek(offset, SeekOrigin.Current);

			if (stream.ReadByte() != (byte) DLMS_DATA_TYPE.STRUCTURE)
				throw new FormatException("Тип данных не равен структуре");
			if (stream.ReadByte() != 2)
				throw new FormatException("Количество элементов структуры не равно 2");

			// Each item returns its encoded length, which moves the stream past it, so ActionDown
			// starts reading right after ActionUp.
			stream.Seek(ActionUp.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			stream.Seek(ActionDown.Deserialize(buffer, stream.Position), SeekOrigin.Current);

			return stream.Position - offset;
		}
	}
}
