/*
 * A return record with its counts, scanned barcode items, photos and signature. Every setter
 * follows one pattern: compare, store, MarkDirty, then raise PropertyChanged. Strings are compared
 * with string.Equals, the signature byte by byte, and the two collections by reference. The item
 * and photo lists are child tables linked by SQLiteNetExtensions with every cascade operation.
 * Rows are matched and identified by ReturnedItemID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// Goods taken back from a customer, stored locally and sent to the server as JSON.
    /// </summary>
    public class ReturnedItem : Database.TableRow<ReturnedItem>
    {
        /// <summary>
        /// Stays 0 until the row is inserted and SQLite assigns the AutoIncrement key.
        /// </summary>
        private int m_intReturnedItemID;
        private int m_intEmployeeID;
        private int m_intVehicleID;
        private int m_intWarehouseID;
        /// <summary>
        /// The string fields start empty rather than null, in line with their NotNull columns.
        /// </summary>
        private string m_strInvoiceNumber = string.Empty;
        private string m_strCompanyName = string.Empty;
        private string m_strNotes = string.Empty;
        private int m_intReturnedCartonCount;
        private int m_intReturnedHookCount;
        private int m_intReturnedTrayCount;
        private int m_intReturnedOtherCount;
        /// <summary>
        /// The child lists start null; they are assigned as a whole, not created here.
        /// </summary>
        private ObservableCollection<ReturnedItemItem> m_lstReturnedItems;
        private ObservableCollection<ReturnedItemPhoto> m_lstReturnedItemPhotos;
        /// <summary>
        /// Starts as an empty array, so a row without a signature still has a non-null value for
        /// its NotNull column.
        /// </summary>
        private byte[] m_abytSignature = new byte[] {};
        private DateTime m_dtTimestampUTC;


        #region Properties
        [PrimaryKey]
        [AutoIncrement]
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
        public int EmployeeID
        {
            get
            {
                return m_intEmployeeID;
            }
            set
            {
                if (!m_intEmployeeID.Equals(value))
                {
                    m_intEmployeeID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int VehicleID
        {
            get
            {
                return m_intVehicleID;
            }
            set
            {
                if (!m_intVehicleID.Equals(value))
                {
                    m_intVehicleID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int WarehouseID
        {
            get
            {
                return m_intWarehouseID;
            }
            set
            {
                if (!m_intWarehouseID.Equals(value))
                {
                    m_intWarehouseID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string InvoiceNumber
        {
            get
            {
                return m_strInvoiceNumber;
            }
            set
            {
                // string.Equals is ordinal and treats null as different from empty, so assigning
                // null to an empty field counts as a change and marks the row dirty.
                if (!string.Equals(m_strInvoiceNumber, value))
                {
                    m_strInvoiceNumber = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string CompanyName
        {
            get
            {
                return m_strCompanyName;
            }
            set
            {
                if (!string.Equals(m_strCompanyName, value))
                {
                    m_strCompanyName = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string Notes
        {
            get
            {
                return m_strNotes;
            }
            set
            {
                if (!string.Equals(m_strNotes, value))
                {
                    m_strNotes = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int ReturnedCartonCount
        {
            get
            {
                return m_intReturnedCartonCount;
            }
            set
            {
                // No range check here: any int, negative included, is stored.
                if (!m_intReturnedCartonCount.Equals(value))
                {
                    m_intReturnedCartonCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int ReturnedHookCount
        {
            get
            {
                return m_intReturnedHookCount;
            }
            set
            {
                if (!m_intReturnedHookCount.Equals(value))
                {
                    m_intReturnedHookCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int ReturnedTrayCount
        {
            get
            {
                return m_intReturnedTrayCount;
            }
            set
            {
                if (!m_intReturnedTrayCount.Equals(value))
                {
                    m_intReturnedTrayCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int ReturnedOtherCount
        {
            get
            {
                return m_intReturnedOtherCount;
            }
            set
            {
                if (!m_intReturnedOtherCount.Equals(value))
                {
                    m_intReturnedOtherCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// In JSON the items go out as a flat array of their barcodes.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All), JsonConverter(typeof(ReturnedItemsConverter))]
        public ObservableCollection<ReturnedItemItem> ReturnedItems
        {
            get
            {
                return m_lstReturnedItems;
            }
            set
            {
                // Compared by reference: assigning another list with the same items still marks
                // the row dirty, while adding to the current list does not.
                if (m_lstReturnedItems != value)
                {
                    m_lstReturnedItems = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// Photos are saved with the return but sent on their own.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All), JsonIgnore]
        public ObservableCollection<ReturnedItemPhoto> ReturnedItemPhotos
        {
            get
            {
                return m_lstReturnedItemPhotos;
            }
            set
            {
                if (m_lstReturnedItemPhotos != value)
                {
                    m_lstReturnedItemPhotos = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public byte[] Signature
        {
            get
            {
                return m_abytSignature;
            }
            set
            {
                // Compared element by element, so assigning a new array with the same bytes, e.g.
                // {1,2} over {1,2}, leaves the row's dirty flag as it was; null equals only null.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytSignature, value))
                {
                    m_abytSignature = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public DateTime TimestampUTC
        {
            get
            {
                return m_dtTimestampUTC;
            }
            set
            {
                // DateTime.Equals compares ticks only, so the same clock value with a different
                // Kind counts as unchanged.
                if (!m_dtTimestampUTC.Equals(value))
                {
                    m_dtTimestampUTC = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(ReturnedItem source)
        {
        }

        public override int GetID()
        {
            return m_intReturnedItemID;
        }

        /// <summary>
        /// Rows not yet inserted all have ID 0, so any two of them match.
        /// </summary>
        public override bool Match(ReturnedItem other)
        {
            return (m_intReturnedItemID == other.m_intReturnedItemID);
        }
        #endregion
    }
}
