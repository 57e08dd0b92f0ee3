/*
 * One barcode scanned into a return, stored as a child row that points to its parent through
 * ReturnedItemID. The setters store only changed values, then mark the row dirty and raise
 * PropertyChanged. Rows match on their own AutoIncrement key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// One scanned barcode inside a return, stored as a child row.
    /// </summary>
    public class ReturnedItemItem : Database.TableRow<ReturnedItemItem>
    {
        private int m_intReturnedItemItemID;
        private int m_intReturnedItemID;
        private string m_strBarcode = string.Empty;

        /// <summary>
        /// Needed by the new() constraint of Table&lt;T&gt; and by sqlite-net when it builds rows
        /// from query results.
        /// </summary>
        public ReturnedItemItem()
        {

        }

        /// <summary>
        /// Writes the field directly rather than through the setter, so a row built from a scan
        /// stays new but not dirty and raises no PropertyChanged.
        /// </summary>
        public ReturnedItemItem(string strBarcode)
        {
            m_strBarcode = strBarcode;
        }

        #region Properties
        [AutoIncrement, PrimaryKey]
        public int ReturnedItemItemID
        {
            get
            {
                return m_intReturnedItemItemID;
            }
            set
            {
                if (!m_intReturnedItemItemID.Equals(value))
                {
                    m_intReturnedItemItemID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// Holds the parent return's ReturnedItemID; the OneToMany list on ReturnedItem is resolved
        /// through this column. It is 0 until it is set.
        /// </summary>
        [NotNull, ForeignKey(typeof(ReturnedItem))]
        public int ReturnedItemID
        {
            get
            {
                return m_intReturnedItemID;
            }
            set
            {
                if (!m_intReturnedItemID.Equals(value))
                {
                    m_intReturnedItemID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string Barcode
        {
            get
            {
                return m_strBarcode;
            }
            set
            {
                // string.Equals is ordinal, so barcodes that differ only in case count as a
                // change.
                if (!string.Equals(m_strBarcode, value))
                {
                    m_strBarcode = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(ReturnedItemItem source)
        {
        }

        public override int GetID()
        {
            return m_intReturnedItemItemID;
        }

        /// <summary>
        /// Rows not yet inserted all have ID 0, so any two of them match.
        /// </summary>
        public override bool Match(ReturnedItemItem other)
        {
            return (m_intReturnedItemItemID == other.m_intReturnedItemItemID);
        }
        #endregion
    }
}
