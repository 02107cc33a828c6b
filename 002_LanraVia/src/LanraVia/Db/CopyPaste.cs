/*
 * Holds a process-wide clipboard of marks for copy, cut and paste between categories and
 * viewmodels. InitCopy starts a fresh clip and records the source; AddToClip then wraps each mark
 * with that source viewmodel. Paste checks the clip against the destination, then moves or clones
 * each mark into it and returns the new ids, or null with a message. Every member is static, so
 * one clip is shared across all callers.
 */
using System.Collections.Generic;
using LanraVia.Localization;


namespace LanraVia.Db
{
    public class CopyPaste
    {
        /// <summary>
        /// Null until InitCopy runs, and replaced by a new list on each InitCopy.
        /// </summary>
        private static List<IMarkEx> _clipboardMarks;
        private static ViewModel _sourceViewmodel;
        private static Categorie _sourceCat;
        /// <summary>
        /// Decides both the move shortcut and whether source marks are deleted in Paste.
        /// </summary>
        private static bool _cut = false;
        public static List<IMarkEx> MarksInClip
        {
            get { return _clipboardMarks; }
        }

        public static int Count
        {
            get
            {
                // Null-safe, so Paste can report an empty clip even before any InitCopy.
                return _clipboardMarks == null ? 0 : _clipboardMarks.Count;
            }
        }

        public static EnumsConsts.eDatatypes Datatype
        {
            get
            {
                return _sourceCat.Datatype;
            }
        }

        /// <summary>
        /// Must precede AddToClip, which appends to the list created here and wraps marks with the
        /// viewmodel stored here.
        /// </summary>
        public static void InitCopy(ViewModel source_viewmodel, Categorie source_cat, bool cut)
        {
            _clipboardMarks = new List<IMarkEx>();
            _sourceViewmodel = source_viewmodel;
            _sourceCat = source_cat;
            _cut = cut;
        }

        public static void AddToClip(IMark mark)
        {
            _clipboardMarks.Add(DbHelper.NewMarkEx(mark, _sourceViewmodel));
        }

        public static List<int> Paste(ViewModel dest_viewmodel, Categorie dest_cat, out string message)
        {
            if (Count == 0)
            {
                message = AppResources.CopyPasteNothing;
                return null;
            }
            // Cutting back into the same category of the same viewmodel would change nothing, so
            // it is refused.
            if (dest_viewmodel.Equals(_sourceViewmodel) && _sourceCat.Id == dest_cat.Id && _cut)
            {
                message = AppResources.CopyPasteSameTable;
                return null;
            }
            if (_sourceCat.Datatype != dest_cat.Datatype)
            {
                message = string.Format(AppResources.CopyPasteOnlyTable, _sourceCat.Datatype.ToString());
                return null;
            }
            List<int> new_ids;
            try
            {
                new_ids = new List<int>();
                
                foreach (IMarkEx mex in _clipboardMarks)
                {
                    // Same viewmodel but another category: the mark moves by rewriting its
                    // category id and saving, so no clone or delete is needed.
                    if (dest_viewmodel.Equals(_sourceViewmodel) && _sourceCat.Id != dest_cat.Id && _cut)
                    {// shortcut for cut, not changing DB
                        mex.Mark.IdCat = dest_cat.Id;
                        int new_id = dest_viewmodel.SaveMark(mex.Mark);
                        new_ids.Add(new_id);
                    }
                    else
                    {
              
                        IMarkEx clone = mex.Clone;
                        clone.Viewmodel = dest_viewmodel;
                        clone.Mark.IdCat = dest_cat.Id;
                        clone.Save(true);
                        new_ids.Add(clone.Mark.Id);
                        if (_cut)
                        {// delete from source
                            _sourceViewmodel.DeleteItem(mex.Mark);
                        }
                    }
                }
                // Built before Clear, which would make Count 0; cutting 3 marks reports 3.
                message = string.Format(AppResources.CopyPastePasted, DbHelper.CountRecords(EnumsConsts.eDatatypes.Record, Count));
                if (_cut)
                {
                    // Empties the clip after a cut, which stops a second paste of marks already
                    // moved.
                    Clear();
                }
            }
            catch (System.Exception ex)
            {
                // Marks handled before the exception stay pasted, though null is returned.
                message = ex.Message;
                return null;
            }
           
            return new_ids;
        }

        public static void Clear()
        {
            _clipboardMarks.Clear();
        }
    }
}
