namespace TalviRen.Services
{
    /// <summary>
    /// App hash generation and SMS retriever start, implemented per platform.
    /// </summary>
    public interface IHashService
    {
        //get  apphash 
        string GenerateHashkey();
        //start smsrever
        void StartSMSRetriverReceiver();

      
    }
}
