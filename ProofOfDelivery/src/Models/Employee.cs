/*
 * Stores an employee as a database row holding a name and a salted password hash rather than the
 * password itself. The three-argument constructor takes a salt from Security, hashes the password
 * with it and keeps both. The setters store differing values and call MarkDirty then
 * OnFieldChange. CopyFrom replays another row's values through those setters.
 */
using SQLite;
using System;
using System.Collections;

namespace com.valtatia.ProofOfDelivery.Models
{
    public class Employee : Database.TableRow<Employee>
    {
        private int m_intEmployeeID;
        private string m_strName;
        private byte[] m_abytPasswordHash;
        private byte[] m_abytPasswordSalt;
        
        public Employee()
        {
            
        }

        /// <summary>
        /// Salt and hash form a pair. A later password check has to hash with the stored
        /// PasswordSalt, because a new salt gives a different hash. strPassword itself is not kept.
        /// </summary>
        public Employee(int intEmployeeID, string strName, string strPassword)
        {
            byte[] abytSalt = Security.GenerateSalt(16);
            byte[] abytHash = Security.GeneratePasswordHash(strPassword, abytSalt);

            m_intEmployeeID = intEmployeeID;
            m_strName = strName;
            m_abytPasswordHash = abytHash;
            m_abytPasswordSalt = abytSalt;
        }

        #region Properties
        /// <summary>
        /// There is no AutoIncrement, so the ID given to the constructor or setter is used as the
        /// key exactly as given.
        /// </summary>
        [PrimaryKey]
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

        [NotNull]
        public byte[] PasswordHash
        {
            get
            {
                return m_abytPasswordHash;
            }
            set
            {
                // Compares bytes, so a new array with the same contents leaves the stored array
                // and the dirty state untouched.
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytPasswordHash, value))
                {
                    m_abytPasswordHash = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public byte[] PasswordSalt
        {
            get
            {
                return m_abytPasswordSalt;
            }
            set
            {
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(m_abytPasswordSalt, value))
                {
                    m_abytPasswordSalt = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Uses the setters, so only the fields that differ are marked. The arrays are assigned by
        /// reference and end up shared with source.
        /// </summary>
        public override void CopyFrom(Employee source)
        {
            EmployeeID = source.EmployeeID;
            Name = source.Name;
            PasswordHash = source.PasswordHash;
            PasswordSalt = source.PasswordSalt;
        }

        public override int GetID()
        {
            return m_intEmployeeID;
        }

        public override bool Match(Employee other)
        {
            // Compared by EmployeeID alone; the name and password fields play no part.
            return (m_intEmployeeID == other.m_intEmployeeID);
        }
        #endregion
    }
}
