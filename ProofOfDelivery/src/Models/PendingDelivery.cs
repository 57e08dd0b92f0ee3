using com.valtatia.ProofOfDelivery.Database;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;

namespace com.valtatia.ProofOfDelivery.Models
{
    //ID = PendingDeliveryID
    public class PendingDelivery : TableRow<PendingDelivery>, IComparable<PendingDelivery>
    {
        //=======================================================
        //Service Public
        //======================
        public static PendingDelivery CreateTest(DateTime dtOrderDate)
        {
            // Builds a filled-in row for testing. Each call takes the next value of the shared
            // static counter, so the ID and the numbered text fields of one call all carry the
            // same number.
            PendingDelivery pd = new PendingDelivery();

            // The counter is static and starts at 1 with no locking, so two threads calling this
            // at the same time can get the same ID. It is also separate from any IDs already
            // stored in the database.
            pd.PendingDeliveryID = ms_intNextID;
            pd.WarehouseID = 1;
            pd.VehicleID = 1;
            // Only the date part is kept, so test orders made on the same day tie on OrderDate in
            // CompareTo and fall through to the ID. For example, 14:30 and 09:00 on the same day
            // both become midnight.
            pd.OrderDate = dtOrderDate.Date;
            pd.Priority = 1;

            pd.CompanyName = "Company #" + ms_intNextID.ToString();
            pd.DeliveryAddress = "Address #" + ms_intNextID.ToString();
            pd.Instructions = "Instructions #" + ms_intNextID.ToString();

            pd.OrderNumber = "Order #" + ms_intNextID.ToString();
            pd.InvoiceNumber = "Invoice #" + ms_intNextID.ToString();
            pd.OrderCartonCount = 1;
            pd.OrderHookCount = 2;
            pd.OrderTrayCount = 3;
            pd.OrderOtherCount = 4;
            pd.SignatureRequired = true;

            // Advances the counter only after every field is set, so a later call never reuses
            // this ID within the same run.
            ms_intNextID++;

            return pd;
        }

        //=======================================================
        //Public
        //======================
        //=======================================================
        //Public Service
        //======================
        //
        //Storage fields - make these public with getter/setter member functions since
        //the base class expects it. Mark as dirty before and after sends to the database
        //to avoid concurrency issues with a thread/job that simply reads from the database
        //
        //We ignore the "Complete" flag here because we don't want to send it to the server
        //as it depends on deliveries and pallets, which aren't our problem here
        //
        [PrimaryKey]
        public int PendingDeliveryID
        {
            get { return m_intPendingDeliveryID; }
            // The setters only mark the row dirty and raise a change event when the value really
            // differs. Setting a field to the value it already holds leaves the dirty flag as it
            // was.
            set { if (!object.Equals(m_intPendingDeliveryID, value)) { m_intPendingDeliveryID = value; MarkDirty(); OnFieldChange(nameof(PendingDeliveryID)); } }
        }

        [NotNull]
        public int WarehouseID
        {
            get { return m_intWarehouseID; }
            set { if (!object.Equals(m_intWarehouseID, value)) { m_intWarehouseID = value; MarkDirty(); OnFieldChange(nameof(WarehouseID)); } }
        }

        [NotNull]
        public int VehicleID
        {
            get { return m_intVehicleID; }
            set { if (!object.Equals(m_intVehicleID, value)) { m_intVehicleID = value; MarkDirty(); OnFieldChange(nameof(VehicleID)); } }
        }

        [NotNull]
        public DateTime OrderDate
        {
            get { return m_dtOrderDate; }
            set { if (!object.Equals(m_dtOrderDate, value)) { m_dtOrderDate = value; MarkDirty(); OnFieldChange(nameof(OrderDate)); } }
        }

        [NotNull]
        public int Priority
        {
            get { return m_intPriority; }
            set { if (!object.Equals(m_intPriority, value)) { m_intPriority = value; MarkDirty(); OnFieldChange(nameof(Priority)); } }
        }

