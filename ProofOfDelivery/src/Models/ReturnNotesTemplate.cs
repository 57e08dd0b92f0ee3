/*
 * A stored note-template row. Each setter changes its field only when the value differs, then
 * marks the row dirty and raises PropertyChanged, so setting the same value again leaves the row
 * clean. Rows are matched by ReturnNotesTemplateID.
 */
using SQLite;

namespace com.valtatia.ProofOfDelivery.Models
{
    /// <summary>
    /// A ready-made text for the notes of a return; its ID comes from the server.
    /// </summary>
    public class ReturnNotesTemplate : Database.TableRow<ReturnNotesTemplate>
    {
        private int m_intReturnNotesTemplateID;
        private string m_strText;

        #region Properties
        /// <summary>
        /// Not AutoIncrement, so the ID set on the row is the key that is stored.
        /// </summary>
        [PrimaryKey]
        public int ReturnNotesTemplateID
        {
            get
            {
                return m_intReturnNotesTemplateID;
            }
            set
            {
                if (!m_intReturnNotesTemplateID.Equals(value))
                {
                    m_intReturnNotesTemplateID = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }

        [NotNull]
        public string Text
        {
            get
            {
                return m_strText;
            }
            set
            {
                if (!string.Equals(m_strText, value))
                {
                    m_strText = value;
                    MarkDirty(); OnFieldChange();
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Goes through the setters, so a copy that changes anything marks this row dirty and
        /// notifies bindings, while an identical copy leaves it clean.
        /// </summary>
        public override void CopyFrom(ReturnNotesTemplate source)
        {
            ReturnNotesTemplateID = source.ReturnNotesTemplateID;
            Text = source.Text;
        }

        public override int GetID()
        {
            return m_intReturnNotesTemplateID;
        }

        /// <summary>
        /// Compares the key only; a template whose text changed still matches, so it is updated in
        /// place rather than added.
        /// </summary>
        public override bool Match(ReturnNotesTemplate other)
        {
            return (m_intReturnNotesTemplateID == other.m_intReturnNotesTemplateID);
        }
        #endregion
    }
}
