/*
 * A vehicle row keyed by an ID that is assigned from outside rather than generated by SQLite. Its
 * setters mark the row dirty only when a value changes. GetID, Match and CopyFrom all key on
 * VehicleID, and CopyFrom goes through the setters.
 */
using SQLite;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// A delivery vehicle; its ID comes from the server.
    /// </summary>
    public class Vehicle : Database.TableRow<Vehicle>
    {
        private int m_intVehicleID;
        private string m_strName;

        #region Properties
        /// <summary>
        /// There is no AutoIncrement, so the row is stored under whatever ID was assigned to it.
        /// </summary>
        [PrimaryKey]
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
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                // string.Equals accepts null on either side, so giving a name to a new row whose
                // name is null counts as a change.
                if (!string.Equals(m_strName, value))
                {
                    m_strName = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(Vehicle source)
        {
            // Each value goes through its setter, so only the fields that differ mark the row
            // dirty and raise OnFieldChange.
            VehicleID = source.VehicleID;
            Name = source.Name;
        }

        public override int GetID()
        {
            return m_intVehicleID;
        }

        public override bool Match(Vehicle other)
        {
            return (m_intVehicleID == other.m_intVehicleID);
        }
        #endregion
    }
}
