/*
 * Stores one scanned barcode as a child row of a CompletedDelivery. It is linked through the
 * CompletedDevlieryID foreign key and a ManyToOne back-reference. As in the parent, the setters
 * call MarkDirty and OnFieldChange only when a value actually changes.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using Newtonsoft.Json;

namespace com.valtatia.ProofOfDelivery.Models
{
    public class CompletedDeliveryItem : Database.TableRow<CompletedDeliveryItem>
    {
        private int m_intCompletedDeliveryItemID;
        private int m_intCompletedDevlieryID;
        private string m_strBarcode = string.Empty;

        public CompletedDeliveryItem()
        {
            
        }

        /// <summary>
        /// Sets only the barcode; the key and the parent link stay 0.
        /// </summary>
        public CompletedDeliveryItem(string strBarcode)
        {
            m_strBarcode = strBarcode;
        }

        #region Properties
        [AutoIncrement, PrimaryKey]
        public int CompletedDeliveryItemID
        {
            get
            {
                return m_intCompletedDeliveryItemID;
            }
            set
            {
                if (!m_intCompletedDeliveryItemID.Equals(value))
                {
                    m_intCompletedDeliveryItemID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// The foreign key to CompletedDelivery, which the extension uses to load and save this
        /// item as part of its parent's DeliveredItems.
        /// </summary>
        [NotNull, ForeignKey(typeof(CompletedDelivery))]
        public int CompletedDevlieryID
        {
            get
            {
                return m_intCompletedDevlieryID;
            }
            set
            {
                if (!m_intCompletedDevlieryID.Equals(value))
                {
                    m_intCompletedDevlieryID = value;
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
                if (!string.Equals(m_strBarcode, value))
                {
                    m_strBarcode = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// JsonIgnore keeps the back-reference out of JSON, so serializing an item does not loop
        /// back into its parent.
        /// </summary>
        [ManyToOne, JsonIgnore]
        public CompletedDelivery CompletedDelivery { get; set; }
        #endregion

        #region Overrides
        public override void CopyFrom(CompletedDeliveryItem source)
        {
        }

        public override int GetID()
        {
            return m_intCompletedDeliveryItemID;
        }

        public override bool Match(CompletedDeliveryItem other)
        {
            // Matches by key only, so unsaved items, which all hold 0, match each other.
            return (m_intCompletedDeliveryItemID == other.m_intCompletedDeliveryItemID);
        }
        #endregion
    }
}
