/*
 * Pairs a quick pick name with a selection flag; both are plain stored values with no change
 * notification, so the name starts null and the flag starts false.
 */
namespace IxtaVan.Models
{
    public class QuickPickInformation
    {
        #region "Data Members"

        /// <summary>
        /// data member for quickpickname
        /// </summary>
        string quickpickname;

        /// <summary>
        /// Backing field for IsSelected; setting it does not depend on any other state.
        /// </summary>
        bool _IsSelected;

        #endregion "Data Members"

        #region "properties"

        /// <summary>
        /// property QuickPickName
        /// </summary>
        public string QuickPickName
        {
            get
            {
                return quickpickname;
            }
            set
            {
                quickpickname = value;
            }
        }


        /// <summary>
        /// property IsSelected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                this._IsSelected = value;
            }
        }

        #endregion "properties"
    }
}
