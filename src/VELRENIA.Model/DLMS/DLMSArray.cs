/*
 * Reads and writes a homogeneous array: a length in DLMSLength form, then each element with its
 * own type tag. Elements sit behind the virtual Items and ClearItems members, so the observable
 * subclass swaps in an ObservableCollection while the base Serialize and Deserialize work on it
 * unchanged. Primitive tags are read straight from the stream, while composite tags hand the bytes
 * to a new T's own Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

using GuruxDLMS2;


namespace VELRENIA.Model.DLMS
{
    public class DLMSArray<T> : ISerializable
        where T : new()
    {
        private readonly DLMSLength _length = new DLMSLength();

        private readonly List<T> _items = new List<T>();

        /// <summary>
        /// Virtual so a subclass can supply its own collection; the base serialize and deserialize
        /// paths reach the elements only through this property.
        /// </summary>
        public virtual System.Collections.Generic.IList<T> Items { get { return _items; } }


        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.Array; } }

        /// <summary>
        /// The array tag is not written here, though Deserialize checks for it; the count comes
        /// from Items at call time, e.g. 3 items give the single byte 0x03 and 200 items give 0x82
        /// 0x00 0xC8.
        /// </summary>
        public Byte[] Serialize()
        {
            var buffer = new MemoryStream();
            _length.Value = Items.Count;
            buffer.Append(_length.Serialize(), ByteOrder.LoHi);
            foreach (T item in Items)
            {
                buffer.Append(item.SerializeWithType(), ByteOrder.LoHi);
            }
            return buffer.ToArray();
        }



        /// <summary>
        /// очищает массив устройства
        /// </summary>
        protected virtual void ClearItems()
        {
            _items.Clear();
        }

        public long Deserialize(Byte[] buffer, long offset)
        {
            // An empty buffer returns 0 and keeps the current items; otherwise the items are
            // cleared before the tag is checked, so a read that throws leaves only the elements
            // decoded before the failure.
            if (buffer.Length == 0) return 0;
            ClearItems();
            var mem = new MemoryStream(buffer);
            mem.Seek(offset, SeekOrigin.Current);
            if (mem.ReadByte() != (int)DataType)
            {
                throw new FormatException("Данные не являются массивом");
            }
            mem.Seek(_length.Deserialize(buffer, mem.Position), SeekOrigin.Current);
            var itemsCount = _length.Value;
            // Each element carries its own tag, and a primitive is boxed then unboxed into T,
            // which throws InvalidCastException unless T is exactly that type, e.g. a UInt16 tag
            // needs T to be ushort.
            while (itemsCount-- > 0)
            {
                var type = (DLMS_DATA_TYPE)mem.ReadByte();
                switch (type)
                {
                    case DLMS_DATA_TYPE.Boolean:
                        bool boolval = false;
                        mem.Read(ref boolval);
                        object boolo = boolval;
                        Items.Add((T)boolo);
                        break;
                    case DLMS_DATA_TYPE.Int16:
                        short shortval = 0;
                        // Multi-byte primitives are read high byte first.
                        mem.Read(ref shortval, ByteOrder.HiLo);
                        object shorto = shortval;
                        Items.Add((T)shorto);
                        break;
                    case DLMS_DATA_TYPE.UInt16:
                        ushort ushortval = 0;
                        mem.Read(ref ushortval, ByteOrder.HiLo);
                        object ushorto = ushortval;
                        Items.Add((T)ushorto);
                        break;
                    case DLMS_DATA_TYPE.Int32:
                        int intval = 0;
                        mem.Read(ref intval, ByteOrder.HiLo);
                        object into = intval;
                        Items.Add((T)into);
                        break;
                    case DLMS_DATA_TYPE.UInt32:
                        uint uintval = 0;
                        mem.Read(ref uintval, ByteOrder.HiLo);
                        object uinto = uintval;
                        Items.Add((T)uinto);
                        break;
                    case DLMS_DATA_TYPE.Int8:
                        sbyte sbyteval = 0;
                        mem.Read(ref sbyteval, ByteOrder.HiLo);
                        object sbyteo = sbyteval;
                        Items.Add((T)sbyteo);
                        break;
                    case DLMS_DATA_TYPE.UInt8:
                        byte byteval = 0;
                        mem.Read(ref byteval, ByteOrder.HiLo);
                        object byteo = byteval;
                        Items.Add((T)byteo);
                        break;
                    case DLMS_DATA_TYPE.Structure:
                    case DLMS_DATA_TYPE.OctetString:
                    case DLMS_DATA_TYPE.BitString:
                    case DLMS_DATA_TYPE.String:
                    case DLMS_DATA_TYPE.DateTime:
                    case DLMS_DATA_TYPE.Date:
                    case DLMS_DATA_TYPE.Time:
                        // Steps back over the tag just read, because the element's Deserialize
                        // checks its own tag; the size it returns includes that tag and moves the
                        // stream past the whole element.
                        mem.Seek(-1, SeekOrigin.Current);
                        var item = new T();
                        var itemSize = item.Deserialize(buffer, mem.Position);
                        mem.Seek(itemSize, SeekOrigin.Current);
                        Items.Add(item);
                        break;
                    default:
                        throw new InvalidCastException(String.Format("Чтение массива элементов типа {0} - не поддерживается", type));
                }
            }
            // Example: tag, length 0x02, then two UInt16 elements of a tag plus two bytes each
            // give 1 + 1 + 3 + 3 = 8 bytes consumed.
            return mem.Position - offset;
        }
    }

    public class ObservableDLMSArray<T> : DLMSArray<T>
        where T : new()
    {
        /// <summary>
        /// Replaces the base list for everything reached through Items, so the base list stays
        /// empty for this type.
        /// </summary>
        private ObservableCollection<T> _items = new ObservableCollection<T>();

        /// <summary>
        /// очищает массив устройства
        /// </summary>
        override protected void ClearItems()
        {
            // The same collection is cleared in place, so anyone bound to Items is notified and
            // sees the new elements.
            _items.Clear();
        }

        public override IList<T> Items
        {
            get
            {
                return _items;
            }
        }
    }
}
