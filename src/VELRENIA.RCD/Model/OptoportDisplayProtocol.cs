/*
 * Builds request frames for a display over the optical port, either as direct frames or wrapped in
 * an RF request, and reads values out of the answers. Each request starts with 0xCA, then a
 * two-byte length, 0x10 and a command byte, and ends with a CRC byte. The length counts the bytes
 * between the length field and the CRC. IsAnswerOk checks that framing, and the reading methods
 * use AnswerBodyStart to find where data begins, which differs for RF answers. The RF frame
 * counter _rfFrame is the only state and rises with each RF request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELRENIA.RCD.Model
{
	class OptoportDisplayProtocol : IDisplayProtocol
	{
		const byte DT = 0xCA;

		/// <summary>
		/// Frame counter placed in each RF request; it is incremented before use, so the first
		/// request carries 1, and it wraps from 255 to 0.
		/// </summary>
		byte _rfFrame = 0;
		/// <summary>
		/// Plain answers start their data at index 8. An RF answer searches for the first 0xCA
		/// after index 0 and starts 18 bytes past it, so an inner start at 12 gives 30. If no inner
		/// start is found it falls back to 8.
		/// </summary>
		int AnswerBodyStart(byte[] answer)
		{
			const int SimpleAnswerBodyStart = 8;
			if (answer[4] != ((byte) DisplayCommandType.RequestRF)) return SimpleAnswerBodyStart;

			int dtIndex = 1;
			for (; dtIndex < answer.Length; dtIndex++)
				if (answer[dtIndex] == DT) break;

			if (dtIndex >= answer.Length) return SimpleAnswerBodyStart;

			return dtIndex + SimpleAnswerBodyStart + 10;
		}

		#region Проверка корректности ответа
		/// <summary>
		/// Drops leading bytes until a start byte is found, then checks the length and CRC. An RF
		/// answer is checked again from its inner start byte. A writable list passed in is changed
		/// in place when leading bytes are dropped; a read-only one, such as an array, is copied first.
		/// </summary>
		public bool IsAnswerOk(IList<byte> reply)
		{
			// A frame needs at least six bytes to be considered; with length 3 the whole frame is
			// len + 4 = 7 bytes, with the CRC at index 6.
			if (reply == null) return false;
			if (reply.IsReadOnly) reply = reply.ToList();
			while(reply.Count >= 6)
			{
				if(reply[0] == DT)
				{
					Int32 len = (reply[1] << 8) | reply[2];
					if(reply.Count < len + 4)return false;
					byte crc = DisplayProtocolCommons.GetCRC(reply, (len + 3));
					if(reply[len + 3] != crc)return false;
					if (reply[4] != (byte)DisplayCommandType.RequestRF) return true;

					int dtIndex = 1;
					for (; dtIndex < reply.Count; dtIndex++)
						if (reply[dtIndex] == DT) break;

					if (dtIndex >= reply.Count) return false;

					return IsAnswerOk(reply.Skip(dtIndex).ToList());
				}
				reply.RemoveAt(0); continue;
			}
			return false;
		}

		#endregion

		#region версия ПО

		public string GetSoftwareVersion(byte[] answer)
		{
			// Validation works on a copy and so tolerates leading junk, but the length and index
			// reads below use the array as given.
			if (!IsAnswerOk(answer)) return string.Empty;
			// Only a seven-byte frame (length 3) carries a version; byte 5 holds it in decimal, so
			// 23 reads as "2.3".
			if (answer.Length != 7) return string.Empty;

			byte versionByte = (answer[5]);
			int major = versionByte / 10;
			int minor = versionByte % 10;

		   return string.Format("{0}.{1}", major, minor);
		}

		#endregion

		#region RSSI

		public SByte GetRSSI(byte[] answer)
		{
			if (!IsAnswerOk(answer)) return 0;
			// Byte 5 is read as signed, so 0xB5 gives −75; any other frame size yields 0.
			if (answer.Length == 7) return (SByte)answer[5];

			return 0;
		}

		#endregion

		#region Чтение параметров

		public Int32 GetParamValue(byte[] answer, int dataLen = 4)
		{
			int body = AnswerBodyStart(answer);
			// The data must run from the body start to one byte before the end, the last byte
			// being the CRC; with body 8 and dataLen 4 the answer must be 13 bytes.
			if (!IsAnswerOk(answer) || answer.Length - body != dataLen + 1) return 0;
			// BitConverter uses the machine byte order, which is little-endian on the usual
			// platforms. Shorter data goes into a zeroed four-byte buffer, so bytes 0x34 0x12 with
			// dataLen 2 give 4660.
			if (dataLen >= 4) return BitConverter.ToInt32(answer, body);
			byte[] buf = new byte[4];
			Array.Copy(answer, body, buf, 0, dataLen);
			return BitConverter.ToInt32(buf, 0);
		}
		public bool CheckParamValue(byte[] answer, Int32 value)
		{
			int body = AnswerBodyStart(answer);
			// No framing check is made here; four bytes at the body start are compared with value.
			Int32 valueInAnswer = BitConverter.ToInt32(answer, body);
			return valueInAnswer == value;
		}
		public bool CheckCounterAddress(byte[] answer, byte[] expected)
		{
			var netAddressEnd = AnswerBodyStart(answer);
			// True when every expected byte matches the answer from the body start onward; an
			// empty expected array always gives true.
			return !expected.Where((t, i) => answer[netAddressEnd + i] != t).Any();
		}
		public bool CheckDisplayAddress(byte[] answer, byte[] expected)
		{
			var displAddressEnd = AnswerBodyStart(answer);
			return !expected.Where((t, i) => answer[displAddressEnd + i] != t).Any();
		}

		#endregion

		#region запрос на чтения конфигурации
		/// <summary>
		/// Ответ будет состоять из самого значения
		/// При чтении сетевого адреса счётчика и дисплея, нужно учитывать, что ответ будет в таком формате:
		/// &lt;14 байт сетевого адреса счётчика&gt;&lt;4 байта сетевого адреса дисплея&gt;
		/// </summary>
		/// <param name="param">интересующий параметр</param>
		/// <param name="useRF">использовать радиоинтерфейс</param>
		/// <param name="place">Память счётчика для чтения значения. По-умолчанию Ram.</param>
		/// <returns>Запрос для отправки в порт</returns>
		public byte[] ReadConfigQuery(ConfigParameter param, bool useRF, MemoryPlace place = MemoryPlace.Ram)
		{
			if (useRF) return ReadConfigQueryRF(param, place);

			List<byte> query = new List<byte>
								   {
									DT, //начало пакета
									0, 4, //длина пакета
									16, //DLE
									(byte)DisplayCommandType.ReadCfg, //Чтение конфигурации
                                    (byte)place,
									(byte)param //интересующий параметр
								   };

			query = DisplayProtocolCommons.AddCRC(query);
			return query.ToArray();
		}

		#endregion

		#region запрос на запись конфигурации
		public byte[] WriteConfig(ConfigParameter param, byte[] data, bool useRF)
		{
			if (useRF) return WriteConfigRF(param, data);

			List<byte> query = new List<byte>();
			query.Add(DT); //начало пакета
			query.AddRange(GetLengthOfWriteQuery(data.Length)); //длина пакета
			query.Add(16); //DLE
			query.Add((byte)DisplayCommandType.WriteCfg); //Запись конфигурации
			query.Add((byte)param); //интересующий параметр
			query.AddRange(data); //данные
			query = DisplayProtocolCommons.AddCRC(query);

			return query.ToArray();
		}

		#endregion

		#region запрос на подтверждение записи
		public byte[] SaveConfig(bool useRF)
		{
			if (useRF) return SaveConfigRF();

			// Length 2 counts only 0x10 and the command byte. The version, RSSI and restart
			// requests use the same short frame and have no RF form.
			List<byte> toSend = new List<byte> { DT, 0, 2, 16, (byte)DisplayCommandType.SaveCfg };
			toSend = DisplayProtocolCommons.AddCRC(toSend);
			byte[] query = new byte[toSend.Count];
			toSend.CopyTo(query, 0);
			return query;
		}

		#endregion

		#region запрос версии ПО устройства
		public byte[] ReadSoftwareVersionQuery()
		{
			List<byte> toSend = new List<byte> { DT, 0, 2, 16, (byte)DisplayCommandType.SoftwareVersion };
			toSend = DisplayProtocolCommons.AddCRC(toSend);
			byte[] query = new byte[toSend.Count];
			toSend.CopyTo(query, 0);
			return query;
		}

		#endregion

		#region запрос получения уровня RSSI устройства
		public byte[] ReadRSSIQuery()
		{
			List<byte> toSend = new List<byte> { DT, 0, 2, 16, (byte)DisplayCommandType.ReadRSSI };
			toSend = DisplayProtocolCommons.AddCRC(toSend);
			byte[] query = new byte[toSend.Count];
			toSend.CopyTo(query, 0);
			return query;
		}

		#endregion

		#region запрос на перезагрузку

		public byte[] Restart()
		{
			List<byte> toSend = new List<byte> { DT, 0, 2, 16, (byte)DisplayCommandType.Restart };
			toSend = DisplayProtocolCommons.AddCRC(toSend);
			byte[] query = new byte[toSend.Count];
			toSend.CopyTo(query, 0);
			return query;
		}

		#endregion

		#region Support methods

		byte[] GetLengthOfWriteQuery(int lengthOfData)
		{
			// High byte first, the order IsAnswerOk reads. The length counts 0x10, command and
			// parameter plus the data, so four data bytes give 7, sent as {0x00, 0x07}.
			ushort len = (ushort)(lengthOfData + 3);
			return new byte[]
							   {
								(byte)(len >> 8),
								(byte)len
							   };
		}
		byte[] CreateRFRequest(byte[] data)
		{
			_rfFrame++;
			// The header is 12 bytes: start byte, length placeholder, 0x10, RequestRF, four 0xFF
			// bytes, the frame counter and two zero bytes.
			List<byte> toSend = new List<byte> { DT, 0, 0, 0x10, (byte)DisplayCommandType.RequestRF, 
				0xFF, 0xFF, 0xFF, 0xFF,
				_rfFrame, 0, 0};

			// The length is the payload plus the nine header bytes after the length field, so a
			// three-byte read payload gives 12 and, with the CRC, a 16-byte frame.
			DisplayProtocolCommons.SetTwoBytes(toSend, 1, (short)(data.Length + 6 + 3));
			toSend.AddRange(data);

			DisplayProtocolCommons.AddCRC(toSend);
			return toSend.ToArray();
		}

		#endregion

		#region RF Implementation
		public byte[] ReadConfigQueryRF(ConfigParameter param, MemoryPlace place = MemoryPlace.Ram)
		{
			return CreateRFRequest(GetRFReadData(param, place));
		}

		private byte[] GetRFReadData(ConfigParameter parameter, MemoryPlace place)
		{
			// RF read payload: RF command code, memory area, then parameter.
			return new byte[]
					{
						(byte) RFFrameCommand.ReadCfg,
						(byte) place,
						(byte) parameter
					};
		}

		public byte[] WriteConfigRF(ConfigParameter param, byte[] data)
		{
			return CreateRFRequest(GetRFWriteData(param, data));

		}

		private byte[] GetRFWriteData(ConfigParameter param, byte[] data)
		{
			// RF write payload: command code and parameter, followed by the data bytes unchanged.
			return new byte[]
                    {
                        (byte) RFFrameCommand.WriteCfg,
                        (byte) param
                    }.Concat(data).ToArray();
		}

		public byte[] SaveConfigRF()
		{
			return CreateRFRequest(new byte[]
                {
                    (byte) RFFrameCommand.SaveCfg
                });
		}
		#endregion Implementation
	}

	/// <summary>
	/// Command codes that open the payload of an RF request, taking the place of DisplayCommandType
	/// in direct frames.
	/// </summary>
	public enum RFFrameCommand : byte
	{
		ReadCfg = 0x20,
		WriteCfg = 0x21,
		SaveCfg = 0x22
	}
}
