namespace Syrovex.CustomCells
{
    /// <summary>
    /// An operative found for enrolment with the details admins may see: PIN, mobile and email.
    /// </summary>
    public class EnrolMoreDataViewCell : OperativeViewCell
    {
        public EnrolMoreDataViewCell()
        {
            View = Row(Stack(Text("FullName"), Text("CompanyName")),
                Stack(Text("Pin"), Text("mobile"), Text("email")));
        }
    }
}
