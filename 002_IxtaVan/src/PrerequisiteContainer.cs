using System.Windows.Forms;

namespace IxtaVan
{
	/// <summary>
	/// Pairs one prerequisite's info with its status text.
	/// </summary>
	public class PrerequisiteContainer
	{
        #region member Variables
        private CheckPrereqIniFile.PREREQINFO m_PrerequisiteInfo;
        private string sStatus;      

        /// <summary>
        /// Integer flag that starts at 0.
        /// </summary>
        public int bDisplayAlwaysInDlg;
        #endregion

        #region Properties

        public string Status
        {
            get { return sStatus; }
            set { sStatus = value; }
        }

        /// <summary>
        /// Gets or sets the prerequisite info.
        /// </summary>
        /// <value>The prerequisite info.</value>
        public CheckPrereqIniFile.PREREQINFO PrerequisiteInfo
        {
            get { return m_PrerequisiteInfo; }
            set { m_PrerequisiteInfo = value; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PrerequisiteContainer"/> class.
        /// </summary>
        public PrerequisiteContainer()
        {
            // Created here so PrerequisiteInfo is set from the start. Status stays null until
            // assigned.
            m_PrerequisiteInfo = new CheckPrereqIniFile.PREREQINFO();
            bDisplayAlwaysInDlg = 0;           
        }
    }
}
