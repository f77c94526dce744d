/*
 * Builds a grid of string cells from column definitions copied once at construction, with rows
 * created only through AddRow. The nested ColumnDefinitions and RowCollection views hold a
 * reference to the owning table and read its private lists on every access, so they always show
 * the current columns and rows. AddRow gives each new row one empty cell per column and then
 * updates Height. Enumeration walks the RowCollection by position through RowCollectionEnumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELRENIA.Model.DLMS
{
    /// <summary>
    /// A grid of string cells. Its columns are fixed when the table is built, and rows are only
    /// ever added.
    /// </summary>
    [Serializable]
    public class Table
    {
        #region Nested Classes

        /// <summary>
        /// A read-only view of the table's column list.
        /// </summary>
        [Serializable]
        public class ColumnDefinitions
        {
            private readonly Table _table;
            
            internal ColumnDefinitions(Table table)
            {
                _table = table;
            }

            public ValueDefinition this[int index]
            {
                get { return _table._columnDefinitions[index]; }
            }

            public int Count { get { return _table._columnDefinitions.Count; } }
        }

        [Serializable]
        public class Row
        {
            /// <summary>
            /// The row's position when it was created; AddRow passes the row count before adding,
            /// so the first row gets 0.
            /// </summary>
            private readonly int _rowIndex;
            private readonly Table _table;
            private readonly List<string> _columns;
            
            internal Row(Table table, int rowIndex)
            {
                _table = table;
                _rowIndex = rowIndex;
                // A new row gets one empty cell per column.
                _columns = new List<string>(Definition.Count);
                // Definition reads the table's ColumnDefs, so that field must already be set when
                // a row is built; AddRow can only run after the constructor has assigned it.
                for (var i = 0; i < Definition.Count; ++i)
                {
                    _columns.Add(string.Empty);
                }
            }

            public int Count { get { return _columns.Count; } }

            public ColumnDefinitions Definition { get { return _table.ColumnDefs; } }

            /// <summary>
            /// Valid indices are 0 to Count-1, and the cell list never grows, so any other index
            /// makes the List throw ArgumentOutOfRangeException.
            /// </summary>
            public string this[int index]
            {
                get { return _columns[index]; }
                set { _columns[index] = value; }
            }
        }

        /// <summary>
        /// A live view: Count and the indexer always read the table's current rows.
        /// </summary>
        [Serializable]
        public class RowCollection: IEnumerable<Row>
        {
            private readonly Table _table;

            internal RowCollection(Table table)
            {
                _table = table;
            }

            public int Count { get { return _table._rows.Count; } }

            public Row this[int index]
            {
                get { return _table._rows[index]; }
            }

            public IEnumerator<Row> GetEnumerator()
            {
                return new RowCollectionEnumerator(this);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }
        
        public class RowCollectionEnumerator : IEnumerator<Row>
        {
            private readonly RowCollection _collection;
            private int _index;

            public RowCollectionEnumerator(RowCollection collection)
            {
                _collection = collection;
                Reset();
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// With two rows, successive calls move the index to 0 and 1 (true), then 2 (false);
            /// Count is read on each call, so rows added during enumeration are also visited.
            /// </summary>
            public bool MoveNext()
            {
                ++_index;
                return _index < _collection.Count;
            }

            public void Reset()
            {
                // The index starts before the first row, so the first MoveNext moves to row 0.
                _index = -1;
            }

            /// <summary>
            /// Reading Current before the first MoveNext looks up index -1, which the underlying
            /// List rejects.
            /// </summary>
            public Row Current
            {
                get { return _collection[_index]; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return this.Current; }
            }
        }
        #endregion

        private readonly List<ValueDefinition> _columnDefinitions;
        private readonly List<Row> _rows;

        public string Name { get; set; }

        public readonly ValueDefinition TableDefinition;
        public readonly ColumnDefinitions ColumnDefs;
        public readonly RowCollection Rows;
        
        public int Width { get { return ColumnDefs.Count; } }

        /// <summary>
        /// Only AddRow sets this, and it always equals the number of rows.
        /// </summary>
        public int Height { get; private set; }

        public Row this[int index]
        {
            get
            {
                return Rows[index];
            }
        }

        public Table (ValueDefinition tableDefinition, IEnumerable<ValueDefinition> columns)
        {
            TableDefinition = tableDefinition;
            // The column definitions are copied once, so later changes to the source sequence do
            // not affect the table.
            _columnDefinitions = columns.ToList();
            // ColumnDefs must be assigned before any row exists, since Row's constructor reads the
            // column count through it.
            _rows = new List<Row>();
            Rows = new RowCollection(this);
            ColumnDefs = new ColumnDefinitions(this);
        }

        public Row AddRow()
        {
            // In an empty table the first row is given index 0, and Height becomes 1.
            var result = new Row(this, _rows.Count);
            _rows.Add(result);
            Height = _rows.Count;
            return result;
        }
    }
}
