/*
 * Defines the stored record of a finished delivery and the JSON converter used for its item list.
 * A CompletedDelivery is built from a PendingDelivery, which supplies the pending, warehouse and
 * vehicle IDs, and is then filled in through its properties. Each setter stores a differing value
 * and calls MarkDirty then OnFieldChange, while an equal value changes nothing. DeliveredItems and
 * CompletedDeliveryPhotos are one-to-many child tables saved with cascade. In JSON output the
 * photos are left out, and DeliveredItemsConverter turns the item list into a plain array of
 * barcode strings.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// A row keyed by an auto-increment CompletedDeliveryID; GetID and Match both use only that
    /// key.
    /// </summary>
    public class CompletedDelivery : Database.TableRow<CompletedDelivery>
    {
        /// <summary>
        /// The constructor writes these backing fields directly, which skips MarkDirty and
        /// OnFieldChange; later changes go through the property setters.
        /// </summary>
        private int m_intCompletedDeliveryID;
        private int m_intPendingDeliveryID;
        private int m_intWarehouseID;
        private int m_intEmployeeID;
        private int m_intVehicleID;
        private DateTime m_dtTimestampUTC;
        private decimal m_decLatitude;
        private decimal m_decLongitude;
        /// <summary>
        /// Delivered items as child rows. This stays null until a caller assigns a collection,
        /// since neither constructor creates one.
        /// </summary>
        private ObservableCollection<CompletedDeliveryItem> m_lstDeliveredItems;
        private int m_intDeliveredCartonCount;
        private int m_intDeliveredHookCount;
        private int m_intDeliveredTrayCount;
        private int m_intDeliveredOtherCount;
        private int m_intHooksGiven;
        private int m_intHooksReturned;
        /// <summary>
        /// The strings start empty rather than null, so a record that never sets payment or
        /// acceptor still holds a value for their NotNull columns.
        /// </summary>
        private string m_strPaymentType = string.Empty;
        private decimal m_decPaymentAmount;
        private string m_strAcceptPerson = string.Empty;
        /// <summary>
        /// Starts as an empty array, so Signature is not null unless a caller assigns null.
        /// </summary>
        private byte[] m_abytSignature = new byte[] {};
        private ObservableCollection<CompletedDeliveryPhoto> m_lstCompletedDeliveryPhotos;

        /// <summary>
        /// sqlite-net needs a parameterless constructor to build the rows it reads. IDs stay 0, the
        /// timestamp keeps DateTime's default, and both child collections are null.
        /// </summary>
        public CompletedDelivery()
        {
            
        }

        /// <summary>
        /// Copies only the pending, warehouse and vehicle IDs from pdPending. EmployeeID, position,
        /// counts and payment keep their defaults, and DeliveredItems stays null. It reads
        /// pdPending's members directly, so a null argument throws NullReferenceException.
        /// </summary>
        public CompletedDelivery(PendingDelivery pdPending)
        {
            m_intPendingDeliveryID = pdPending.PendingDeliveryID;
            m_intWarehouseID = pdPending.WarehouseID;
            m_intVehicleID = pdPending.VehicleID;
            // The completion time is stamped in UTC at construction, not when the record is saved.
            m_dtTimestampUTC = DateTime.UtcNow;

            // Only the photo list is created here; DeliveredItems has to be assigned separately.
            m_lstCompletedDeliveryPhotos = new ObservableCollection<CompletedDeliveryPhoto>();
        }

        #region Properties
        /// <summary>
        /// Zero until sqlite-net assigns a key on insert, so every unsaved record reports 0.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int CompletedDeliveryID
        {
            get
            {
                return m_intCompletedDeliveryID;
            }
            set
            {
                // Each setter in this class calls MarkDirty and OnFieldChange only when the value
                // differs; assigning the current value does nothing.
                if (!m_intCompletedDeliveryID.Equals(value))
                {
                    m_intCompletedDeliveryID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int PendingDeliveryID
        {
            get
            {
                return m_intPendingDeliveryID;
            }
            set
            {
                if (!m_intPendingDeliveryID.Equals(value))
                {
                    m_intPendingDeliveryID = value;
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

        /// <summary>
        /// DateTime.Equals compares ticks only. A value with the same ticks but a different Kind is
        /// treated as unchanged, and the stored Kind stays.
        /// </summary>
        [NotNull]
        public DateTime TimestampUTC
        {
            get
            {
                return m_dtTimestampUTC;
            }
            set
            {
                if (!m_dtTimestampUTC.Equals(value))
                {
                    m_dtTimestampUTC = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public decimal Latitude
        {
            get
            {
                return m_decLatitude;
            }
            set
            {
                // decimal.Equals compares numeric value, not scale. With 51.5m stored, setting
                // 51.50m counts as equal and 51.5m is kept.
                if (!m_decLatitude.Equals(value))
                {
                    m_decLatitude = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public decimal Longitude
        {
            get
            {
                return m_decLongitude;
            }
            set
            {
                if (!m_decLongitude.Equals(value))
                {
                    m_decLongitude = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// With the cascade, the child items are inserted, updated and deleted together with this
        /// row by the extension's WithChildren calls. JSON output goes through
        /// DeliveredItemsConverter instead of serializing whole items.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All), JsonConverter(typeof(DeliveredItemsConverter))]
        [NotNull]
        public ObservableCollection<CompletedDeliveryItem> DeliveredItems
        {
            get
            {
                return m_lstDeliveredItems;
            }
            set
            {
                // Compared by reference. Assigning a different collection with the same items
                // still marks a change, while adding to or removing from the current collection
                // never reaches this setter.
                if (m_lstDeliveredItems != value)
                {
                    m_lstDeliveredItems = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int DeliveredCartonCount
        {
            get
            {
                return m_intDeliveredCartonCount;
            }
            set
            {
                if (!m_intDeliveredCartonCount.Equals(value))
                {
                    m_intDeliveredCartonCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int DeliveredHookCount
        {
            get
            {
                return m_intDeliveredHookCount;
            }
            set
            {
                if (!m_intDeliveredHookCount.Equals(value))
                {
                    m_intDeliveredHookCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int DeliveredTrayCount
        {
            get
            {
                return m_intDeliveredTrayCount;
            }
            set
            {
                if (!m_intDeliveredTrayCount.Equals(value))
                {
                    m_intDeliveredTrayCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int DeliveredOtherCount
        {
            get
            {
                return m_intDeliveredOtherCount;
            }
            set
            {
                if (!m_intDeliveredOtherCount.Equals(value))
                {
                    m_intDeliveredOtherCount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int HooksGiven
        {
            get
            {
                return m_intHooksGiven;
            }
            set
            {
                if (!m_intHooksGiven.Equals(value))
                {
                    m_intHooksGiven = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int HooksReturned
        {
            get
            {
                return m_intHooksReturned;
            }
            set
            {
                if (!m_intHooksReturned.Equals(value))
                {
                    m_intHooksReturned = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string PaymentType
        {
            get
            {
                return m_strPaymentType;
            }
            set
            {
                // string.Equals is ordinal and case-sensitive, so "cash" replacing "Cash" counts
                // as a change; null and empty also differ.
                if (!string.Equals(m_strPaymentType, value))
                {
                    m_strPaymentType = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public decimal PaymentAmount
        {
            get
            {
                return m_decPaymentAmount;
            }
            set
            {
                if (!m_decPaymentAmount.Equals(value))
                {
                    m_decPaymentAmount = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string AcceptPerson
        {
            get
            {
                return m_strAcceptPerson;
            }
            set
            {
                if (!string.Equals(m_strAcceptPerson, value))
                {
                    m_strAcceptPerson = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// Unlike the other scalar fields this one has no NotNull, so its column accepts a null
        /// signature.
        /// </summary>
        public byte[] Signature
        {
            get
            {
                return m_abytSignature;
            }
            set
            {
                // Compares contents, not references. A new array holding the same bytes as the
                // stored one is treated as unchanged, and the old array is kept.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytSignature, value))
                {
                    m_abytSignature = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// JsonIgnore leaves the photos out of serialized output, while the cascade still saves
        /// them with the row.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All), NotNull, JsonIgnore]
        public ObservableCollection<CompletedDeliveryPhoto> CompletedDeliveryPhotos
        {
            get
            {
                return m_lstCompletedDeliveryPhotos;
            }
            set
            {
                if (m_lstCompletedDeliveryPhotos != value)
                {
                    m_lstCompletedDeliveryPhotos = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(CompletedDelivery source)
        {
        }

        public override int GetID()
        {
            return m_intCompletedDeliveryID;
        }

        /// <summary>
        /// Equality is by key only. Two records not yet inserted both hold 0 and so match each
        /// other; a null other throws.
        /// </summary>
        public override bool Match(CompletedDelivery other)
        {
            return (m_intCompletedDeliveryID == other.m_intCompletedDeliveryID);
        }
        #endregion
    }

    /// <summary>
    /// A write-only converter that serializes a delivered-item list as its barcodes alone.
    /// </summary>
    public class DeliveredItemsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Claims only the exact ObservableCollection<CompletedDeliveryItem> type; subclasses
            // and other list types are not matched.
            return (objectType == typeof(ObservableCollection<CompletedDeliveryItem>));
        }

        /// <summary>
        /// False tells Json.NET not to use this converter when reading, so deserialization falls
        /// back to default handling and ReadJson is not reached that way.
        /// </summary>
        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example: items with barcodes "A1" and "B2" are written as ["A1","B2"], and an empty
        /// collection gives [].
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of any other type produces no output from this method.
            if (value is ObservableCollection<CompletedDeliveryItem> lstValue)
            {
                writer.WriteStartArray();
                foreach (var cdiValue in lstValue)
                {
                    writer.WriteValue(cdiValue.Barcode);
                }
                writer.WriteEndArray();
            }
        }
    }
}
