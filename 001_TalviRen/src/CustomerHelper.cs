namespace TalviRen
{
    public class CustomerHelper
    {
        public CustomerHelper()
        {
        }
    }
}
