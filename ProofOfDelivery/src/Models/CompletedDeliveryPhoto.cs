/*
 * Holds one delivery photo as a SQLite row that is also serialized to JSON, with its image bytes,
 * UTC time, position and the employee and vehicle involved. Each property setter compares the
 * incoming value with the stored one and calls MarkDirty and then OnFieldChange only when the
 * value actually changes. The auto-increment local key drives both GetID and Match. The JSON form
 * swaps the local delivery link for ServerCompletedDeliveryID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections;
using Newtonsoft.Json;
using com.valtatia.ProofOfDelivery.DeviceSpecific;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// A photo taken at a drop, with its own time and position. The local row IDs are left out of
    /// its JSON.
    /// </summary>
    public class CompletedDeliveryPhoto : Database.TableRow<CompletedDeliveryPhoto>
    {
        /// <summary>
        /// Local key, set through the AutoIncrement primary key property; it stays 0 in a new
        /// object until a value is assigned.
        /// </summary>
        private int m_intCompletedDeliveryPhotoID;
        /// <summary>
        /// Links to the local completed delivery row. It is hidden from JSON so that the server ID
        /// can take its name there.
        /// </summary>
        private int m_intCompletedDeliveryID;
        private int m_intEmployeeID;
        private int m_intVehicleID;
        /// <summary>
        /// Stored in UTC; the GPS constructor fills it from DateTime.UtcNow.
        /// </summary>
        private DateTime m_dtTimestampUTC;
        /// <summary>
        /// Both coordinates default to 0, so any path that never sets them records 0,0.
        /// </summary>
        private decimal m_decLatitude;
        private decimal m_decLongitude;
        /// <summary>
        /// Starts as an empty array rather than null, so the parameterless constructor still gives
        /// ImageData a value for its NotNull column.
        /// </summary>
        private byte[] m_abytImageData = new byte[] {};

        public CompletedDeliveryPhoto()
        {
            
        }

        /// <summary>
        /// Latitude and longitude stay at 0 when the fix is not valid, so 0,0 also means no
        /// position was recorded.
        /// </summary>
        public CompletedDeliveryPhoto(byte[] abytPhoto, GpsCoords gcCoords)
        {
            // The timestamp is captured when this object is built, not read from the photo bytes.
            m_dtTimestampUTC = DateTime.UtcNow;
            m_abytImageData = abytPhoto;
            if (gcCoords.Valid)
            {
                // Written only for a valid fix. For example, an invalid fix leaves Latitude and
                // Longitude both at 0.
                m_decLatitude = (decimal)gcCoords.Latitude;
                m_decLongitude = (decimal)gcCoords.Longitude;
            }
        }

        /// <summary>
        /// Unlike the other constructor, this one leaves TimestampUTC at DateTime's default value.
        /// </summary>
        public CompletedDeliveryPhoto(byte[] abytPhoto, decimal decLatitude, decimal decLongitude)
        {
            m_decLatitude = decLatitude;
            m_decLongitude = decLongitude;
            m_abytImageData = abytPhoto;
        }

        #region Properties
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int CompletedDeliveryPhotoID
        {
            get
            {
                return m_intCompletedDeliveryPhotoID;
            }
            set
            {
                // Comparing first means that assigning the value already held does not mark the
                // row dirty or raise a change.
                if (!m_intCompletedDeliveryPhotoID.Equals(value))
                {
                    m_intCompletedDeliveryPhotoID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull, JsonIgnore]
        public int CompletedDeliveryID
        {
            get
            {
                return m_intCompletedDeliveryID;
            }
            set
            {
                if (!m_intCompletedDeliveryID.Equals(value))
                {
                    m_intCompletedDeliveryID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        /// <summary>
        /// Not stored in SQLite. It is written to JSON under the name CompletedDeliveryID, in place
        /// of the local ID that is ignored above, so the server gets its own ID for the delivery.
        /// </summary>
        [Ignore, JsonProperty(PropertyName = "CompletedDeliveryID")]
        public int ServerCompletedDeliveryID { get; set; }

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

        [NotNull]
        public byte[] ImageData
        {
            get
            {
                return m_abytImageData;
            }
            set
            {
                // The comparer checks arrays element by element, so a new array with the same
                // bytes, such as {1,2} replacing a different {1,2} instance, counts as no change.
                // Two nulls also count as equal.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytImageData, value))
                {
                    m_abytImageData = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(CompletedDeliveryPhoto source)
        {
        }

        /// <summary>
        /// Returns the local SQLite key, not ServerCompletedDeliveryID.
        /// </summary>
        public override int GetID()
        {
            return m_intCompletedDeliveryPhotoID;
        }

        public override bool Match(CompletedDeliveryPhoto other)
        {
            // Identity rests only on the local key. For example, two new photos whose IDs are both
            // still 0 count as a match.
            return (m_intCompletedDeliveryPhotoID == other.m_intCompletedDeliveryPhotoID);
        }
        #endregion
    }
}
