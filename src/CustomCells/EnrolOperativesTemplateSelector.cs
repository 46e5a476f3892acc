/*
 * Chooses the list cell layout from one app-wide repository flag rather than from the item, so
 * each row gets either the detailed or the reduced cell.
 */
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.CustomCells
{
    class EnrolOperativesTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate enrolLessDetailDataTemplate;
        private readonly DataTemplate enrolMoreDetailDataTemplate;

        public EnrolOperativesTemplateSelector()
        {
            // Both templates are built once and reused, so every call hands back one of the same
            // two instances.
            this.enrolLessDetailDataTemplate = new DataTemplate(typeof(EnrolLessDataViewCell));
            this.enrolMoreDetailDataTemplate = new DataTemplate(typeof(EnrolMoreDataViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The flag is read again on each call, so rows created after it changes get the other
            // template.
            return UserEnrolmentRepository.GetInstance().IsAdminAccessToViewMoreUserDetails ? enrolMoreDetailDataTemplate : enrolLessDetailDataTemplate;
        }
    }
}