        //#################################################

        [NotNull]
        public string CompanyName
        {
            get { return m_strCompanyName; }
            // string.Equals with no options compares by ordinal value and case, so a change that
            // only alters case still counts as a change.
            set { if (!string.Equals(m_strCompanyName, value)) { m_strCompanyName = value; MarkDirty(); OnFieldChange(nameof(CompanyName)); } }
        }

        [NotNull]
        public string DeliveryAddress
        {
            get { return m_strDeliveryAddress; }
            set { if (!string.Equals(m_strDeliveryAddress, value)) { m_strDeliveryAddress = value; MarkDirty(); OnFieldChange(nameof(DeliveryAddress)); } }
        }

        [NotNull]
        public string Instructions
        {
            get { return m_strInstructions; }
            set { if (!string.Equals(m_strInstructions, value)) { m_strInstructions = value; MarkDirty(); OnFieldChange(nameof(Instructions)); } }
        }

        //#################################################

        [NotNull]
        public string OrderNumber
        {
            get { return m_strOrderNumber; }
            set { if (!string.Equals(m_strOrderNumber, value)) { m_strOrderNumber = value; MarkDirty(); OnFieldChange(nameof(OrderNumber)); } }
        }

        [NotNull]
        public string InvoiceNumber
        {
            get { return m_strInvoiceNumber; }
            set { if (!string.Equals(m_strInvoiceNumber, value)) { m_strInvoiceNumber = value; MarkDirty(); OnFieldChange(nameof(InvoiceNumber)); } }
        }

        [NotNull]
        public int OrderCartonCount
        {
            get { return m_intOrderCartonCount; }
            set { if (!object.Equals(m_intOrderCartonCount, value)) { m_intOrderCartonCount = value; MarkDirty(); OnFieldChange(nameof(OrderCartonCount)); } }
        }

        [NotNull]
        public int OrderHookCount
        {
            get { return m_intOrderHookCount; }
            set { if (!object.Equals(m_intOrderHookCount, value)) { m_intOrderHookCount = value; MarkDirty(); OnFieldChange(nameof(OrderHookCount)); } }
        }

        [NotNull]
        public int OrderTrayCount
        {
            get { return m_intOrderTrayCount; }
            set { if (!object.Equals(m_intOrderTrayCount, value)) { m_intOrderTrayCount = value; MarkDirty(); OnFieldChange(nameof(OrderTrayCount)); } }
        }

        [NotNull]
        public int OrderOtherCount
        {
            get { return m_intOrderOtherCount; }
            set { if (!object.Equals(m_intOrderOtherCount, value)) { m_intOrderOtherCount = value; MarkDirty(); OnFieldChange(nameof(OrderOtherCount)); } }
        }

        [NotNull]
        public bool SignatureRequired
        {
            get { return m_blnSignatureRequired; }
            set { if (!object.Equals(m_blnSignatureRequired, value)) { m_blnSignatureRequired = value; MarkDirty(); OnFieldChange(nameof(SignatureRequired)); } }
        }

        /// <summary>
        /// CountsUpdated has no NotNull attribute, unlike the other fields, but as a bool it still
        /// always holds true or false.
        /// </summary>
        public bool CountsUpdated
        {
            get { return m_blnCountsUpdated; }
            set { if (!object.Equals(m_blnCountsUpdated, value)) { m_blnCountsUpdated = value; MarkDirty(); OnFieldChange(nameof(CountsUpdated)); } }
        }

        //#################################################

        //This one is not sent to the server as it depends on other data
        [NotNull, JsonIgnore]
        public bool Complete
        {
            get { return m_blnComplete; }
            set { if (!object.Equals(m_blnComplete, value)) { m_blnComplete = value; MarkDirty(); OnFieldChange(nameof(Complete)); } }
        }

