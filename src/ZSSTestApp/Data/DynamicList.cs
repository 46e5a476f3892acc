/*
 * Presents a list of SQLite row ids as a read-only list of row models, loading each row only when
 * it is asked for. Indexed reads go through a least-recently-used cache keyed by row id, so
 * repeated reads of nearby items avoid reloading; enumeration uses its own enumerator, which does
 * not touch that cache and loads the row again on every access to Current. Every mutating or
 * searching member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syrovex;
using Syrovex.Data;

namespace ZSSTestApp.Data
{
    class DynamicList : IList<object>
    {
        private readonly IList<long> rowids;
        private readonly SQLiteInterface db;
        private readonly string table;

        /// <summary>
        /// Shared by all indexed reads of this list; the enumerator never reads or fills it.
        /// </summary>
        LeastRecentlyUsedCache<long, UIModel> lru = new LeastRecentlyUsedCache<long, UIModel>(50);

        public DynamicList(SQLiteInterface _db, string _table, IList<long> _rowids)
        {
            rowids = _rowids;
            table = _table;
            db = _db;
        }

        public object this[int index]
        {
            get
            {
                UIModel m = null;
                long rowid = rowids[index];
                // On a cache miss the row is loaded by table and row id and stored under that row
                // id, so a second read of the same index returns the cached model.
                if (!lru.TryGetValue(rowid, out m))
                {
                    m = db.LoadSingleRow(table, rowid);
                    lru.Set(rowid, m);
                }
                return m;
            }
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reports zero when no row id list was given.
        /// </summary>
        public int Count => rowids != null ? rowids.Count : 0;

        public bool IsReadOnly => true;

        public void Add(object item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public bool Remove(object item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// IndexOf and Contains throw as well, so the list cannot be searched by item.
        /// </summary>
        public int IndexOf(object item)
        {
            throw new NotSupportedException();
        }

        public bool Contains(object item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<object> GetEnumerator()
        {
            return new myEnumerator(db, table, rowids);
        }

        /// <summary>
        /// Walks the row id list by position and loads each row directly from the database, with no
        /// caching between accesses.
        /// </summary>
        class myEnumerator : IEnumerator<object>
        {
            int curIndex;

            private readonly IList<long> rowids;
            private readonly SQLiteInterface db;
            private readonly string table;

            public myEnumerator(SQLiteInterface _db, string _table, IList<long> _rowids)
            {
                rowids = _rowids;
                table = _table;
                db = _db;
                curIndex = -1;
            }

            public bool MoveNext()
            {
                // The index starts at -1 and is incremented before the check, so with three row
                // ids the calls move to 0, 1 and 2, and the fourth call reaches 3 and returns
                // false.
                if (++curIndex >= rowids.Count)
                    return false;
                else
                    return true;
            }

            public void Reset() { curIndex = -1; }

            void IDisposable.Dispose() { }

            public object Current
            {
                get
                {
                    return db.LoadSingleRow(table, rowids[curIndex]);
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }
        }
    }
}
