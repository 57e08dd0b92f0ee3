using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace com.valtatia.ProofOfDelivery.Database
{
    /// <summary>
    /// The rows of one table, as the lists on screen show them. Every change runs on the main
    /// thread, also when the sync thread asks for it, and is written through PodDatabase.Save.
    /// </summary>
    public class Table<T> : ObservableCollection<T>
        where T : TableRow<T>, new()
    {
        #region Properties
        /// <summary>
        /// Rows taken out of the list that the next Save deletes.
        /// </summary>
        public List<T> RemovedItems { get; } = new List<T>();
        #endregion

        #region Public Methods
        /// <summary>
        /// Replaces the rows with ones read from the database, which are neither new nor dirty.
        /// </summary>
        public void SetRecords(IEnumerable<T> records)
        {
            OnMainThread(() =>
            {
                Clear();
                RemovedItems.Clear();
                foreach (T trRecord in records)
                {
                    trRecord.AcceptChanges();
                    base.Add(trRecord);
                }
            });
        }

        public new void Add(T trRecord)
        {
            OnMainThread(() =>
            {
                base.Add(trRecord);
                PodDatabase.Save(this);
            });
        }

        public void Save()
        {
            OnMainThread(() => PodDatabase.Save(this));
        }

        public void RemoveAll(IEnumerable<int> ids)
        {
            OnMainThread(() =>
            {
                Remove(trRecord => ids.Contains(trRecord.GetID()));
                PodDatabase.Save(this);
            });
        }

        public void RemoveAll(IEnumerable<T> records)
        {
            OnMainThread(() =>
            {
                Remove(trRecord => records.Any(trOther => trRecord.Match(trOther)));
                PodDatabase.Save(this);
            });
        }

        /// <summary>
        /// Makes the rows those of records: missing rows are removed, matching ones take the new
        /// values and the others are added.
        /// </summary>
        public void SyncAll(IEnumerable<T> records)
        {
            OnMainThread(() =>
            {
                Remove(trRecord => !records.Any(trOther => trRecord.Match(trOther)));
                Update(records);
                PodDatabase.Save(this);
            });
        }

        /// <summary>
        /// Matching rows take the new values; the others are added.
        /// </summary>
        public void SyncUpdated(IEnumerable<T> records)
        {
            OnMainThread(() =>
            {
                Update(records);
                PodDatabase.Save(this);
            });
        }

        public void SyncRemoved(IEnumerable<int> ids)
        {
            RemoveAll(ids);
        }
        #endregion

        #region Private Methods
        private void Remove(Func<T, bool> fnRemove)
        {
            foreach (T trRecord in this.Where(fnRemove).ToList())
            {
                base.Remove(trRecord);
                RemovedItems.Add(trRecord);
            }
        }

        private void Update(IEnumerable<T> records)
        {
            foreach (T trRecord in records)
            {
                T trExisting = this.FirstOrDefault(trOther => trOther.Match(trRecord));

                if (trExisting != null)
                    trExisting.CopyFrom(trRecord);
                else
                    base.Add(trRecord);
            }
        }

        /// <summary>
        /// Runs the change on the main thread and waits for it, so a caller on the sync thread sees
        /// it done, or its exception.
        /// </summary>
        private static void OnMainThread(Action aChange)
        {
            if (Device.IsInvokeRequired)
                Device.InvokeOnMainThreadAsync(aChange).GetAwaiter().GetResult();
            else
                aChange();
        }
        #endregion
    }
}