        //=======================================================
        //Public Overrides
        //======================
        public override void CopyFrom(PendingDelivery source)
        {
            this.PendingDeliveryID = source.PendingDeliveryID;
            this.WarehouseID = source.WarehouseID;
            this.VehicleID = source.VehicleID;
            this.OrderDate = source.OrderDate;
            this.Priority = source.Priority;

            this.CompanyName = source.CompanyName;
            this.DeliveryAddress = source.DeliveryAddress;
            this.Instructions = source.Instructions;

            this.OrderNumber = source.OrderNumber;
            this.InvoiceNumber = source.InvoiceNumber;
            this.OrderCartonCount = source.OrderCartonCount;
            this.OrderHookCount = source.OrderHookCount;
            this.OrderTrayCount = source.OrderTrayCount;
            this.OrderOtherCount = source.OrderOtherCount;
            this.SignatureRequired = source.SignatureRequired;
            this.CountsUpdated = source.CountsUpdated;
            this.Complete = source.Complete;
        }

        /// <summary>
        /// Two rows match on the primary key alone, so rows with the same ID but different contents
        /// still match.
        /// </summary>
        public override bool Match(PendingDelivery other)
        {
            return this.m_intPendingDeliveryID == other.m_intPendingDeliveryID;
        }

        public override int GetID()
        {
            return m_intPendingDeliveryID;
        }

        /// <summary>
        /// Sorts by warehouse, then vehicle, then priority, then order date, all ascending, and
        /// finally by ID. The ID step means two different rows never compare equal, so the sort
        /// order does not depend on the order of the input. For example, warehouse 1, vehicle 2
        /// comes before warehouse 1, vehicle 3, whatever the priority of each.
        /// </summary>
        public int CompareTo(PendingDelivery other)
        {
            //1) Compare Warehouse IDs. We want these in ascending order to sort by house #s, ie. house 1 first, then 2, etc.
            if (this.m_intWarehouseID != other.m_intWarehouseID) return this.m_intWarehouseID.CompareTo(other.m_intWarehouseID);

            //2) If in the same warehouse, then compare truck IDs. This truck could have more than one warehouse in the list
            //and we want to keep the stops in this truck together for easier loading
            if (this.m_intVehicleID != other.m_intVehicleID) return this.m_intVehicleID.CompareTo(other.m_intVehicleID);

            //3) Compare priority. This might be secondary to the previous two, if we have two vehicles that are being loaded from the same
            //warehouse then we need to sort by the vehicle then the priority. 
            if (this.m_intPriority != other.m_intPriority) return this.m_intPriority.CompareTo(other.m_intPriority);

            //4) Compare date. If we have several deliveries in the same warehouse with the same priority we can
            //use the date to break a tie
            if (this.m_dtOrderDate != other.m_dtOrderDate) return this.m_dtOrderDate.CompareTo(other.m_dtOrderDate);

            // This is the final tie-break. It returns zero only for rows with the same ID.
            return this.m_intPendingDeliveryID.CompareTo(other.m_intPendingDeliveryID);
        }

        //=======================================================
        //Private / Protected
        //======================
        //=======================================================
        //Service Data
        //======================
        private static int ms_intNextID = 1;

        //=======================================================
        //Private Member Data
        //======================
        //Storage fields
        private int m_intPendingDeliveryID;
        private int m_intWarehouseID;
        private int m_intVehicleID;
        private DateTime m_dtOrderDate;
        private int m_intPriority;

        //Details
        private string m_strCompanyName;
        private string m_strDeliveryAddress;
        private string m_strInstructions;

        //Package details
        private string m_strOrderNumber;
        private string m_strInvoiceNumber;
        private int m_intOrderCartonCount;
        private int m_intOrderHookCount;
        private int m_intOrderTrayCount;
        private int m_intOrderOtherCount;
        private bool m_blnSignatureRequired;
        private bool m_blnCountsUpdated;

        private bool m_blnComplete;
    }
}
