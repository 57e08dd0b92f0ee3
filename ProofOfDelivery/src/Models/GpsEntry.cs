/*
 * Records one GPS sample, made of a UTC time, an employee number and a latitude and longitude. It
 * is stored as a database row and also serialized to JSON. The constructor fills the fields
 * directly, without change calls, and later edits go through setters that call MarkDirty and
 * OnFieldChange only on a real change. The local key is hidden from JSON, so a serialized sample
 * carries only its time, employee number and position.
 */
using System;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;

namespace com.valtatia.ProofOfDelivery.Models
{
    public class GpsEntry : Database.TableRow<GpsEntry>
    {
        private int m_intGpsEntryID;
        private DateTime m_dtTimestampUTC;
        private int m_intEmployeeNumber;
        private decimal m_decLatitude;
        private decimal m_decLongitude;
        
        public GpsEntry()
        {
        }

        /// <summary>
        /// Writes the fields directly, so a new entry starts with no MarkDirty or OnFieldChange
        /// calls and a GpsEntryID of 0 until it is inserted.
        /// </summary>
        public GpsEntry(DateTime dtTimestampUTC, int intEmployeeNumber, decimal decLatitude, decimal decLongitude)
        {
            m_dtTimestampUTC = dtTimestampUTC;
            m_intEmployeeNumber = intEmployeeNumber;
            m_decLatitude = decLatitude;
            m_decLongitude = decLongitude;
        }

        #region Properties
        /// <summary>
        /// JsonIgnore keeps this local key out of serialized samples.
        /// </summary>
        [AutoIncrement, PrimaryKey, JsonIgnore]
        public int GpsEntryID
        {
            get
            {
                return m_intGpsEntryID;
            }
            set
            {
                if(!m_intGpsEntryID.Equals(value))
                {
                    m_intGpsEntryID = value;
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
                // The value is stored as passed; nothing here converts it to UTC or checks its
                // Kind.
                if (!m_dtTimestampUTC.Equals(value))
                {
                    m_dtTimestampUTC = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public int EmployeeNumber
        {
            get
            {
                return m_intEmployeeNumber;
            }
            set
            {
                if (!m_intEmployeeNumber.Equals(value))
                {
                    m_intEmployeeNumber = value;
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
                // decimal.Equals ignores scale. With 12.30m stored, 12.3m counts as unchanged and
                // 12.30m stays.
                if(!m_decLatitude.Equals(value))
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
                if(!m_decLongitude.Equals(value))
                {
                    m_decLongitude = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(GpsEntry source)
        {
        }

        public override int GetID()
        {
            return m_intGpsEntryID;
        }

        public override bool Match(GpsEntry other)
        {
            // Matches by key only, so all unsaved entries hold 0 and match each other.
            return (m_intGpsEntryID == other.m_intGpsEntryID);
        }
        #endregion
    }
}
