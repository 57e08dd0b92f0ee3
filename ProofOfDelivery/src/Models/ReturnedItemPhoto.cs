/*
 * A database row for one photo of a returned item: the image bytes, the UTC time it was made and,
 * for a valid GPS fix, its position. Each setter stores a value only when it differs from the
 * current one, and only then calls MarkDirty and OnFieldChange, so assigning an equal value leaves
 * the row clean. ServerReturnedItemID is not a column, so a row read back from the table has it at
 * 0 until it is set again; its value at serialization is what the JSON carries as ReturnedItemID.
 */
using SQLite;
using System;
using System.Collections;
using Newtonsoft.Json;
using com.valtatia.ProofOfDelivery.DeviceSpecific;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// A photo taken for a return, with its own time and position. The local row IDs are left out of its JSON.
    /// </summary>
    public class ReturnedItemPhoto : Database.TableRow<ReturnedItemPhoto>
    {
        private int m_intReturnedItemPhotoID;
        private int m_intReturnedItemID;
        private DateTime m_dtTimestampUTC;
        private decimal m_decLatitude;
        private decimal m_decLongitude;
        /// <summary>
        /// Starts as an empty array, not null, so a row made with the parameterless constructor
        /// already has non-null ImageData.
        /// </summary>
        private byte[] m_abytImageData = new byte[] {};

        /// <summary>
        /// Leaves the timestamp at DateTime's default, both coordinates at 0 and ImageData empty
        /// until the properties are set.
        /// </summary>
        public ReturnedItemPhoto()
        {

        }

        /// <summary>
        /// Latitude and longitude stay at 0 when the fix is not valid.
        /// </summary>
        public ReturnedItemPhoto(byte[] abytPhoto, GpsCoords gcCoords)
        {
            // The constructor writes the fields directly rather than through the properties, so
            // neither MarkDirty nor OnFieldChange runs for these values.
            m_dtTimestampUTC = DateTime.UtcNow;
            // The caller's array is kept by reference, so later changes to it show up in
            // ImageData.
            m_abytImageData = abytPhoto;
            if (gcCoords.Valid)
            {
                m_decLatitude = (decimal)gcCoords.Latitude;
                m_decLongitude = (decimal)gcCoords.Longitude;
            }
        }

        #region Properties
        /// <summary>
        /// SQLite generates the ID on insert, so it reads 0 until the row has been inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int ReturnedItemPhotoID
        {
            get
            {
                return m_intReturnedItemPhotoID;
            }
            set
            {
                if (!m_intReturnedItemPhotoID.Equals(value))
                {
                    m_intReturnedItemPhotoID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull, JsonIgnore]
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

        /// <summary>
        /// Not stored. It is written to JSON as ReturnedItemID, so the server gets its own ID for
        /// the return.
        /// </summary>
        [Ignore, JsonProperty(PropertyName = "ReturnedItemID")]
        public int ServerReturnedItemID { get; set; }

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
                // Arrays are compared by content, not by reference: a new array {1, 2} assigned
                // over a stored {1, 2} compares equal and leaves the row clean.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytImageData, value))
                {
                    m_abytImageData = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(ReturnedItemPhoto source)
        {
        }

        public override int GetID()
        {
            return m_intReturnedItemPhotoID;
        }

        public override bool Match(ReturnedItemPhoto other)
        {
            // Only the row IDs are compared, so two photos that have not been inserted, both with
            // ID 0, match each other.
            return (m_intReturnedItemPhotoID == other.m_intReturnedItemPhotoID);
        }
        #endregion
    }
}
