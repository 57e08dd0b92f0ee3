/*
 * A warehouse row with the same shape as Vehicle: a primary key set from outside, a name, and
 * setters that mark the row dirty only on a real change. GetID and Match use WarehouseID alone,
 * and CopyFrom copies both values through the setters.
 */
using SQLite;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// A warehouse the deliveries leave from and returns go back to; its ID comes from the server.
    /// </summary>
    public class Warehouse : Database.TableRow<Warehouse>
    {
        private int m_intWarehouseID;
        private string m_strName;

        #region Properties
        /// <summary>
        /// The ID is not generated on insert; the row keeps the value it was given.
        /// </summary>
        [PrimaryKey]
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
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                // Null-tolerant comparison, so a first assignment over a null name marks the row
                // dirty, while an equal name does not.
                if (!string.Equals(m_strName, value))
                {
                    m_strName = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        public override void CopyFrom(Warehouse source)
        {
            // Copying through the setters means copying an identical warehouse leaves this row
            // clean.
            WarehouseID = source.WarehouseID;
            Name = source.Name;
        }

        public override int GetID()
        {
            return m_intWarehouseID;
        }

        public override bool Match(Warehouse other)
        {
            return (m_intWarehouseID == other.m_intWarehouseID);
        }
        #endregion
    }
}
