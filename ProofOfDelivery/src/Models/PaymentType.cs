/*
 * Stores a payment method as a row made of a numeric ID and a name. Its setters call MarkDirty and
 * OnFieldChange only when a value changes. ToString returns the name, so the object appears as
 * that name wherever it is turned into text.
 */
using SQLite;
using System;

namespace com.valtatia.ProofOfDelivery.Models
{
    public class PaymentType : Database.TableRow<PaymentType>
    {
        private int m_intPaymentTypeID;
        private string m_strName;

        public PaymentType()
        {

        }

        public PaymentType(int intPaymentTypeID, string strName)
        {
            m_intPaymentTypeID = intPaymentTypeID;
            m_strName = strName;
        }

        #region Properties
        /// <summary>
        /// There is no AutoIncrement, so the ID passed in is used as the key.
        /// </summary>
        [PrimaryKey]
        public int PaymentTypeID
        {
            get
            {
                return m_intPaymentTypeID;
            }
            set
            {
                if (!m_intPaymentTypeID.Equals(value))
                {
                    m_intPaymentTypeID = value;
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
                if (!string.Equals(m_strName, value))
                {
                    m_strName = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Copies the key and the name through the setters, so each one that differs is marked.
        /// </summary>
        public override void CopyFrom(PaymentType source)
        {
            PaymentTypeID = source.PaymentTypeID;
            Name = source.Name;
        }

        public override int GetID()
        {
            return m_intPaymentTypeID;
        }

        public override bool Match(PaymentType other)
        {
            return (m_intPaymentTypeID == other.m_intPaymentTypeID);
        }

        public override string ToString()
        {
            // Returns null for a default-constructed instance, since m_strName has no initial
            // value.
            return m_strName;
        }
        #endregion
    }
}
