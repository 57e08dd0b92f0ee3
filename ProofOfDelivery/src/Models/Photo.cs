/*
 * Holds one captured image as a database row, along with who took it, from which vehicle, when in
 * UTC, and optionally where. Each property setter compares the new value with the stored one and
 * only calls MarkDirty and OnFieldChange when they differ, so assigning an unchanged value leaves
 * the row clean. Identity is the auto-incremented PhotoID, which both GetID and Match read.
 */
using com.valtatia.ProofOfDelivery.Database;
using com.valtatia.ProofOfDelivery.DeviceSpecific;
using SQLite;
using System;
using System.Collections;

namespace com.valtatia.ProofOfDelivery.Models
{
    //NOTE: This class is not meant to be visible to outside callers, ala an inner class. Return the
    //images you want from copies in the Delivery class and send those delivery classes back with their
    //attached photo collections
    internal class Photo : TableRow<Photo>
    {
        //=======================================================
        //Service Constructors
        //======================
        public Photo()
        {
        }

        /// <summary>
        /// Writes the backing fields directly instead of going through the properties, so building
        /// a photo raises no MarkDirty or OnFieldChange calls; the timestamp is taken from the
        /// clock at construction time.
        /// </summary>
        public Photo(int intEmployeeID, int intVehicleID, GpsCoords gcCoords, byte[] abytImageData)
        {
            m_intEmployeeID = intEmployeeID;
            m_intVehicleID = intVehicleID;
            m_dtTimestampUTC = DateTime.UtcNow;
            m_abytImageData = abytImageData;

            // With invalid coordinates, Latitude and Longitude keep the decimal default of 0
            // rather than being marked as missing.
            if (gcCoords.Valid)
            {
                m_decLatitude = (decimal)gcCoords.Latitude;
                m_decLongitude = (decimal)gcCoords.Longitude;
            }
        }

        //=======================================================
        //Public
        //======================
        //=======================================================
        //Public Service
        //======================
        //
        //Storage fields - make these public with getter/setter member functions since
        //the base class constructor expects it
        //
        [PrimaryKey, AutoIncrement]
        public int PhotoID
        {
            get { return m_intPhotoID; }
            // AutoIncrement lets the database pick this key on insert, so a photo that has not
            // been stored yet still holds 0 here.
            set { if (!object.Equals(m_intPhotoID, value)) { m_intPhotoID = value; MarkDirty(); OnFieldChange(nameof(PhotoID)); } }
        }

        [NotNull]
        public int EmployeeID
        {
            get { return m_intEmployeeID; }
            set { if (!object.Equals(m_intEmployeeID, value)) { m_intEmployeeID = value; MarkDirty(); OnFieldChange(nameof(EmployeeID)); } }
        }

        [NotNull]
        public int VehicleID
        {
            get { return m_intVehicleID; }
            set { if (!object.Equals(m_intVehicleID, value)) { m_intVehicleID = value; MarkDirty(); OnFieldChange(nameof(VehicleID)); } }
        }

        [NotNull]
        public DateTime TimestampUTC
        {
            get { return m_dtTimestampUTC; }
            // DateTime.Equals compares ticks only and ignores Kind, so assigning the same instant
            // labelled as local time does not mark the row dirty.
            set { if (!DateTime.Equals(m_dtTimestampUTC, value)) { m_dtTimestampUTC = value; MarkDirty(); OnFieldChange(nameof(TimestampUTC)); } }
        }

        [NotNull]
        public decimal Latitude
        {
            get { return m_decLatitude; }
            // decimal.Equals compares numeric value, so 1.0m and 1.00m count as equal and a change
            // of scale alone does not mark the row dirty.
            set { if (!decimal.Equals(m_decLatitude, value)) { m_decLatitude = value; MarkDirty(); OnFieldChange(nameof(Latitude)); } }
        }

        [NotNull]
        public decimal Longitude
        {
            get { return m_decLongitude; }
            set { if (!decimal.Equals(m_decLongitude, value)) { m_decLongitude = value; MarkDirty(); OnFieldChange(nameof(Longitude)); } }
        }

        [NotNull]
        public byte[] ImageData
        {
            get { return m_abytImageData; }
            // Compares the arrays byte by byte, so a new array with identical content does not
            // mark the row dirty; the cost grows with image size.
            set { if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytImageData, value)) { m_abytImageData = value; MarkDirty(); OnFieldChange(nameof(ImageData)); } }
        }

        /// <summary>
        /// Unlike the fields above it, this column is not marked NotNull and may stay null.
        /// </summary>
        public string InvoiceNumber
        {
            get { return m_strInvoiceNumber; }
            set { if (!string.Equals(m_strInvoiceNumber, value)) { m_strInvoiceNumber = value; MarkDirty(); OnFieldChange(nameof(InvoiceNumber)); } }
        }

        public string CompanyName
        {
            get { return m_strCompanyName; }
            set { if (!string.Equals(m_strCompanyName, value)) { m_strCompanyName = value; MarkDirty(); OnFieldChange(nameof(CompanyName)); } }
        }

        //=======================================================
        //Public Overrides
        //======================
        public override void CopyFrom(Photo source)
        {
        }

        public override int GetID()
        {
            return m_intPhotoID;
        }

        public override bool Match(Photo other)
        {
            // Because unsaved photos all have PhotoID 0, any two of them match each other until
            // the database assigns keys.
            return (this.m_intPhotoID == other.m_intPhotoID);
        }

        //=======================================================
        //Private / Protected
        //======================
        //=======================================================
        //Private Member Data
        //======================
        private int m_intPhotoID;
        private int m_intEmployeeID;
        private int m_intVehicleID;
        private DateTime m_dtTimestampUTC;
        private decimal m_decLatitude;
        private decimal m_decLongitude;
        /// <summary>
        /// Holds the caller's array reference, so later changes to that array alter the stored
        /// image without marking the row dirty.
        /// </summary>
        private byte[] m_abytImageData;
        private string m_strInvoiceNumber;
        private string m_strCompanyName;
    }
}
