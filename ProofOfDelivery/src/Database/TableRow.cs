using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SQLite;

namespace com.valtatia.ProofOfDelivery.Database
{
    /// <summary>
    /// Base of every stored row. A row starts out new; its setters mark it dirty; Save writes it and
    /// then accepts the changes. The flags are neither columns nor JSON.
    /// </summary>
    public abstract class TableRow<T> : INotifyPropertyChanged
        where T : TableRow<T>
    {
        private bool m_blnIsNew = true;
        private bool m_blnIsDirty;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        [Ignore, JsonIgnore]
        public bool IsNew
        {
            get
            {
                return m_blnIsNew;
            }
        }

        [Ignore, JsonIgnore]
        public bool IsDirty
        {
            get
            {
                return m_blnIsDirty;
            }
        }
        #endregion

        #region Methods
        public void MarkDirty()
        {
            m_blnIsDirty = true;
        }

        /// <summary>
        /// Called once the row is stored: it is then neither new nor dirty.
        /// </summary>
        public void AcceptChanges()
        {
            m_blnIsNew = false;
            m_blnIsDirty = false;
        }

        protected void OnFieldChange([CallerMemberName] string strPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
        #endregion

        #region Overrides
        public abstract void CopyFrom(T source);

        public abstract int GetID();

        public abstract bool Match(T other);
        #endregion
    }
}
