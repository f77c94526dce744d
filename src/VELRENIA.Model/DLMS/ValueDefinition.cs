/*
 * Identifies one attribute of a DLMS object by class id, logical name and attribute index, which
 * is the value a register monitor watches. It can be built from bytes, from a property's DLMS spec
 * string or from explicit parts, and converts to and from a three-element DLMS structure.
 */
using System;
using System.IO;
using Grid;
using GuruxDLMS2;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	[Serializable]
	public class ValueDefinition : ISerializable, IEquatable<ValueDefinition>
	{
		private ushort _classId;
		private LogicalName _logicalName = new LogicalName();

		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		public ushort ClassId
		{
			get { return _classId; }
			set { _classId = value; }
		}

		public LogicalName LogicalName
		{
			get { return _logicalName; }
		}

		public sbyte AttributeIndex { get; set; }

		#region Доп. параметры мониторов предельных значений

		/// <summary>
		/// Kept only in memory: Serialize, Deserialize, Equals and CopyFrom ignore this field and
		/// ThresholdsMonitorNum.
		/// </summary>
		public byte LoadControlMonitorNum { get; set; }

		public byte ThresholdsMonitorNum { get; set; }

		#endregion

		public bool Undefined
		{
			// Any zero or empty part makes the definition undefined, but an attribute index of -1
			// counts as defined.
			get { return ClassId == 0 || AttributeIndex == 0 || LogicalName.Undefined; }
		}

		public ValueDefinition() {}

		public ValueDefinition(byte[] data)
		{
			Deserialize(data, 0);
		}

		/// <summary>
		/// Chains to the IPropertyBase constructor with the object's ValueDefinition property, so
		/// the attribute index comes out as 2 unless that property is null.
		/// </summary>
		public ValueDefinition(IObjectBase @object)
			: this(@object[PropertyType.ValueDefinition])
		{
			Name = @object.Name;
		}

		public void SetLogicalName(string logicalName)
		{
			_logicalName = new LogicalName(logicalName);
		}

		public ValueDefinition(IPropertyBase property)
		{
			if (property == null)
				return;

			var spec = CommandSerializer.DisassembleOBISCode(property.DLMSSpecs());
			ClassId = Convert.ToUInt16(spec.aCID);
			// The attribute index is fixed at 2 whatever the spec string holds.
			AttributeIndex = 2;
			SetLogicalName(spec.aLN);
		}

		public ValueDefinition(string dlmsSpecs)
		{
			var spec = CommandSerializer.DisassembleOBISCode(dlmsSpecs);
			ClassId = Convert.ToUInt16(spec.aCID);
			SetLogicalName(spec.aLN);

			// 255 doesn't fit a signed byte, so it is stored as -1, the same value that the
			// unchecked cast in Deserialize gives for a wire byte of 255. Other values outside
			// -128 to 127 make Convert.ToSByte throw.
			if (spec.aAtt == "255")
				AttributeIndex = -1;
			else
				AttributeIndex = Convert.ToSByte(spec.aAtt);
		}

		public ValueDefinition(ushort classId, string logicalName, sbyte attributeIndex)
		{
			ClassId = classId;
			SetLogicalName(logicalName);
			AttributeIndex = attributeIndex;
		}

		public static readonly ValueDefinition UndefinedValueDefinition = new ValueDefinition
			{
				Name = "Не задано"
			};

		public void CopyFrom(ValueDefinition definition)
		{
			ClassId = definition.ClassId;
			AttributeIndex = definition.AttributeIndex;
			SetLogicalName(definition.LogicalName.AsString);
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();
			stream.Append((byte) 3);

			stream.Append((byte) ClassId.DLMSType());
			stream.Append(ClassId.Serialize());

			stream.Append((byte) LogicalName.DLMSType());
			stream.Append(LogicalName.Serialize());

			stream.Append((byte) AttributeIndex.DLMSType());
			stream.Append(AttributeIndex);

			return stream.ToArray();
		}

		public long Deserialize(byte[] buffer, long offset)
		{
			var stream = new MemoryStream(buffer);
			stream.Seek(offset, SeekOrigin.Current);

			if (stream.ReadByte() != (byte) DLMS_DATA_TYPE.STRUCTURE)
				throw new FormatException("Тип данных не равен структуре");
			if (stream.ReadByte() != 3)
				throw new FormatException("Количество элементов структуры не равно 3");
			if (stream.ReadByte() != (byte) ClassId.DLMSType())
				throw new FormatException("Неверный тип данных поля ClassId");

			stream.Read(ref _classId, ByteOrder.HiLo);

			stream.Seek(LogicalName.Deserialize(buffer, stream.Position), SeekOrigin.Current);

			if (stream.ReadByte() != (byte) AttributeIndex.DLMSType())
				throw new FormatException("Неверный тип данных поля AttributeIndex");

			// ReadByte returns 0 to 255, and the cast maps 128 through 255 onto -128 through -1.
			AttributeIndex = (sbyte) stream.ReadByte();

			return stream.Position - offset;
		}

		public bool Equals(ValueDefinition other)
		{
			if (other == null)
				return false;

			if (ClassId != other.ClassId)
				return false;

			if (AttributeIndex != other.AttributeIndex)
				return false;

			if (LogicalName.AsString != other.LogicalName.AsString)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			// Hashes the ToString text, which holds the same three fields that Equals compares, so
			// equal definitions get equal hashes.
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("CID={0};LN={1};Att={2}", ClassId, LogicalName.AsString, AttributeIndex);
		}

		public string Name { get; set; }
	}
}
