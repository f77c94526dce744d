/*
 * Holds a signed scaler and a physical unit and converts them to and from a two-element DLMS
 * structure. A constructor reads them from an object's ScalerUnit property.
 */
using System;
using System.IO;
using System.Linq;
using Grid;
using GuruxDLMS2;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	public class ScalerUnit : ISerializable
	{
		private sbyte _scaler;
		private DLMS_PHYSICAL_UNIT _unit;

		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		public sbyte Scaler
		{
			get { return _scaler; }
			set { _scaler = value; }
		}

		public DLMS_PHYSICAL_UNIT Unit
		{
			get { return _unit; }
			set { _unit = value; }
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();
			stream.Append((byte) 2);
			stream.Append(_scaler.SerializeWithType());
			stream.WriteByte((byte)DLMS_DATA_TYPE.ENUM);
			stream.Append(((byte)_unit).Serialize());
			return stream.ToArray();
		}

		public long Deserialize(byte[] buffer, long offset)
		{
			// An empty buffer gives zero bytes consumed and leaves the current scaler and unit
			// unchanged.
			if (!buffer.Any())
				return 0L;

			var stream = new MemoryStream(buffer);
			stream.Seek(offset, SeekOrigin.Current);

			if (stream.ReadByteEx() != (byte) DLMS_DATA_TYPE.STRUCTURE)
				throw new FormatException("Тип данных не равен структуре");
			if (stream.ReadByteEx() != 2)
				throw new FormatException("Количество элементов структуры не равно 2");

			DLMSExtentions.Deserialize(stream, ref _scaler);

			if (stream.ReadByteEx() != (byte) DLMS_DATA_TYPE.ENUM)
				throw new FormatException();
			// The unit is taken from the single byte after the enum tag, and the byte is not
			// checked against the known units.
			_unit = (DLMS_PHYSICAL_UNIT) stream.ReadByteEx();

			return stream.Position - offset;
		}

		public ScalerUnit() { }

		public ScalerUnit(IObjectBase @object)
		{
			try
			{
				// Errors are swallowed, and fields not reached before the failure keep their
				// defaults.
				Deserialize(@object.Get(PropertyType.ScalerUnit, Utils.EmptyArray), 0);
			}
			catch (Exception) { }
		}
	}
}
