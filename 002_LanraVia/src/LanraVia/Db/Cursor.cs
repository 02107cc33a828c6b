using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace LanraVia.Db
{
    /// <summary>
    /// Abstract class for a cursor pointing for a particular selection of Points or Marks
    /// </summary>
    public abstract class Cursor
    {
        /// <summary>
        /// IEnumerable which provides the list of points as provided by the query
        /// </summary>
        public IEnumerable Source;

        /// <summary>
        /// Position is 1-based: 0 means before the first item, where Iter.Current is not valid.
        /// </summary>
        internal IEnumerator Iter;
        internal int current_position;
        internal int mCount;

        /// <summary>
        /// Save current item to database
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public abstract int Save(object item);
        /// <summary>
        /// Viewmodel the cursor works on
        /// </summary>
        public ViewModel Viewmodel { get; set; }

        /// <summary>
        /// Current position in the query results
        /// </summary>
        public int CurrentPosition { get { return current_position; } }
        /// <summary>
        /// Cursor to a certain position in the query results
        /// </summary>
        /// <param name="cursor_position"></param>
        /// <returns>whether successful</returns>
        public bool SetPosition(int cursor_position)
        {
            // Iter is null after SetFieldValue, so positioning fails until ReCreate is called.
            if (Iter == null)
                return false;
            if (cursor_position == CurrentPosition)
                return true;
            // An enumerator only moves forward, so reaching an earlier position restarts from the
            // beginning and walks again.
            if (cursor_position < CurrentPosition)
                ReCreate();
            while (CurrentPosition < cursor_position)
            {
                if (!Iter.MoveNext())
                    break;
                current_position++;
            }
            // False when the results hold fewer items than asked for; the cursor then stays on the
            // last item.
            return (current_position == cursor_position);
        }

        public void ReCreate()
        {
            Iter = Source.GetEnumerator();
            current_position = 0;
        }

        public int DeleteItem(int id)
        {
            // Iter.Current supplies the item type, so the cursor must be on an item when this is
            // called.
            int count = Viewmodel.DeleteItem(id, Iter.Current.GetType());
            // A successful delete changes the results, so the enumerator restarts and the position
            // goes back to 0.
            if (count == 1)
            {
                mCount = 0;
                ReCreate();
            }
            return count;
        }

        public int DeleteItems(List<int> ids)
        {
            int count = 0;
            if (ids != null && ids.Count > 0)
            {
                // All ids are deleted with the type of the current item.
                Type t = Iter.Current.GetType();
                foreach (int id in ids)
                {
                    count += Viewmodel.DeleteItem(id, t);
                }
                if (count > 0)
                {
                    mCount = 0;
                    ReCreate();
                }
            }
            return count;
        }

        /// <summary>
        /// Number of items in query results (always same as Count in query)
        /// </summary>
        public int Count
        {
            get
            {
                // A count of 0 is not cached, so empty results are counted again on every read;
                // counting leaves the cursor at position 0.
                if (mCount == 0)
                {
                    ReCreate();
                    while (Iter.MoveNext())
                        mCount++;
                    ReCreate();
                }
                return mCount;
            }
        }

        /// <summary>
        /// Current Item in the query results
        /// </summary>
        public object CurrentItem
        {
            get
            {
                // At position 0 there is no current item, so null is returned.
                if (current_position > 0)
                    return Iter.Current;
                else
                    return null;
            }
        }

        public bool SetFieldValue(string fieldname, object value, object item = null)
        {
            bool ok = false;
            if (item == null)
                item = CurrentItem;

            if (item != null)
            {
                PropertyInfo pi = item.GetType().GetRuntimeProperty(fieldname);
                if (pi != null)
                {
                    // Setting a value saves the item at once and then drops the enumerator, so the
                    // cursor must be recreated before it moves again.
                    pi.SetValue(item, value);
                    Save(item);
                    KillMe();
                    ok = true;
                }
            }
            return ok;
        }

        public object GetFieldValue(string fieldname, object item = null)
        {
            object res = null;
            if (item == null)
                item = CurrentItem;

            if (item != null)
            {
                PropertyInfo pi = item.GetType().GetRuntimeProperty(fieldname);
                if (pi != null)
                {
                    res = pi.GetValue(item);
                }
            }
            return res;
        }

        private void KillMe()
        {
            Iter = null;
        }
       
    }

    public class CursorPoint : Cursor
    {
        public CursorPoint(IEnumerable enumerable, ViewModel _viemodel, IMark _parent)
        {
            this.Viewmodel = _viemodel;
            this.Parent = _parent;
            this.Source = enumerable;
            ReCreate();
        }

        public IMark Parent{get;set;}

        public override int Save(object item)
        {
            return Viewmodel.SavePoint((IMarkPoint)item);

        }

        /// <summary>
        /// Move cursor to the a position of point, or 0 if point is not in resultset of query
        /// </summary>
        /// <param name="id">id of point to search</param>
        /// <returns></returns>
        public int SetPositionId(int id)
        {
            // A dropped enumerator cannot be searched, so 0 is returned.
            if (Iter == null)
                return 0;
            IMarkPoint p;
            // The current item is checked first to avoid walking the results again.
            if (CurrentItem != null)
            {//try current position
                p = (IMarkPoint)CurrentItem;
                if (p.Id == id)
                    return current_position;
            }
            // loop to try to find position
            Iter = Source.GetEnumerator();
            current_position = 0;
            while (Iter.MoveNext())
            {
                current_position++;
                p = (IMarkPoint)Iter.Current;
                if (p.Id == id)
                    return current_position;
            }
            //not found; replace enumerator to start
            current_position = 0;
            return 0;
        }

        public IMarkPoint GetItem(int id)
        {
            if (CurrentItem != null)
            { //check in cache first
                IMarkPoint p = (IMarkPoint)CurrentItem;
		           // Otherwise the point is loaded from the database, using the type of the
		           // current item, so Iter must be on an item.
		           if (p.Id == id)
		                return p;
                }
            //ask database
            return Viewmodel.GetPoint(id, Iter.Current.GetType());
        }

        /// <summary>
        /// Position and insertion work on the parent mark's points, not on this cursor's results.
        /// </summary>
        public int GetNewPosAtEnd()
        {
            return Viewmodel.GetNewPos(Parent);
        }

        public void InsertAtPos(int pos, int count)
        {
            Viewmodel.InsertAtPos(Parent, pos, count);
        }
    }

    public class CursorMark : Cursor
    {
        public CursorMark(IEnumerable enumerable, ViewModel _viemodel, Categorie _categorie)
        {
            this.Viewmodel = _viemodel;
            this.Categorie = _categorie;
            this.Source = enumerable;
            ReCreate();
        }

        public Categorie Categorie{get;set;}

        public override int Save(object item)
        {
            return Viewmodel.SaveMark((IMark)item);

        } 

        /// <summary>
        /// Move cursor to the a position of mark, or 0 if mark is not in resultset of query
        /// </summary>
        /// <param name="id">id of mark to search</param>
        /// <returns></returns>
        public int SetPositionId(int id)
        {
            if (Iter == null)
                return 0;
            // Id 0 is never searched and gives 0, the same as not found.
            if (id == 0)
                return 0;
            IMark m;
            if (CurrentItem != null)
            {//try current position
                m = (IMark)CurrentItem;
                if (m.Id == id)
                    return current_position;
            }
            Iter = Source.GetEnumerator();
            current_position = 0;
            while (Iter.MoveNext())
            {// loop to try to find position
                current_position++;
                m = (IMark)Iter.Current;
                if (m.Id == id)
                    return current_position;
            }
            //not found; replace enumerator to start
            current_position = 0;
            return 0;
        }

        public IMark GetItem(int id)
        {
            // Marks are loaded with the category's datatype, so unlike points this lookup does not
            // need a current item.
            if ((CurrentItem != null) && (((IMark)CurrentItem).Id == id))
                return (IMark)CurrentItem;
            // get Mark
            return Viewmodel.GetMark(id, Categorie.Datatype);
        }

    }
}
