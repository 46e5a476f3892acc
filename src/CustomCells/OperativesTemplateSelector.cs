/*
 * Chooses the row cell for the operatives list. The choice depends on the device idiom and the
 * admin setting for more detail, not on the item.
 */
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.CustomCells
{
    public class OperativesTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate lessDetailDataTemplate;
        private readonly DataTemplate moreDetailDataTemplate;
        private readonly DataTemplate moreDetailDataPhoneTemplate;

        public OperativesTemplateSelector()
        {
            // Retain instances!
            lessDetailDataTemplate = new DataTemplate(typeof(LessDataViewCell));
            // Each template is built once in the constructor and returned for every row.
            moreDetailDataTemplate = new DataTemplate(typeof(MoreDataViewCell));
            moreDetailDataPhoneTemplate = new DataTemplate(typeof(MoreDataPhoneViewCell));
        }

        /// <summary>
        /// The item and container are ignored. The setting is reread from AppSettingsRepository for
        /// each row, and without it every idiom gets the less-detail cell.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                return AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList ? moreDetailDataPhoneTemplate : lessDetailDataTemplate;
            }
            else
            {
                return AppSettingsRepository.GetInstance().IsAdminAccessForViewMoreDetailSigninList ? moreDetailDataTemplate : lessDetailDataTemplate;
            }
        }
    }
}
