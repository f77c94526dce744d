/*
 * Models a script as an identifier plus an array of action specifications. Each specification
 * names a DLMS service, an object by class id and logical name, an index and a parameter. Both
 * types encode to and decode from DLMS structures, and Script hands each array element to
 * ActionSpecification through DLMSArray.
 */
using System;
using System.IO;
using GuruxDLMS2;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	public class ActionSpecification : ISerializable
	{
		private GXDLMS_SERVICE_ID _serviceId;
		private ushort _classId;
		private LogicalName _logicalName = new LogicalName();
		private sbyte _index;
		/// <summary>
		/// The parameter starts as a signed byte 0, so a fresh specification still serializes a
		/// typed value.
		/// </summary>
		private object _parameter = (sbyte) 0;

		public GXDLMS_SERVICE_ID ServiceId
		{
			get { return _serviceId; }
			set { _serviceId = value; }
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

		public sbyte Index
		{
			get { return _index; }
			set { _index = value; }
		}

		public object Parameter
		{
			get { return _parameter; }
			set { _parameter = value; }
		}

		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();
			// The count 5 must match the number of fields appended below and the count checked in
			// Deserialize.
			stream.Append((byte) 5);
			//service-id
			stream.WriteByte((byte)DLMS_DATA_TYPE.ENUM);
			// The service id is cast to one byte, so only its low byte is written.
			stream.Append(((byte)ServiceId).Serialize());
			//class-id
			stream.Append(ClassId.SerializeWithType());
			//object-name
			stream.Append(LogicalName.SerializeWithType());
			//index
			stream.Append(Index.SerializeWithType());
			//parameter.
			stream.Append(Parameter.SerializeWithType());
			return stream.ToArray();
		}

		public long Deserialize(byte[] buffer, long offset)
		{
			var stream = new MemoryStream(buffer);
			stream.Seek(offset, SeekOrigin.Current);

			if (stream.ReadByte() != (byte) DLMS_DATA_TYPE.STRUCTURE)
				throw new FormatException("Тип данных не равен структуре");
			if (stream.ReadByte() != 5)
				throw new FormatException("Количество элементов структуры не равно 5");

			//service-id
			if (stream.ReadByte() != (byte)DLMS_DATA_TYPE.ENUM)
				throw new FormatException();
			{
				byte buf = 0;
				// The service id is a single byte, so the byte order argument has no effect here.
				stream.Read(ref buf, ByteOrder.LoHi);
				_serviceId = (GXDLMS_SERVICE_ID)buf;
			}
			//class-id
			if (stream.ReadByte() != (byte) ClassId.DLMSType())
				throw new FormatException();
			// The class id is read high byte first, after its type tag is checked.
			stream.Read(ref _classId, ByteOrder.HiLo);
			//object-name
			stream.Seek(LogicalName.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			//index
			if (stream.ReadByte() != (byte) Index.DLMSType())
				throw new FormatException();
			stream.Read(ref _index, ByteOrder.HiLo);
			//parameter.
			DLMSExtentions.Deserialize(stream, ref _parameter);
			return stream.Position - offset;
		}
	}

	public class Script : ISerializable
	{
		private ushort _identifier;
		private readonly DLMSArray<ActionSpecification> _actions = new DLMSArray<ActionSpecification>();

		public ushort Identifier
		{
			get { return _identifier; }
			set { _identifier = value; }
		}

		public DLMSArray<ActionSpecification> Actions
		{
			get { return _actions; }
		}

		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();
			stream.Append((byte) 2);
			//Identifier
			stream.Append(Identifier.SerializeWithType());
			//Actions
			stream.Append(Actions.SerializeWithType());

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
			// The identifier must carry its own type tag ahead of the two-byte value, which is
			// read high byte first.
			if (stream.ReadByte() != (byte) Identifier.DLMSType())
				throw new FormatException();
			stream.Read(ref _identifier, ByteOrder.HiLo);
			// The array returns the length it consumed, which moves the stream past it.
			stream.Seek(Actions.Deserialize(buffer, stream.Position), SeekOrigin.Current);

			return stream.Position - offset;
		}
	}
}
