using PreRequisite.Model;

namespace PreRequisite.ViewModel
{
    /// <summary>
    /// Backs PrerequisiteDetail: hands the selected row to the window as its DataContext.
    /// </summary>
    public class PrerequisiteDetailViewModel
    {
        private PrerequisiteDetailModel prerequisiteDetail;

        public PrerequisiteDetailViewModel(PrerequisiteDetailModel prereqInformation)
        {
            prerequisiteDetail = prereqInformation;
        }

        public PrerequisiteDetailModel getPrerequisiteDetails()
        {
            return prerequisiteDetail;
        }
    }
}
