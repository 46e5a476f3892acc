namespace Syrovex.CustomCells
{
    /// <summary>
    /// An operative found for enrolment: photo, name and company.
    /// </summary>
    public class EnrolLessDataViewCell : OperativeViewCell
    {
        public EnrolLessDataViewCell()
        {
            View = Row(Stack(Text("FullName"), Text("CompanyName")));
        }
    }
}
