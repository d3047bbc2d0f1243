/*
 * Holds one prerequisite record together with a status string and a display flag that callers read
 * and set freely.
 */
namespace PreRequisite
{
    public class PrerequisiteContainer
    {
        private CheckPrereqIniFile.PREREQINFO m_PrerequisiteInfo;
        private string sStatus;
        public int bDisplayAlwaysInDlg;

        public string Status
        {
            get { return sStatus; }
            set { sStatus = value; }
        }

        /// <summary>
        /// PREREQINFO is a struct, so the getter returns a copy; change fields on that copy, then
        /// assign it back.
        /// </summary>
        public CheckPrereqIniFile.PREREQINFO PrerequisiteInfo
        {
            get { return m_PrerequisiteInfo; }
            set { m_PrerequisiteInfo = value; }
        }

        public PrerequisiteContainer()
        {
            m_PrerequisiteInfo = new CheckPrereqIniFile.PREREQINFO();
            bDisplayAlwaysInDlg = 0;
        }
    }
}
