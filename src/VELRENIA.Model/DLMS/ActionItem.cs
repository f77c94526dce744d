/*
 * Holds one script reference, a logical name plus a selector, and converts it to and from the DLMS
 * byte form that ActionSet uses for each of its two items. Deserialize reads from a given offset
 * and returns how many bytes it consumed, so callers can step past it.
 */
using System;
using System.IO;
using GuruxDLMS2;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	public class ActionItem : ISerializable,
	                          IEquatable<ActionItem>
	{
		private LogicalName _scriptLogicalName = new LogicalName();
		private ushort _scriptSelector;

		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		public LogicalName ScriptLogicalName
		{
			get { return _scriptLogicalName; }
		}

		public ushort ScriptSelector
		{
			get { return _scriptSelector; }
			set { _scriptSelector = value; }
		}

		/// <summary>
		/// Either missing part makes the item undefined: an empty name with selector 5 counts as
		/// undefined, and so does a set name with selector 0.
		/// </summary>
		public bool Undefined
		{
			get { return ScriptLogicalName.Undefined || ScriptSelector == 0; }
		}

		public void Clear()
		{
			ScriptLogicalName.Clear();
			ScriptSelector = 0;
		}

		public void CopyFrom(ActionItem actionItem)
		{
			SetScriptLogicalName(actionItem.ScriptLogicalName.AsString);
			ScriptSelector = actionItem.ScriptSelector;
		}

		/// <summary>
		/// Replaces the LogicalName instance instead of editing it, so a reference taken earlier
		/// from ScriptLogicalName keeps the old value.
		/// </summary>
		public void SetScriptLogicalName(string logicalName)
		{
			_scriptLogicalName = new LogicalName(logicalName);
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();

			stream.Append((byte) DLMS_DATA_TYPE.STRUCTURE);

			stream.Append(ScriptLogicalName.SerializeWithType());
			stream.Append(ScriptSelector.SerializeWithType());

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

			// The nested Deserialize returns its byte count, and seeking by that amount from the
			// current position skips over the logical name.
			stream.Seek(ScriptLogicalName.Deserialize(buffer, stream.Position), SeekOrigin.Current);

			if (stream.ReadByte() != (byte) ScriptSelector.DLMSType())
				throw new FormatException("Неверный тип данных поля ScriptSelector");

			stream.Read(ref _scriptSelector, ByteOrder.HiLo);

			return stream.Position - offset;
		}

		public bool Equals(ActionItem other)
		{
			return other.ScriptLogicalName.AsString == ScriptLogicalName.AsString && other.ScriptSelector == ScriptSelector;
		}
	}
}
