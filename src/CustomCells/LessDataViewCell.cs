namespace Syrovex.CustomCells
{
    /// <summary>
    /// An operative's photo, name and company.
    /// </summary>
    public class LessDataViewCell : OperativeViewCell
    {
        public LessDataViewCell()
        {
            View = Row(Stack(Text("FullName"), Text("CompanyName")));
        }
    }
}
